/*
 * Runs interactive tasks: it opens and closes them, passes mouse input to their controls, and
 * keeps a networked sabotage cooldown. In singleplayer, OpenTask and CloseTask act at once. In
 * multiplayer, they send a request to the master client. The master checks and updates the room's
 * OpenedTasks map of task id to player id, then answers with RPCs that run ConfirmedOpenTask or
 * ConfirmCloseTask. Completions go to the other clients as buffered RPCs, so clients that join
 * later replay them. While a task is open, Update passes presses, drags and releases to the
 * ITaskClickable registered for the collider under the task camera.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using CyviRa.Utilities;
using CyviRa.Settings;
using System.Linq;

public class TasksManager : MonoBehaviour, IPunObservable
{
    #region Events
    
    /// <summary>
    /// Serializable subclasses so these generic events can be stored and wired in the inspector.
    /// </summary>
    [System.Serializable] public class taskEvent: UnityEvent<uint>{} 
    [System.Serializable] public class taskEventIndex: UnityEvent<byte>{} 
    /// <summary>
    /// Signature of OnOpenTaskConfirmationReceive, which is invoked after the master has confirmed
    /// an opening to this client.
    /// </summary>
    public delegate void d_networkConfirmedOpenTask(uint taskId, byte playerId);
    
    #endregion
    
    #region Public Parameters
    public UnityAction OnTaskOpen;
    public UnityAction OnTaskClose;
    
    #endregion
    #region Private Parameters

    /// <summary>
    /// Assigned in Awake, so if several instances exist, Instance returns the last one to wake.
    /// </summary>
    private static TasksManager _instance;
    
    [SerializeField] private Text _titleText = null;
    [SerializeField] private Camera _taskCamera = null;
    /// <summary>
    /// Seconds that OpenDelays waits, counted in frame time, before it switches to the task camera.
    /// </summary>
    [SerializeField] private float _cameraOpenDelay = 0.5f;
    [SerializeField] private LayerMask _taskControlsLayer = 1;

    [SerializeField] private GameObject _tasksOpenUI = null;
    
    /// <summary>
    /// The task open on this client; its Unity null check stands for "a task is open" in input
    /// handling, in the singleplayer branch of PlayerOppenedTask and in ConfirmCloseTask.
    /// </summary>
    private BaseTask _currentTask = null;

    private bool _mouseDown = false; //Checks if mouse is down while clicking on a draggable
    /// <summary>
    /// Mouse position from the previous frame, used to decide whether a held button has moved far
    /// enough to count as a drag.
    /// </summary>
    private Vector2 _mousePos;
    
    /// <summary>
    /// The control that took the last press; it keeps getting drag and release calls until the
    /// button goes up.
    /// </summary>
    private ITaskClickable _draggableClickable = null;
    private bool _tasksLocked = false;

    [SerializeField] private GameObject _taskListUI;
    [SerializeField] private AudioSource _tasksAudio;

    [SerializeField] private UnityEvent _onTaskOpened; //Event fired when task gets first opened
    [SerializeField] private UnityEvent _onTaskClosed; //Event fired when task closes
    [SerializeField] private UnityEvent _onTasksLocked; //Event fired when sabotage tasks get lock
    [SerializeField] private taskEventIndex _onTasksLockedSpecific; //Event fired when sabotage tasks get lock specifying task index
    [SerializeField] private UnityEvent _onTasksUnlocked; //Event fired when sabotage tasks leasve lock state

    private EndGame _endGame;
    private PhotonView _view;

    private TaskList _taskList;
    /// <summary>
    /// Ticked in FixedUpdate only in multiplayer; the master restarts and broadcasts it in Start
    /// and in the indexed LockTasks.
    /// </summary>
    private readonly Timer _sabotageCooldown = new Timer(1.0f);
    /// <summary>
    /// Cooldown length in seconds, taken from the room settings when custom settings are on and
    /// from MainSettings otherwise; every BroadcastSabotageCooldown restarts the timer from this
    /// value.
    /// </summary>
    private float _sabotageCooldownValue;

    #endregion

    #region Network Events

    /// <summary>
    /// Invoked after ConfirmOpenTaskClient has opened the task, with the confirmed task id and
    /// player id.
    /// </summary>
    public d_networkConfirmedOpenTask OnOpenTaskConfirmationReceive;

    #endregion

    #region Getters

    public static TasksManager Instance => _instance;
    public Camera TaskCamera => _taskCamera;
    public bool TasksLocked => _tasksLocked;
    public UnityEvent OnTasksLocked => _onTasksLocked;
    public UnityEvent OnTasksUnlocked => _onTasksUnlocked;
    public taskEventIndex OnTasksLockedSpecific => _onTasksLockedSpecific;

    public BaseTask CurrentTask => _currentTask;
    public Timer SabotageCooldown => _sabotageCooldown;

    #endregion

    /// <summary>
    /// Reused raycast buffer, so any hits past the fifth on one ray are dropped.
    /// </summary>
    private readonly RaycastHit[] _rayHits = new RaycastHit[5];
    /// <summary>
    /// Maps each control's collider GameObject to its click handler; the controls fill it through
    /// AddClickable and RemoveClickable.
    /// </summary>
    private readonly Dictionary<GameObject, ITaskClickable> _clickables = new Dictionary<GameObject, ITaskClickable>();

    private void Awake()
    {
        _instance = this;
        // The PhotonView and TaskList on this GameObject are needed by every RPC and every task
        // lookup below.
        _view = GetComponent<PhotonView>();
        _taskList = GetComponent<TaskList>();
        LevelManager.Instance.OnPlayerSpawned += OnPlayerSpawn;
    }

    private void Start()
    {
        if(_titleText)
            _titleText.enabled = false;
        _endGame = FindObjectOfType<EndGame>();
        _tasksOpenUI?.SetActive(false);
        
        if (LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer)
        {
            if (NetworkManager.Instance.RoomSettings.CustomSettings.Get())
            {
                _sabotageCooldownValue = NetworkManager.Instance.RoomSettings.SabotageCooldown.Get();
            }
            else
            {
                var settings = EasySettingsProvider<MainSettings>.Instance;
                _sabotageCooldownValue = settings.SabotageTaskCooldown;
            }
            
            NetworkManager.Instance.OnPlayerLeaves += PlayerDisconnected;

            // Only the master starts the cooldown. Removing the earlier buffered broadcasts first
            // leaves one buffered copy for late joiners, and SendAllOutgoingCommands sends it
            // without waiting for the next send cycle.
            if (PhotonNetwork.IsMasterClient)
            {
                _sabotageCooldown.SetTime(_sabotageCooldownValue, true);
                PhotonNetwork.RemoveBufferedRPCs(_view.ViewID, "BroadcastSabotageCooldown");
                _view.RPC("BroadcastSabotageCooldown", RpcTarget.AllBuffered, _sabotageCooldown.CurrentTime);
                PhotonNetwork.SendAllOutgoingCommands();
            }
        }
    }

    private void OnDestroy()
    {
        // The Unity null check skips the unsubscribe when NetworkManager is missing or already
        // destroyed.
        if (NetworkManager.Instance)
        {
            NetworkManager.Instance.OnPlayerLeaves -= PlayerDisconnected;
        }
    }

    /// <summary>
    /// Master only: frees every task held by the actor who left, so others can open it, then saves
    /// the room settings.
    /// </summary>
    private void PlayerDisconnected(Photon.Realtime.Player player)
    {
        if (!PhotonNetwork.IsMasterClient)
            return;
        
        Debug.Log("Player " + player.ActorNumber + "disconnected, Tasks Manager refresh");
        
        var tasks = NetworkManager.Instance.RoomSettings.OpenedTasks.Get();

        // Keys are collected first because removing from a Dictionary while enumerating it throws.
        List<int> keysToRemove = new List<int>();
        foreach (var task in tasks)
        {
            if (task.Value == player.ActorNumber)
            {
                keysToRemove.Add(task.Key);
            }
        }

        for (int i = 0; i < keysToRemove.Count; i++)
        {
            tasks.Remove(keysToRemove[i]);
        }
        
        NetworkManager.Instance.RoomSettings.OpenedTasks.Set(tasks);
        NetworkManager.Instance.RoomSettings.SaveSettings();
    }
    
    /// <summary>
    /// Hides the task list on this client when the local networked player is an Imposter.
    /// </summary>
    private void OnPlayerSpawn(GameObject player)
    {
        if (LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer)
        {
            if (NetworkManager.Instance.LocalPlayer.Type == NetworkedPlayer.playerType.Imposter)
            {
                _taskListUI.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Dictionary.Add throws if the same GameObject is registered twice without a RemoveClickable
    /// in between.
    /// </summary>
    public void AddClickable(ITaskClickable clickable, GameObject obj)
    {
        _clickables.Add(obj, clickable);
    }

    public void RemoveClickable(GameObject obj)
    {
        _clickables.Remove(obj);
    }

    /// <summary>
    /// Sets the lock flag and fires the general lock or unlock event; unlike the indexed overload,
    /// it leaves the sabotage cooldown untouched.
    /// </summary>
    public void LockTasks(bool locktasks)
    {
        _tasksLocked = locktasks;

        if (_tasksLocked)
            OnTasksLocked.Invoke();
        else
            OnTasksUnlocked.Invoke();
    }

    /// <summary>
    /// Passes the locked task's index to OnTasksLockedSpecific. On the master, any lock or unlock
    /// through this overload also restarts the sabotage cooldown and rebroadcasts it buffered,
    /// replacing the previous buffered copy.
    /// </summary>
    public void LockTasks(bool locktasks, byte taskIndex)
    {
        _tasksLocked = locktasks;

        if (_tasksLocked)
            OnTasksLockedSpecific.Invoke(taskIndex);
        else
            OnTasksUnlocked.Invoke();

        if (PhotonNetwork.IsMasterClient)
        {
            _sabotageCooldown.Reset();
            PhotonNetwork.RemoveBufferedRPCs(_view.ViewID, "BroadcastSabotageCooldown");
            _view.RPC("BroadcastSabotageCooldown", RpcTarget.AllBuffered, _sabotageCooldown.CurrentTime);
            PhotonNetwork.SendAllOutgoingCommands();
        }
    }

    /// <summary>
    /// Answers whether playerId holds the task. Id 0 always passes, which lets callers that don't
    /// know the id leave the lookup to the master. Singleplayer only checks that some task is open.
    /// Multiplayer needs the OpenedTasks entry for the id to equal playerId.
    /// </summary>
    public bool PlayerOppenedTask(uint task, byte playerId)
    {
        if (task == 0)
            return true;
        
        if(LevelManager.Instance.GameMode == LevelManager.gameMode.Singleplayer)
            return _currentTask;

        
        byte value;
        if (NetworkManager.Instance.RoomSettings.OpenedTasks.Get().TryGetValue((int) task, out value))
        {
            if (value == playerId)
                return true;
        }

        return false;
    }

    private void Update()
    {
        TaskControlsRoutine();
    }

    private void FixedUpdate()
    {
        if (LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer)
        {
            _sabotageCooldown.Tick();
        }
    }

    /// <summary>
    /// Escape closes the task in singleplayer, and in multiplayer only when OpenedTasks holds the
    /// local player's id. The mouse checks are else-if, so the frame of a press never also runs the
    /// drag branch.
    /// </summary>
    private void TaskControlsRoutine()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (LevelManager.Instance.GameMode == LevelManager.gameMode.Singleplayer)
                CloseTask(false, (byte) 0);
            else if (NetworkManager.Instance.RoomSettings.OpenedTasks.Get().ContainsValue(NetworkManager.Instance.LocalPlayer.Id))
                CloseTask(false, NetworkManager.Instance.LocalPlayer.Id);
        }

        if (Input.GetMouseButtonDown(0))
        {
            if (_currentTask)
            {
                if (GetClickable(out var clickable))
                {
                    _mouseDown = true;
                    _draggableClickable = clickable;
                    clickable.OnClickDown();
                }
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            // A release reaches only the control that took the press, and only while a task is
            // open.
            if (_currentTask && _mouseDown)
            {
                _mouseDown = false;
                _draggableClickable.OnClickUp();
                _draggableClickable = null;
            }
        }
        else if (Input.GetMouseButton(0))
        {
            // A drag fires only if the pointer moved since the last frame; a squared distance
            // above 0.1 means more than about 0.32 pixels, so a 1-pixel move gives 1.0 and fires.
            if ((_mousePos - (Vector2)Input.mousePosition).sqrMagnitude > 0.1f)
            {
                if (_currentTask && _mouseDown)
                {
                    _draggableClickable.OnClickDrag();
                }
            }
        }

        // Stored every frame, so a drag is measured against the previous frame, not against the
        // press position.
        _mousePos = Input.mousePosition;
    }

    /// <summary>
    /// Casts a ray from the task camera through the mouse, 10 units long, on the task controls
    /// layer and ignoring triggers. Returns the first hit in buffer order whose GameObject is
    /// registered.
    /// </summary>
    private bool GetClickable(out ITaskClickable clickable)
    {
        var hits = Physics.RaycastNonAlloc(_taskCamera.ScreenPointToRay(Input.mousePosition), _rayHits, 10.0f,
            _taskControlsLayer, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < hits; i++)
        {
            if (_clickables.TryGetValue(_rayHits[i].collider.gameObject, out clickable))
            {
                return true;
            }
        }
        
        clickable = null;
        return false;
    }

    /// <summary>
    /// Opens task by request of local player (only valid in singleplayer)
    /// </summary>
    public void OpenTask(BaseTask task)
    {
        OpenTask(task, LevelManager.Instance.LocalPlayerId);
    }

    /// <summary>
    /// Opens task manually and inserts the playerId
    /// </summary>
    /// <param name="task"> The task to be opened</param>
    /// <param name="playerId"> The playerId to be inserted (Only valid in multiplayer)</param>
    public void OpenTask(BaseTask task, byte playerId)
    {
        //If multiplayer asks server to open task in place of a client
        if (LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer)
        {
            // Even the master goes through the RPC to MasterClient, so every opening passes the
            // same check in RequestOpenTaskServer.
            _view.RPC("RequestOpenTaskServer", RpcTarget.MasterClient, task.Id, playerId);
            PhotonNetwork.SendAllOutgoingCommands();
            return;
        }
        
        //Singleplayer will not ask but set locally
        if (!TaskCanBeOpened(task))
            return;
        ConfirmedOpenTask(task, playerId);
    }

    /// <summary>
    /// Opens a task that has already been accepted. A task with parent tasks opens only while at
    /// least one parent is in WaitSubtask; with two parents where neither is waiting, it returns
    /// without doing anything.
    /// </summary>
    private void ConfirmedOpenTask(BaseTask task, byte playerId)
    {
        // A task confirmed for another player is only opened virtually here; the local branch
        // handles camera, input and movement.
        bool remoteTask = (playerId != LevelManager.Instance.LocalPlayerId);
        
        bool uiActive = true;

        if (task.ParentTasks.Count > 0)
        {
            uiActive = false;
            for (int i = 0; i < task.ParentTasks.Count; i++)
            {
                if (task.ParentTasks[i].CompletionStatus == BaseTask.completionStatus.WaitSubtask)
                {
                    uiActive = true;
                    break;
                }
            }
        }
        
        if (!uiActive) return;

        //if local task
        bool openedByPlayer = false; //Track if player actually open the task (is is a subtask is might be only localized)
        if (!remoteTask)
        {
            _currentTask = task;
            _currentTask.Open();
            
            _tasksAudio.clip = EasySettingsProvider<SoundSettings>.Instance.OpenTask;
            _tasksAudio.Play();
            
            //Block player movement
            if (LevelManager.Instance.GameMode == LevelManager.gameMode.Singleplayer)
            {
                openedByPlayer = true;
                LevelManager.Instance.Player.SetState("DeathStart", true);
            }
            else
            {
                // In multiplayer, the state is set on the player object for playerId, and
                // openedByPlayer is set only when that id is the local networked player.
                NetworkManager.Instance.PlayersCollection[playerId].Locomotion.SetState("DeathStart", true);
                if (NetworkManager.Instance.LocalPlayer.Id == playerId)
                {
                    openedByPlayer = true;
                }
            }
            
            // The camera switch and UI events wait in OpenDelays; input is disabled right away,
            // only for the player's own opening.
            StartCoroutine(OpenDelays(task, openedByPlayer));

            if (openedByPlayer)
            {
                InputManager.Instance?.EnableInput(false);
            }
            
            //Disable task outline
            _currentTask.Outline(false);
        }
        else
        {
            task.VirtuallyOpen(gameObject);
        }
    }

    /// <summary>
    /// Counts frame time down from _cameraOpenDelay, so 0.5 s at 60 fps is about 30 frames. Then,
    /// only for the player's own opening, it fires the open events, shows the cursor and title,
    /// picks the culling mask by PlayerVisible, and moves the task camera to the task's CameraPoint
    /// while the main camera renderer is off.
    /// </summary>
    private IEnumerator OpenDelays(BaseTask task, bool openedByPlayer)
    {
        float timer = _cameraOpenDelay;
        while (timer > 0)
        {
            timer -= Time.deltaTime;
            yield return null;
        }
        
        if (openedByPlayer)
        {
            OnTaskOpen?.Invoke();
            
            //Events
            _onTaskOpened.Invoke();
                
            //Show cursor
            LevelManager.Instance.EndGame.ShowCursor(true);

            //Set title
            if (_titleText)
            {
                _titleText.enabled = true;
                _titleText.text = _currentTask.Name;
            }


            _taskCamera.cullingMask = task.PlayerVisible
                ? EasySettingsProvider<TasksSettings>.Instance.VisiblePlayerCameraMask
                : EasySettingsProvider<TasksSettings>.Instance.InvisiblePlayerCameraMask;

            _taskCamera.gameObject.SetActive(true);
            _taskCamera.transform.SetPositionAndRotation(_currentTask.CameraPoint.position,
                _currentTask.CameraPoint.rotation);
            LevelManager.Instance.CameraRenderer.enabled = false;
        }
    }
    
    /// <summary>
    /// Returns the first task id held by playerId in OpenedTasks, or 0, which the close path treats
    /// as no task.
    /// </summary>
    public uint GetOpenedTaskByPlayer(byte playerId)
    {
        var tasks = NetworkManager.Instance.RoomSettings.OpenedTasks.Get();

        foreach (var task in tasks)
        {
            if (task.Value == playerId)
                return (uint) task.Key;
        }

        return 0;
    }

    /// <summary>
    /// Only the master can read the local player's task id here; other clients send 0 and let
    /// RequestCloseTaskServer resolve it. A client holding task 7 sends 0, and the master maps its
    /// player id back to 7.
    /// </summary>
    public void CloseTask(bool completed)
    {
        uint openedTaskId = 0;
        //Get openedId to close it
        if (LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer && PhotonNetwork.IsMasterClient)
        {
            var tasks = NetworkManager.Instance.RoomSettings.OpenedTasks.Get();

            foreach (var task in tasks)
            {
                if (task.Value == LevelManager.Instance.LocalPlayerId)
                {
                    openedTaskId = (uint) task.Key;
                    break;
                }
            }
        }

        CloseTask(completed, openedTaskId, LevelManager.Instance.LocalPlayerId);
    }

    /// <summary>
    /// Same lookup for a given player; in singleplayer it returns early when no task is open.
    /// </summary>
    public void CloseTask(bool completed, byte playerId)
    {
        uint openedTaskId = 0;
        //Get openedId to close it
        if (LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer && PhotonNetwork.IsMasterClient)
        {
            var tasks = NetworkManager.Instance.RoomSettings.OpenedTasks.Get();
        
            foreach (var task in tasks)
            {
                if (task.Value == playerId)
                {
                    openedTaskId = (uint) task.Key;
                    break;
                }
            }
        }
        else if (LevelManager.Instance.GameMode == LevelManager.gameMode.Singleplayer)
        {
            if (!_currentTask) return;
        }

        CloseTask(completed, openedTaskId, playerId);
    }

    /// <summary>
    /// Stops unless PlayerOppenedTask accepts the pair. Multiplayer then asks the master and waits
    /// for its confirmation RPC, while singleplayer closes at once.
    /// </summary>
    public void CloseTask(bool completed, uint taskId, byte playerId)
    {
        if (!PlayerOppenedTask(taskId, playerId))
            return;
        
        if (LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer)
        {
            Debug.Log("Asking server to close task, P: " + playerId + ", Completed: " + completed + " task: " + _taskList.GetTaskById(taskId), _taskList.GetTaskById(taskId));
            _view.RPC("RequestCloseTaskServer", RpcTarget.MasterClient, taskId, completed, playerId);
            return;
        }
        
        ConfirmCloseTask(completed, playerId == LevelManager.Instance.LocalPlayerId);
    }

    /// <summary>
    /// When localTask is set, this undoes the local opening: input, pending open delay, movement
    /// lock, task close and outline, camera, title, event, cursor and speed. The outline comes back
    /// only for tasks that are not Complete, so finished tasks stay unmarked.
    /// </summary>
    private void ConfirmCloseTask(bool completed, bool localTask)
    {
        //if local task
        if (localTask)
        {
            InputManager.Instance?.EnableInput(true);

            // Stops OpenDelays if it is still waiting, so the camera can't switch to the task
            // after it has closed.
            StopAllCoroutines();
            
            LevelManager.Instance.Player?.SetState("DeathStart", false);

            if (_currentTask)
            {
                _currentTask.Close();
                if(_currentTask.CompletionStatus != BaseTask.completionStatus.Complete)
                    _currentTask.Outline(true);
            }
            _currentTask = null;

            _taskCamera.gameObject.SetActive(false);
            _taskCamera.transform.position = Vector3.down * 1000.0f;
            LevelManager.Instance.CameraRenderer.enabled = true;
            
            if (_titleText)
            {
                _titleText.enabled = false;
            }
            
            _onTaskClosed.Invoke();

            _endGame?.ShowCursor(false);

            if (LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer)
            {
                NetworkManager.Instance.LocalPlayer.RestoreSpeed();
            }
        }
        
        
        OnTaskClose?.Invoke();

        var soundSettings = EasySettingsProvider<SoundSettings>.Instance;
        // A completion plays the complete sound and a local cancel plays the close sound, while a
        // remote cancel assigns no clip.
        _tasksAudio.clip = completed ? soundSettings.CompleteTask : localTask ? soundSettings.CloseTask : null;
        _tasksAudio.Play();
    }

    /// <summary>
    /// Used for authoritative close task from server
    /// </summary>
    private void CloseTaskFinal(BaseTask task, bool completed, byte playerId)
    {
        // A missing or destroyed task is ignored.
        if(!task)
            return;
        
        // Only a completion marks the task done, plays the sound and removes its outline; Close
        // runs in both cases.
        if (completed)
        {
            task.SetAsCompleted();
            
            var soundSettings = EasySettingsProvider<SoundSettings>.Instance;
            _tasksAudio.clip = completed ? soundSettings.CompleteTask : soundSettings.CloseTask;
            
            _tasksAudio.Play();
            task.Outline(false);
        }

        task.Close();
        
        if (LevelManager.Instance.GameMode == LevelManager.gameMode.Singleplayer)
        {
            LevelManager.Instance.EndGame.ShowCursor(false);
        }
        else
        {
            // On a networked client, only the player who held the task gets the cursor and speed
            // back.
            if (LevelManager.Instance.LocalPlayerId == playerId)
            {
                LevelManager.Instance.EndGame.ShowCursor(false);
                NetworkManager.Instance.LocalPlayer.RestoreSpeed();
            }
        }
    }

    /// <summary>
    /// Force shutdown of local task (only valid in singleplayer)
    /// </summary>
    public void LocalForceClose()
    {
        // Both modes run the same local close; singleplayer first hides the cursor through
        // LevelManager's EndGame as well.
        if (LevelManager.Instance.GameMode == LevelManager.gameMode.Singleplayer)
        {
            LevelManager.Instance.EndGame.ShowCursor(false);
            ConfirmCloseTask(false, true);
        }
        else
        {
            ConfirmCloseTask(false, true);
        }
    }

    /// <summary>
    /// Complete tasks and tasks waiting on a subtask are refused. While tasks are locked, tasks
    /// that can be locked are refused and the Opened flag isn't checked; while unlocked, a task
    /// that is already open is refused.
    /// </summary>
    private bool TaskCanBeOpened(BaseTask task)
    {
        if (task.CompletionStatus == BaseTask.completionStatus.Complete ||
            task.CompletionStatus == BaseTask.completionStatus.WaitSubtask)
            return false;

        if (_tasksLocked)
        {
            if(task.CanBeLocked)
                return false;
        }
        else if (task.Opened)
        {
            return false;
        }
        
        return true;
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        
    }

    /// <summary>
    /// Runs on the master. An existing OpenedTasks entry blocks the request unless its holder has
    /// left or is dead; in that case the entry is dropped and CloseTask runs for the requesting
    /// player before the normal check.
    /// </summary>
    [PunRPC]
    private void RequestOpenTaskServer(uint taskId, byte playerId, PhotonMessageInfo info)
    {
        BaseTask task = _taskList.GetTaskById(taskId);
        byte openedBy;

        if (NetworkManager.Instance.RoomSettings.OpenedTasks.Get().TryGetValue((int) taskId, out openedBy))
        {
            if (!NetworkManager.Instance.GetPlayerById(openedBy))
            {
                NetworkManager.Instance.RoomSettings.OpenedTasks.Get().Remove((int) taskId);
                CloseTask(false,playerId);
            }
            else if (NetworkManager.Instance.GetPlayerById(openedBy).Dead)
            {
                NetworkManager.Instance.RoomSettings.OpenedTasks.Get().Remove((int) taskId);
                CloseTask(false, playerId);
            }
            else
            {
                return;
            }
        }

        //Rejected asking client because task can't be opened
        if (!TaskCanBeOpened(task))
            return;
        
        //Accepted asking client because task can be opened
        NetworkManager.Instance.RoomSettings.OpenedTasks.Get().Add((int) taskId, playerId);
        // Saving publishes the new holder. The Add above can't meet a duplicate key, because any
        // earlier entry was either absent or removed above.
        NetworkManager.Instance.RoomSettings.SaveSettings();
        
        // The confirmation goes only to the sender, which then runs ConfirmedOpenTask and
        // OnOpenTaskConfirmationReceive.
        _view.RPC("ConfirmOpenTaskClient", info.Sender, taskId, playerId);
        PhotonNetwork.SendAllOutgoingCommands();
    }

    [PunRPC]
    private void ConfirmOpenTaskClient(uint taskId, byte playerId)
    {
        BaseTask task = _taskList.GetTaskById(taskId);

        ConfirmedOpenTask(task, playerId);
        OnOpenTaskConfirmationReceive?.Invoke(taskId, playerId);
    }
    
    /// <summary>
    /// Master-side close. With id 0, it first resolves the task the player has open.
    /// </summary>
    [PunRPC]
    private void RequestCloseTaskServer(uint taskId, bool completed, byte playerId, PhotonMessageInfo info)
    {
        if (!PhotonNetwork.IsMasterClient)
            return;
        
        Debug.Log("Got request to close task (" + taskId + ") " + _taskList.GetTaskById(taskId) + " from P: " + playerId + ", completed=" + completed);
        
        //No task given, look up the one opened by the player
        if (taskId == 0)
        {
            taskId = GetOpenedTaskByPlayer(playerId);
            if (taskId > 0)
                Debug.Log("Opened task is: " + taskId + " | " + _taskList.GetTaskById(taskId), _taskList.GetTaskById(taskId));
            else
            {
                Debug.Log("No tasks opened by P: " + playerId);
                return;
            }
        }
        
        byte openedBy;
        // The entry must exist and match both playerId and the sender's actor number, so a client
        // can close only a task held under its own id.
        if (!NetworkManager.Instance.RoomSettings.OpenedTasks.Get().TryGetValue((int) taskId, out openedBy)
            || openedBy != playerId || openedBy != info.Sender.ActorNumber)
        {
            Debug.Log("Task not opened by this player");
            return;
        }
        
        //Accepted asking client as the task is already opened
        BaseTask task = _taskList.GetTaskById(taskId);

        // A completion is closed on the master and adds score to the player's Stats before any
        // client is told.
        if (completed)
        {
            CloseTaskFinal(task, completed, playerId);
            NetworkManager.Instance.PlayersCollection[playerId].Stats.AddScore();
            NetworkManager.Instance.PlayersCollection[playerId].Stats.Update();
        }
        else
        {
            CloseTaskFinal(task, false, playerId);
        }

        //Confirm only to the asking client; a completion reaches it below unless it is this master
        if (!completed || info.Sender.IsLocal)
            _view.RPC("ConfirmCloseTaskClient", info.Sender, taskId, completed, playerId);
        
        // OthersBuffered keeps the completion for clients that join later, which replay it through
        // CompleteTaskOnClient.
        if (completed)
        {
            //Complete task for all clients
            _view.RPC("CompleteTaskOnClient", RpcTarget.OthersBuffered, taskId, true, playerId);
        }

        PhotonNetwork.SendAllOutgoingCommands();
        
        // The entry is removed after the RPCs are sent, then saved so the room settings show the
        // task as no longer held.
        NetworkManager.Instance.RoomSettings.OpenedTasks.Get().Remove((int) taskId);
        
        NetworkManager.Instance.RoomSettings.SaveSettings();
    }

    [PunRPC]
    private void ConfirmCloseTaskClient(uint taskId, bool completed, byte playerId)
    {
        ConfirmCloseTask(completed, LevelManager.Instance.LocalPlayerId == playerId);
    }

    /// <summary>
    /// Applies a completion on other clients: the player who held the task closes its own view, and
    /// everyone else closes the task through CloseTaskFinal.
    /// </summary>
    [PunRPC]
    private void CompleteTaskOnClient(uint taskId, bool complete, byte playerId)
    {
        //Check if local player have spawned
        if (NetworkManager.Instance.LocalPlayer)
        {
            var task = _taskList.GetTaskById(taskId);

            if (LevelManager.Instance.LocalPlayerId == playerId)
            {
                ConfirmCloseTask(complete, true);
            }
            else
            {
                CloseTaskFinal(task, complete, playerId);
            }
        }
        else
        {
            // Before the local player has spawned, for example when a buffered completion is
            // replayed on join, the work waits for the first spawn. The variable is declared first
            // so the lambda can remove itself and run once, and CompleteDelay waits one more
            // frame.
            System.Action<GameObject> onSpawn = null;
            onSpawn = p => { LevelManager.Instance.OnPlayerSpawned -= onSpawn; StartCoroutine(CompleteDelay()); };
            LevelManager.Instance.OnPlayerSpawned += onSpawn;

            IEnumerator CompleteDelay()
            {
                yield return null;
                
                var task = _taskList.GetTaskById(taskId);
                
                if (LevelManager.Instance.LocalPlayerId == playerId)
                {
                    ConfirmCloseTask(complete, true);
                }
                else
                {
                    CloseTaskFinal(task, complete, playerId);
                }
            }
        }
    }

    /// <summary>
    /// Restarts the cooldown from _sabotageCooldownValue and passes the time since the master sent
    /// the RPC to Tick. Sent at server time 100.0 and run at 100.3, it calls Tick(0.3), so buffered
    /// replays on late joiners include the time that has passed.
    /// </summary>
    [PunRPC]
    void BroadcastSabotageCooldown(float currentTime, PhotonMessageInfo info)
    {
        _sabotageCooldown.SetTime(_sabotageCooldownValue, true);
        _sabotageCooldown.Tick((float) (PhotonNetwork.Time - info.SentServerTime));
    }
}
