/*
 * Picks and tracks the player's tasks. Start builds a pool of enabled non-challenge tasks sorted
 * by Id, and a seeded generator draws from it: singleplayer and the master choose the seed, and
 * other clients receive it through a buffered RPC, so every peer draws the same tasks. Generation
 * waits on _ready, then builds a text entry and, except for imposters, a minimap icon for each
 * task. Each completion replaces the finished task from the deck until TaskCount is reached, and
 * then the game ends. Sabotage requests go from an imposter's minimap click to the master, which
 * validates them and tells every peer to lock tasks; the lock and unlock events swap the regular
 * task UI for a single challenge entry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Photon.Pun;
using System;
using TMPro;

public class TaskList : MonoBehaviour, IPunObservable
{
    /// <summary>
    /// Invoked at the end of every OnTaskCompleted call, after the counters and any replacement are
    /// updated.
    /// </summary>
    public delegate void d_taskComplete();
    public d_taskComplete OnTaskComplete;

    /// <summary>
    /// The first instance to wake becomes the singleton, and later ones destroy their whole
    /// GameObject.
    /// </summary>
    private static TaskList _instance;
    public static TaskList Instance 
    { 
        get 
        {
            return _instance; 
        } 
    }

    public int GetCompletedTasks
    {
        get { return CompletedTasksCount; }
    }
    /// <summary>
    /// Total completions needed to finish, across replacements; in multiplayer with custom room
    /// settings, Awake overwrites it before Start generates tasks.
    /// </summary>
    public int TaskCount = 6;

    public int ChallengeTasksCount
    {
        get { return _challengeTasksCount; }
    }

    public GameObject TaskTextPrefab;
    public bl_MiniMapItem MiniMapIconPrefab;
    [SerializeField] private Advance_bl_MiniMapItem _minimapSabotageTaskItem;
    public Transform Container;
    [SerializeField]
    private uint _maxConcurrentTasks = 6;

    /// <summary>
    /// Kept out of the pool. Sabotage RPCs send an index into this array as a byte, so every peer
    /// needs the same order here.
    /// </summary>
    [SerializeField] private BaseTask[] _challengeTasks;
    private BaseTask _chosenChallengeTask;

    public BaseTask[] TaskPool
    {
        get { return _taskPool; }
    }
    public List<BaseTask> ChosenTasks { get { return _chosenTasks; } }
    public BaseTask[] ChallengeTasks
    {
        get { return _challengeTasks; }
    }

    public uint MaxConcurrentTasks { get { return _maxConcurrentTasks; } }

    /// <summary>
    /// Text entries of regular tasks, which lock and unlock hide and show; the challenge entry is
    /// held separately in _challengeTaskText.
    /// </summary>
    private List<GameObject> _tasksTexts = new List<GameObject>();

    public UnityEvent OnFinishedTasks;

    private BaseTask[] _taskPool;
    private List<BaseTask> _chosenTasks;
    /// <summary>
    /// Icons of chosen tasks; it stays empty for imposters, whose icons are never created.
    /// </summary>
    private List<bl_MiniMapItem> MiniMapIcons;

    private GameObject _challengeTaskText;
    private bl_MiniMapItem _challengeTaskMapIcon;

    private uint _tasksSeed;
    /// <summary>
    /// Built from _tasksSeed, so peers that share a seed and a pool order get the same sequence of
    /// draws.
    /// </summary>
    private PredictableRandomNumberGenerator _taskRNG;


    private int CompletedTasksCount;
    /// <summary>
    /// Incremented on each lock, whether or not the local player is an imposter.
    /// </summary>
    private int _challengeTasksCount;

    private PhotonView _view;

    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            _view = GetComponent<PhotonView>();
            LoadCustomSettings();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void LoadCustomSettings()
    {
        if (LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer && NetworkManager.Instance.RoomSettings.CustomSettings.Get())
        {
            TaskCount = NetworkManager.Instance.RoomSettings.TotalTasks.Get();
        }
    }

    /// <summary>
    /// Set in singleplayer Start, or by OnPlayerSpawned; both generation coroutines wait on it.
    /// </summary>
    bool _ready;
    void Start()
    {
        LevelManager.Instance.OnPlayerSpawned += OnPlayerSpawned;

        // Inactive objects are excluded, but disabled components are still returned, hence the
        // enabled filter below.
        List<BaseTask> _tasksList = new List<BaseTask>( FindObjectsOfType<BaseTask>(false));

        for (int i = 0; i < _tasksList.Count; i++)
        {
            if (!_tasksList[i].enabled)
            {
                _tasksList.RemoveAt(i);
                i--;
                continue;
            }

            for (int j = 0; j < _challengeTasks.Length; j++)
            {
                if (_tasksList.Contains(_challengeTasks[j]))
                {
                    _tasksList.Remove(_challengeTasks[j]);
                    i--;
                    break;
                }
            }
        }

        // Sorting by Id gives every peer the same pool order, which the seeded draws rely on to
        // pick the same tasks.
        _tasksList.Sort(TasksSorter);

        _taskPool = _tasksList.ToArray();

        if (LevelManager.Instance.GameMode == LevelManager.gameMode.Singleplayer)
        {
            _tasksSeed = (uint)UnityEngine.Random.Range(0, uint.MaxValue);
            _taskRNG = new PredictableRandomNumberGenerator(_tasksSeed);
            _ready = true;
            GenerateTasks();
        }
        else if (LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                _tasksSeed = (uint)UnityEngine.Random.Range(0, uint.MaxValue);
                _taskRNG = new PredictableRandomNumberGenerator(_tasksSeed);
                GenerateTasks();
                // Others only, because the master has already generated; buffering lets clients
                // that join later still get the seed.
                _view.RPC("BroadcastTasks", RpcTarget.OthersBuffered, _tasksSeed);
            }
            else
            {
                // Clients stay idle until BroadcastTasks delivers the seed.
                Debug.Log("Is not master, waiting for tasks");
            }
        }

        TasksManager.Instance.OnTasksLocked.AddListener(OnTasksLocked);
        TasksManager.Instance.OnTasksLockedSpecific.AddListener(OnTasksLockedSpecific);
        TasksManager.Instance.OnTasksUnlocked.AddListener(OnTasksUnlocked);
    }

    /// <summary>
    /// Task setup waits on _ready, so in multiplayer, on the master too, nothing is built until the
    /// local player spawns.
    /// </summary>
    private void OnPlayerSpawned(GameObject player)
    {
        _ready = true;
        if (LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer)
        {
            // Each imposter gets a clickable sabotage marker at every challenge task, and the
            // click passes that task's Id to TrySabotageTask.
            if (NetworkManager.Instance.LocalPlayer.Type == NetworkedPlayer.playerType.Imposter)
            {
                for (int i = 0; i < _challengeTasks.Length; i++)
                {
                    var sabotageItem = Instantiate(_minimapSabotageTaskItem, _challengeTasks[i].transform.position, Quaternion.identity);
                    sabotageItem.AddClickEvent(TrySabotageTask, _challengeTasks[i].Id);
                }
            }
        }
    }

    private void GenerateTasks()
    {
        StartCoroutine(GenerateTasksRoutine());
    }

    IEnumerator GenerateTasksRoutine()
    {
        // Checks once per frame until the local player is ready.
        while (!_ready)
        {
            yield return null;
        }

        // The lists are created here, not in Awake, so they exist only after generation has run.
        _chosenTasks = new List<BaseTask>();
        MiniMapIcons = new List<bl_MiniMapItem>();

        ChooseRandomTasks();
    }

    void AddNextTask()
    {
        // Draws one replacement while the finished task is still in _chosenTasks, so the draw
        // skips its Id.
        BaseTask nextTask = GetNextTaskFromPool();
        _chosenTasks.Add(nextTask);
        Debug.Log("Adding next task from pool: " + nextTask, nextTask);

        bool showTasks = true;
        // A task finished earlier can be drawn again once it has left _chosenTasks, so its status
        // is reset and its old listener dropped; otherwise one completion would call
        // OnTaskCompleted twice.
        nextTask.ResetStatus();
        nextTask.OnComplete.RemoveAllListeners();

        if (LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer)
        {
            if (NetworkManager.Instance.LocalPlayer.Type == NetworkedPlayer.playerType.Imposter)
            {
                showTasks = false;
            }
        }


        bl_MiniMapItem miniMapTaskIcon = null;
        if (showTasks)
        {
            miniMapTaskIcon = Instantiate(MiniMapIconPrefab, nextTask.transform);
            miniMapTaskIcon.transform.localPosition = Vector3.zero;
            miniMapTaskIcon.transform.localRotation = Quaternion.identity;
            MiniMapIcons.Add(miniMapTaskIcon);

            // A replacement drawn during a lock is hidden at once to match the locked state;
            // unlock shows it again.
            if (TasksManager.Instance.TasksLocked)
            {
                miniMapTaskIcon.HideItem();
            }
        }


        TMP_Text txt = Instantiate(TaskTextPrefab, Container).GetComponent<TMP_Text>();
        _tasksTexts.Add(txt.gameObject);
        // A task with an empty Name gets a blank entry and no listener, so its completion is never
        // counted here.
        if (nextTask.Name != "")
        {
            txt.text = nextTask.Name;
            nextTask.OnComplete.AddListener(() => OnTaskCompleted(txt, showTasks ? miniMapTaskIcon : null, nextTask));
            if (TasksManager.Instance.TasksLocked)
            {
                txt.gameObject.SetActive(false);
            }
        }
    }

    int TasksSorter(BaseTask a, BaseTask b)
    {
        return a.Id.CompareTo(b.Id);
    }

    /// <summary>
    /// Searches the pool first, then each challenge task and its PairTask, and returns null when
    /// nothing matches.
    /// </summary>
    public BaseTask GetTaskById(uint id)
    {
        for (int i = 0; i < _taskPool.Length; i++)
        {
            if (_taskPool[i].Id == id)
            {
                return _taskPool[i];
            }
        }

        for (int i = 0; i < _challengeTasks.Length; i++)
        {
            if (_challengeTasks[i].Id == id)
            {
                return _challengeTasks[i];
            }

            if (_challengeTasks[i].PairTask && _challengeTasks[i].PairTask.Id == id)
            {
                return _challengeTasks[i].PairTask;
            }
        }
        return null;
    }

    void OnTasksLocked()
    {
        // Random.Range with ints excludes the upper bound, so the index is always a valid
        // challenge task.
        OnTasksLockedSpecific((byte)UnityEngine.Random.Range(0, _challengeTasks.Length));
    }

    void OnTasksLockedSpecific(byte challengeTaskIndex)
    {
        Debug.Log("Locking by sabotage task: " + challengeTaskIndex);

        _challengeTasksCount++;

        _chosenChallengeTask = _challengeTasks[challengeTaskIndex];

        // The challenge task is reset and enabled on every peer, imposters included.
        _chosenChallengeTask.SetProgress(0);
        _chosenChallengeTask.enabled = true;

        if (LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer)
            if (NetworkManager.Instance.LocalPlayer.Type == NetworkedPlayer.playerType.Imposter)
            {
                // Imposters stop here, so their UI is left unchanged and no challenge entry is
                // added.
                return;
            }

        for (int i = 0; i < _chosenTasks.Count; i++)
        {
            _chosenTasks[i].Outline(false);
        }

        for (int i = 0; i < _tasksTexts.Count; i++)
        {
            _tasksTexts[i].SetActive(false);
        }

        for (int i = 0; i < MiniMapIcons.Count; i++)
        {
            // A destroyed icon compares equal to null in Unity, so replaced entries are skipped.
            if (MiniMapIcons[i] )
                MiniMapIcons[i].HideItem();
        }

        // A new challenge icon and text are created on each lock; unlock only hides them.
        _challengeTaskMapIcon = Instantiate(MiniMapIconPrefab, _chosenChallengeTask.transform);
        _challengeTaskMapIcon.transform.localPosition = Vector3.zero;
        _challengeTaskMapIcon.transform.localRotation = Quaternion.identity;

        GameObject challengeTaskText = Instantiate(TaskTextPrefab, Container);
        TMP_Text txt = challengeTaskText.GetComponent<TMP_Text>();
        txt.text = _chosenChallengeTask.Name;
        _challengeTaskText = challengeTaskText;
    }

    void OnTasksUnlocked()
    {
        if (LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer)
            if (NetworkManager.Instance.LocalPlayer.Type == NetworkedPlayer.playerType.Imposter)
            {
                return;
            }

        // Outlines and icons come back only for tasks not yet complete, while all texts return and
        // finished ones stay green.
        for (int i = 0; i < _chosenTasks.Count; i++)
        {
            if (_chosenTasks[i].CompletionStatus != BaseTask.completionStatus.Complete)
            {
                _chosenTasks[i].Outline(true);
            }
        }

        for (int i = 0; i < _tasksTexts.Count; i++)
        {
            _tasksTexts[i].SetActive(true);
        }

        for (int i = 0; i < MiniMapIcons.Count; i++)
        {
            if (_chosenTasks[i].CompletionStatus != BaseTask.completionStatus.Complete)
            {
                if (MiniMapIcons[i])
                    MiniMapIcons[i].ShowItem();
            }
        }

        _challengeTaskText.SetActive(false);
        _challengeTaskMapIcon.HideItem();
    }

    void Update()
    {
    }

    void ChooseRandomTasks()
    {

        // With no tasks to do, nothing is cleared or drawn.
        if (TaskCount <= 0) return;

        // Order matters: the draw fills _chosenTasks, the UI is built from it, and then every pool
        // task not drawn is marked completed.
        ClearPreviousTasks();
        GetRandomTaskFromPool();
        SetupChosenTasks();
        DeactivateTasksOutOfList();
    }

    void ClearPreviousTasks()
    {
        _chosenTasks.Clear();
        // Destroys every child of Container, not only the entries this class made.
        foreach (Transform child in Container)
        {
            Destroy(child.gameObject);
        }

        foreach (bl_MiniMapItem t in MiniMapIcons)
        {
            Destroy(t.gameObject);
        }
        MiniMapIcons.Clear();
    }



    void GetRandomTaskFromPool()
    {
        Debug.Log("Generating tasks from pool");

        int safeExit = 0;
        // Draws min(_maxConcurrentTasks, TaskCount): with max 6, TaskCount 4 draws 4 and TaskCount
        // 10 draws 6.
        uint taskCount = _maxConcurrentTasks;
        if (TaskCount < _maxConcurrentTasks)
        {
            taskCount = (uint)TaskCount;
        }
        while (_chosenTasks.Count< taskCount)
        {
            BaseTask nextTask = GetNextTaskFromPool();
            _chosenTasks.Add(nextTask);

            safeExit++;
            if (safeExit > 1000)
            {
                Debug.LogError("BREAKING OUT OF INFINITE LOOP");
                break;
            }
        }
    }

    /// <summary>
    /// Each call advances the seeded generator, so peers stay in step only while they make the same
    /// draws in the same order; an Id already chosen is rejected and drawn again, and null is
    /// returned once the attempt limit is reached.
    /// </summary>
    BaseTask GetNextTaskFromPool()
    {
        int safeExit = 0;
        while (safeExit < 1000)
        {
            safeExit++;

            int taskRnd = _taskRNG.Next(0, _taskPool.Length);

            BaseTask nextTask = _taskPool[taskRnd];

            bool taskAlreadyExists = false;
            foreach (BaseTask task in _chosenTasks)
            {
                if (nextTask.Id == task.Id)
                {
                    taskAlreadyExists = true;
                    break;
                }

            }

            if (!taskAlreadyExists)
            {
                return nextTask;
            }

            safeExit++;
            if (safeExit > 1000)
            {
                Debug.LogError("BREAKING OUT OF INFINITE LOOP");
                break;
            }
        }
        return null;
    }

    void SetupChosenTasks()
    {
        // Imposters get no icons, but they still get text entries and completion listeners.
        bool showTasks = true;

        foreach (BaseTask task in _chosenTasks)
        {
            task.ResetStatus();

            if (LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer)
            {
                if (NetworkManager.Instance.LocalPlayer.Type == NetworkedPlayer.playerType.Imposter)
                {
                    showTasks = false;
                }
            }

            bl_MiniMapItem miniMapTaskIcon = null;
            if (showTasks)
            {
                miniMapTaskIcon = Instantiate(MiniMapIconPrefab, task.transform);
                miniMapTaskIcon.transform.localPosition = Vector3.zero;
                miniMapTaskIcon.transform.localRotation = Quaternion.identity;
                MiniMapIcons.Add(miniMapTaskIcon);
            }


            TMP_Text txt = Instantiate(TaskTextPrefab, Container).GetComponent<TMP_Text>();
            _tasksTexts.Add(txt.gameObject);
            if (task.Name != "")
            {
                txt.text = task.Name;
                // The lambda captures this task's own text, icon and task, so each callback
                // updates its own entry.
                task.OnComplete.AddListener(() => OnTaskCompleted(txt, showTasks ? miniMapTaskIcon : null, task));
            }
        }
    }

    void OnTaskCompleted(TMP_Text _taskText, bl_MiniMapItem _miniMapIcon, BaseTask task)
    {
        if (_taskText)
        {
            _taskText.color = Color.green;
        }

        if (_miniMapIcon)
        {
            _miniMapIcon.HideItem();
        }

        Debug.Log("Tasks left in deck: " + (TaskCount - _maxConcurrentTasks - CompletedTasksCount));

        CompletedTasksCount++;

        // Offline too, a finished task is replaced while the deck has tasks left; only the end differs.
        if (LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer || CompletedTasksCount < TaskCount)
        {
            // In multiplayer, reaching TaskCount makes only the master announce the crewmate win;
            // other peers just count.
            if (CompletedTasksCount >= TaskCount)
            {
                if (PhotonNetwork.IsMasterClient)
                {
                    LevelManager.Instance.SendWinnersEvent(NetworkedPlayer.playerType.Crewmate);
                }
            }
            else
            {
                // TaskCount int minus a uint is computed as a long. With TaskCount 10 and max 6,
                // completions 1 to 4 are replaced, 5 to 9 shrink the list, and the 10th ends the
                // game; with TaskCount 4 the bound is -2, so nothing is replaced.
                if (CompletedTasksCount <= TaskCount - _maxConcurrentTasks)
                {
                    // Removing the entry from the list keeps lock and unlock from touching a
                    // destroyed object.
                    _tasksTexts.Remove(_taskText.gameObject);

                    if (_taskText)
                    {
                        Destroy(_taskText.gameObject);
                    }

                    if (_miniMapIcon)
                    {
                        MiniMapIcons.Remove(_miniMapIcon);
                        Destroy(_miniMapIcon.gameObject);
                    }

                    // Drawn while the finished task is still listed, so it can't be its own
                    // replacement (reset, then completed again by the master's close).
                    AddNextTask();
                    _chosenTasks.Remove(task);
                }
            }
        }
        else
        {
            // Reached only offline once TaskCount is met; OnFinishedTasks fires one frame later.
            if (CompletedTasksCount >= TaskCount)
            {
                StartCoroutine(OnTaskCompletedCouroutine());
            }
        }

        OnTaskComplete?.Invoke();
    }

    IEnumerator OnTaskCompletedCouroutine()
    {
        yield return null;
        OnFinishedTasks?.Invoke();
    }
    IEnumerator OnTaskCompletedCouroutineImposter()
    {
        yield return null;
        LevelManager.Instance.EndGame.OnLose();
    }

    /// <summary>
    /// Matches by GameObject and marks each pool task that was not drawn as completed without
    /// feedback; if a task is drawn later, AddNextTask resets it.
    /// </summary>
    void DeactivateTasksOutOfList()
    {
        foreach (BaseTask t in _taskPool)
        {
            bool TaskIsInList = false;
            foreach (BaseTask i in _chosenTasks)
            {
                if(t.gameObject == i.gameObject)
                {
                    TaskIsInList = true;
                    break;
                }
            }

            if(!TaskIsInList)
            {
                t.SetAsCompletedNoFeedback();
            }
        }
    }

    void OnDrawGizmos()
    {
        if (_chosenTasks == null) return;

        Gizmos.color = Color.cyan;
        // Editor-only aid that draws a tall vertical line above each chosen task.
        foreach (BaseTask baseTask in _chosenTasks)
        {
            Vector3 pointA = baseTask.gameObject.transform.position;
            Vector3 pointB = baseTask.gameObject.transform.position + Vector3.up * 1000f;
            if (baseTask.CompletionStatus == BaseTask.completionStatus.Complete)
            {
                Gizmos.color = Color.green;
            }

            Gizmos.DrawLine(pointA, pointB);
        }
    }

    public void TrySabotageTask(uint id)
    {
        byte taskIndex = 0;
        // An Id with no match leaves the index at 0, so the first challenge task is requested.
        for (byte i = 0; i < _challengeTasks.Length; i++)
        {
            if (_challengeTasks[i].Id == id)
            {
                taskIndex = i;
                break;
            }
        }

        Debug.Log("Requesting to sabotage: " + taskIndex);
        _view.RPC("RequestSabotageServer", RpcTarget.MasterClient, taskIndex);
        // Flushes the RPC at once instead of waiting for the next send tick.
        PhotonNetwork.SendAllOutgoingCommands();
    }

    public void TrySabotageRandomTask()
    {
        TrySabotageTask(_challengeTasks[UnityEngine.Random.Range(0, _challengeTasks.Length)].Id);
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    { }

    [PunRPC]
    void BroadcastTasks(uint seed)
    {
        // Runs on clients when the master's buffered seed arrives.
        StartCoroutine(BroadcastTasksRoutine(seed));
    }

    [PunRPC]
    void RequestSabotageServer(byte taskIndex, PhotonMessageInfo info)
    {
        // The master rejects a request if the cooldown runs, if any challenge task is already
        // active, or if the sender is not an imposter.
        if (!PhotonNetwork.IsMasterClient)
            return;

        if (TasksManager.Instance.SabotageCooldown.Running)
        {
            Debug.Log("Cannot sabotage: " + taskIndex + ", Cooldown is runnimg");
            return;
        }

        for (int i = 0; i < _challengeTasks.Length; i++)
        {
            if (_challengeTasks[i].Active)
            {
                Debug.Log("Cannot sabotage, already sabotaging by: " + _challengeTasks[i]);
                return;
            }
        }

        if (NetworkManager.Instance.GetPlayerById(info.Sender.ActorNumber).Type == NetworkedPlayer.playerType.Imposter)
        {
            if (!_challengeTasks[taskIndex].Active)
            {
                Debug.Log(_challengeTasks[taskIndex] + " Accepted sabotage request, broadcasting...");
                // Clears this view's buffered sabotage cooldown before the broadcast. The sabotage
                // itself goes to All and is not buffered.
                PhotonNetwork.RemoveBufferedRPCs(_view.ViewID, "BroadcastSabotageCooldown");
                // All includes the master, so the master locks through the same path as every
                // client.
                _view.RPC("ResponseSabotageClient", RpcTarget.All, taskIndex);
                PhotonNetwork.SendAllOutgoingCommands();
            }
            else
            {
                Debug.Log(_challengeTasks[taskIndex] + " is not active, cannot sabotage");
            }
        }
    }

    [PunRPC]
    void ResponseSabotageClient(byte taskIndex)
    {
        Debug.Log("Locking tasks from server: " + taskIndex);
        TasksManager.Instance.LockTasks(true, taskIndex);
    }

    IEnumerator BroadcastTasksRoutine(uint seed)
    {
        Debug.Log("Received tasks from server. Waiting to spawn player...");
        // The seed is stored at once, but the generator is built only after the spawn, just before
        // generation.
        _tasksSeed = seed;

        while (!_ready)
        {
            yield return null;
        }

        Debug.Log("Player spawned, setup tasks");
        _taskRNG = new PredictableRandomNumberGenerator(_tasksSeed);

        // GenerateTasksRoutine waits on _ready again, which is already true here, so it proceeds
        // in its first frame.
        GenerateTasks();
    }

    public BaseTask GetRandomSabotageTask()
    {
        // Collects each active challenge task and active pair task, then picks one with the
        // unseeded UnityEngine.Random; returns null if none are active.
        List<BaseTask> sabotageTasks = new List<BaseTask>();

        for (int i = 0; i < _challengeTasks.Length; i++)
        {
            if (_challengeTasks[i].Active)
            {
                sabotageTasks.Add(_challengeTasks[i]);
            }

            if(_challengeTasks[i].PairTask && _challengeTasks[i].PairTask.Active)
            {
                sabotageTasks.Add(_challengeTasks[i].PairTask);
            }
        }

        if (sabotageTasks.Count > 0)
        {
            return sabotageTasks[UnityEngine.Random.Range(0, sabotageTasks.Count)];
        }
        else
        {
            return null;
        }
    }

    public BaseTask GetRandomTask()
    {
        // Same as GetRandomSabotageTask but over the chosen tasks and their pair tasks; null if
        // none is active.
        List<BaseTask> startedTasks = new List<BaseTask>();

        for (int i = 0; i < _chosenTasks.Count; i++)
        {
            if(_chosenTasks[i].Active)
            {
                startedTasks.Add(_chosenTasks[i]);
            }

            if(_chosenTasks[i].PairTask && _chosenTasks[i].PairTask.Active)
            {
                startedTasks.Add(_chosenTasks[i].PairTask);
            }
        }

        if(startedTasks.Count > 0)
        {
            return startedTasks[UnityEngine.Random.Range(0, startedTasks.Count)];
        }
        else
        {
            return null;
        }
    }
}
