/*
 * Models an interactive task object: it tracks a progress fraction, a completion status and an
 * open flag, fires inspector-assigned UnityEvents at each transition, and swaps renderer materials
 * to outline the object. Interaction arrives through IInteractableTarget, where CanInteract
 * accepts only Idle tasks and Interact hands the task to TasksManager.OpenTask. Open starts a
 * per-frame loop that calls OpenedRoutine until Close clears the open flag. Subclasses override
 * InternalOpen, OpenedRoutine and InternalClose, and finish by calling Complete and then
 * CommandOpen(false, true). A task can chain a sub task: Start registers it as the sub task's
 * parent, and Complete leaves it in WaitSubtask until that sub task completes.
 */
using CyviRa.Settings;
using CyviRa.Utilities;
using Opsive.UltimateCharacterController.Traits;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[SelectionBase]
public class BaseTask : MonoBehaviour, IInteractableTarget
{
    /// <summary>
    /// Idle accepts interaction, WaitSubtask means this task's own part is done but its sub task
    /// must still finish, and Complete holds until a reset.
    /// </summary>
    public enum completionStatus{
        Idle,
        WaitSubtask,
        Complete
    }

    [SerializeField]
    private string _name = string.Empty;
    [SerializeField]
    private Transform _cameraPoint = null;
    /// <summary>
    /// Fraction from 0 to 1; values at or above 1 count as complete, and SetProgress treats values
    /// at or below 0 as a reset.
    /// </summary>
    protected float _progress = 0;
    [SerializeField]
    private UnityEvent _onReady;
    [SerializeField]
    private UnityEvent _onOpen;
    [SerializeField]
    private UnityEvent _onClose;
    [SerializeField]
    private UnityEvent _onComplete;
    [SerializeField]
    private UnityEvent _onFailed;
    [SerializeField]
    private UnityEvent _onReset;
    [SerializeField]
    private uint _id = 0;
    [Space]
    [SerializeField]
    private BaseTask _subTask = null;
    [SerializeField]
    private BaseTask _pairTask = null;

    [Space]
    [Header("Visuals")]
    [SerializeField]
    private int _outlineMaterialId = 0;
    [SerializeField]
    private Renderer[] _outlinableObjects = null;
    /// <summary>
    /// Keeps a renderer's original material array next to a copy in which one slot is swapped for
    /// an outline material, so toggling the outline is a single array assignment.
    /// </summary>
    [System.Serializable]
    public class MaterialData {
        private Renderer _renderer;
        private Material[] _materials;
        private int _outlineIndex;
        private Material[] _outlined;

        public MaterialData(Renderer renderer, int outlineIndex) {
            _renderer = renderer;
            _outlineIndex = outlineIndex;
            _materials = _renderer.sharedMaterials;
            _outlined = new Material[_materials.Length];
            for (int i = 0; i < _outlined.Length; i++) {
                // Only the slot at the configured index is replaced; for example, with three
                // materials and index 1, slots 0 and 2 keep their originals. With an index outside
                // the array, no slot is replaced and outlining shows no change.
                if(_outlineIndex == i) {
                    // Each renderer gets its own instance of the outline material from
                    // TasksSettings, so copying this slot's main texture onto it leaves the
                    // settings asset untouched.
                    _outlined[i] = Instantiate(EasySettingsProvider<TasksSettings>.Instance.OutlineMaterial);
                    _outlined[i].mainTexture = _materials[i].mainTexture;
                } else {
                    _outlined[i] = _materials[i];
                }
            }
        }

        public void Outline(bool outline) {
            _renderer.sharedMaterials = outline ? _outlined : _materials;
        }
    }
    private MaterialData[] _materialsData = null;

    [Space]
    [Header("Settings")]
    [SerializeField]
    private bool _playerVisible = false;
    [SerializeField]
    private bool _canBeLocked = true;
    protected bool _open = false;
    [SerializeField]
    private string _interactMessage = "Press F to open";

    [Space]
    [Header("Stats")]
    [SerializeField, Tooltip("Avarage time to complete this task")]
    private float _completionTime = 3f;
    private Collider _collider = null;
    protected completionStatus _completionStatus = completionStatus.Idle;
    /// <summary>
    /// Tasks that use this one as their sub task, filled in by their Start through SetParentTask.
    /// </summary>
    private List<BaseTask> _parentTasks = new List<BaseTask>();
    /// <summary>
    /// True while progress set through SetProgress is below 1; every completion path clears it.
    /// </summary>
    private bool _active = false;
    /// <summary>
    /// The object that last called VirtuallyOpen; only that same object can virtually close the
    /// task.
    /// </summary>
    private GameObject _virtualOpener = null;

    #region Runtime Api
    public Transform CameraPoint => _cameraPoint;
    public string Name => _name;
    public bool Opened => _open;
    public completionStatus CompletionStatus => _completionStatus;
    public UnityEvent OnComplete => _onComplete;
    public uint Id => _id;
    public List<BaseTask> ParentTasks => _parentTasks;
    public bool PlayerVisible => _playerVisible;
    public bool CanBeLocked => _canBeLocked;
    public bool Active => _active;
    public BaseTask PairTask => _pairTask;
    /// <summary>
    /// The avarage time it takes to complete this task in seconds
    /// </summary>
    public float CompletionTime => _completionTime;
    #endregion

    /// <summary>
    /// Material data is built in Awake, so it exists before Start fires _onReady and before other
    /// objects call Outline from their own Start.
    /// </summary>
    private void Awake() {
        _collider = GetComponent<Collider>();

        _materialsData = new MaterialData[_outlinableObjects.Length];
        for (int i = 0; i < _materialsData.Length; i++) {
            _materialsData[i] = new MaterialData(_outlinableObjects[i], _outlineMaterialId);
        }
    }

    private void Start() {
        // subscribe as a parent task
        if (_subTask) {
            // Lets the sub task's Complete find this task and mark it Complete.
            _subTask.SetParentTask(this);
        }

        _onReady.Invoke();
    }

    public void Outline(bool outline) {
        // A local player of the imposter type in a multiplayer match never sees outlines; any
        // request becomes a removal.
        if(LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer && NetworkManager.Instance.LocalPlayer.Type == NetworkedPlayer.playerType.Imposter) {
            outline = false;
        }
        for (int i = 0; i < _materialsData.Length; i++) {
            _materialsData[i].Outline(outline);
        }
    }

    public virtual void SetProgress(float progress) {
        SetProgress(progress, true);
    }

    /// <summary>
    /// Any value below 1 marks the task active. A value of 1 or more completes it and asks
    /// TasksManager to close it as completed, while 0 or less resets it. For example, 0.5 only
    /// stores the progress and changes no status.
    /// </summary>
    public virtual void SetProgress(float progress, bool autoClose) {
        _active = progress < 1;

        _progress = progress;

        if (_progress >= 1) {
            Complete();
            CommandOpen(false, true);
        } else if(_progress <= 0) {
            ResetStatus();
        }
    }

    /// <summary>
    /// Forces completion without going through Complete, so sub task and parent links are not
    /// consulted. If progress is already 1 or more, it only clamps progress to 1 and returns
    /// without firing events.
    /// </summary>
    public virtual void SetAsCompleted() {
        Debug.Log($"Settings task: {this} as complete", this);
        if (_progress >= 1) {
            Debug.Log($"Task: {this} was already completed", this);
            _active = false;
            _progress = 1;
            return;
        }

        _active = false;
        _progress = 1;
        _completionStatus = completionStatus.Complete;
        Outline(false);
        _onComplete?.Invoke();
    }

    /// <summary>
    /// Makes the same state change as SetAsCompleted, but fires no event and runs even when the
    /// task is already complete.
    /// </summary>
    public void SetAsCompletedNoFeedback() {
        _active = false;
        _progress = 1;
        _completionStatus = completionStatus.Complete;
        Outline(false);
    }

    /// <summary>
    /// Unlike ResetStatus, this fires _onReady instead of _onReset and leaves the outline as it is.
    /// </summary>
    public virtual void ResetProgress() {
        _onReady.Invoke();
        _progress = 0;
        _completionStatus = completionStatus.Idle;
    }

    public void SetParentTask(BaseTask task) {
        if (_parentTasks.Contains(task) == false) {
            _parentTasks.Add(task);
        }
    }

    /// <summary>
    /// Success goes through SetProgress(1), so it completes and closes the task. Failure only
    /// zeroes progress and fires _onFailed, leaving status and the open state unchanged.
    /// </summary>
    public void SetCompleteOrFail(bool completed) {
        if(completed) {
            SetProgress(1);
        } else {
            Fail();
        }
    }

    /// <summary>
    /// Opening passes this task to TasksManager, while closing passes only the completed flag.
    /// </summary>
    protected void CommandOpen(bool open, bool completed) {
        if (open) {
            TasksManager.Instance.OpenTask(this);
        } else {
            TasksManager.Instance.CloseTask(completed);
        }
    }

    public void CloseTask() {
        CommandOpen(false, false);
    }

    public void CloseTaskComplete() {
        CommandOpen(false, true);
    }

    /// <summary>
    /// Marks the task open without firing _onOpen, InternalOpen or the per-frame routine.
    /// </summary>
    public void VirtuallyOpen(GameObject opener) {
        _open = true;
        _virtualOpener = opener;
    }

    public void VirtuallyClose(GameObject closer) {
        if(closer == _virtualOpener) {
            _open = false;
            _onClose.Invoke();
        }
    }

    /// <summary>
    /// A task with progress at or above 1 cannot be reopened. _open must be set before the
    /// coroutine starts, because BaseOpenedRoutine stops as soon as it reads _open as false.
    /// </summary>
    public void Open() {
        if (_progress >= 1) {
            return;
        }

        _onOpen.Invoke();

        _open = true;

        InternalOpen();

        StartCoroutine(BaseOpenedRoutine());
    }

    public void Close() {
        _onClose.Invoke();

        // Clearing the flag ends BaseOpenedRoutine at its next per-frame check.
        _open = false;

        InternalClose();
    }

    protected virtual void InternalOpen() {
        // do nothing;
    }

    /// <summary>
    /// Returns the task to Idle with zero progress and restores the outline; a parent's Complete
    /// calls this on its sub task to make that sub task available.
    /// </summary>
    public virtual void ResetStatus() {
        _onReset.Invoke();

        _completionStatus = completionStatus.Idle;
        _progress = 0;
        Outline(true);
    }

    /// <summary>
    /// With a sub task, this task enters WaitSubtask, resets the sub task, then still sets progress
    /// to 1, fires _onComplete and drops its outline. Without a sub task, it becomes Complete and,
    /// if it has parents, looks for the first parent in WaitSubtask.
    /// </summary>
    protected virtual void Complete() {
        if (_completionStatus == completionStatus.Complete) {
            return;
        }

        // subtask check
        if (_subTask) {
            _completionStatus = completionStatus.WaitSubtask;
            _subTask.ResetStatus();
        } else {
            _completionStatus = completionStatus.Complete;
            if (_parentTasks.Count > 0) {
                bool parentClosed = false;

                // The first waiting parent is set to Complete directly, without firing that
                // parent's events. parentClosed becomes true only if that parent is the last entry
                // in the list. With a single parent, for example, that parent just has to be
                // waiting.
                for (int i = 0; i < _parentTasks.Count; i++) {
                    if (_parentTasks[i].CompletionStatus == completionStatus.WaitSubtask) {
                        if (i == _parentTasks.Count - 1) {
                            parentClosed = true;
                        }

                        _parentTasks[i]._completionStatus = completionStatus.Complete;
                        break;
                    }
                }

                if (parentClosed == false) {
                    // With no qualifying parent, this task falls back to Idle and fires no
                    // _onComplete.
                    ResetStatus();
                    return;
                }
            }
        }

        _progress = 1;
        _onComplete.Invoke();
        Outline(false);
    }

    /// <summary>
    /// Only progress and the event change here; subclasses add their own reset on failure.
    /// </summary>
    public virtual void Fail() {
        _progress = 0;
        _onFailed.Invoke();
    }

    protected virtual void InternalClose() {
        // do nothing
    }

    public void TryCompleteTask() {
        TryComplete();
    }

    /// <summary>
    /// The base version always succeeds; TryCompleteTask ignores the returned value.
    /// </summary>
    protected virtual bool TryComplete() {
        return true;
    }

    /// <summary>
    /// The first OpenedRoutine call happens in the same frame as Open, then one call follows on
    /// each later frame.
    /// </summary>
    IEnumerator BaseOpenedRoutine() {
        while (_open) {
            OpenedRoutine();
            yield return null;
        }
    }

    protected virtual void OpenedRoutine() {
        // do nothing
    }

    /// <summary>
    /// Runs the callback one frame later.
    /// </summary>
    protected void DelayTask(System.Action callback) {
        StartCoroutine(delayTask(callback));
    }

    IEnumerator delayTask(System.Action callback) {
        yield return null;
        callback.Invoke();
    }

    protected void DelayTask(UnityEvent callback) {
        StartCoroutine(delayTask(callback));
    }

    IEnumerator delayTask(UnityEvent callback) {
        yield return null;
        callback.Invoke();
    }

    public bool CanInteract(GameObject character) {
        // Tasks waiting on their sub task or already complete refuse interaction, and each
        // accepted check also shows the prompt.
        bool result = _completionStatus == completionStatus.Idle;
        if (result) {
            InteractMessageUI.Instance?.ShowMessage(_interactMessage);
        }
        return result;
    }

    public void Interact(GameObject character) {
        CommandOpen(true, false);
    }

    public string Instructions(GameObject character) {
        return _interactMessage;
    }
}
