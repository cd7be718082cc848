/*
 * Lets the player drag an object with the mouse; TasksManager calls the click handlers after Start
 * registers the object. While dragging, the object follows the cursor at its current distance from
 * the task camera. It can be clamped to a rectangle around its parent's local origin, and it keeps
 * its local depth. On release it can snap back to the local position it had at Start.
 */
using UnityEngine;


public class MouseDragable : MonoBehaviour, ITaskClickable {
    public enum axis {
        Horizontal = 0,
        Vertical = 1
    }
    [SerializeField]
    private bool _autoResetOnRelease = true;
    [SerializeField]
    private bool _localZ = true;
    [SerializeField]
    private UnityEngine.Events.UnityEvent _onDragStart;
    [SerializeField]
    private UnityEngine.Events.UnityEvent _onDragEnd;

    [Space]
    [SerializeField]
    private Vector2 _clampArea;

    private float _localZPos;
    private Vector3 _startPoint;
    private bool _clampToArea;

    void Start () {
	    _startPoint = transform.localPosition;
        TasksManager.Instance.AddClickable(this, gameObject);
        if (_localZ) {
            _localZPos = transform.localPosition.z;
        }
		// A zero-size area turns clamping off.
		_clampToArea = _clampArea.sqrMagnitude > 0;
	}

    private void OnDestroy() {
        TasksManager.Instance.RemoveClickable(gameObject);
    }

    public void ResetOrigin() {
        transform.localPosition = _startPoint;
    }

    public void OnClickDown() {
        _onDragStart.Invoke();
    }

    public void OnClickUp() {
        if (_autoResetOnRelease) {
            ResetOrigin();
        }
        _onDragEnd.Invoke();
    }

    public void OnClickDrag() {
        // Returns when the component has been destroyed but the call still arrives.
        if (!this) {
            return;
        }

        float depthPos = 0;
        // Depth along the task camera's view axis, so the projected cursor point lands at the
        // object's current distance.
        float cameraDepth = TasksManager.Instance.TaskCamera.transform.InverseTransformPoint(transform.position).z;
        if (_localZ) {
            depthPos = transform.localPosition.z;
        }
        else {
            depthPos = 0;
        }
        Vector3 targetPos = TasksManager.Instance.TaskCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, cameraDepth));
        transform.position = targetPos;

        
		if(_clampToArea)
		{
            var localPos = transform.localPosition;
            // Limits are centred on the parent's local origin: an area of (4, 2) keeps x in [-2,
            // 2] and y in [-1, 1].
            localPos.x = Mathf.Clamp(localPos.x, -_clampArea.x * 0.5f, _clampArea.x * 0.5f);
            localPos.y = Mathf.Clamp(localPos.y, -_clampArea.y * 0.5f, _clampArea.y * 0.5f);
            transform.localPosition = localPos;
        } 
        
        // Restores the local z read before moving, undoing any depth change from the projection.
        if (_localZ) {
            var localPos = transform.localPosition;
            transform.localPosition = new Vector3(localPos.x, localPos.y, depthPos);
		}
    }

    private void OnDrawGizmos()
    {
		if(_clampArea.sqrMagnitude > 0)
		{
            Gizmos.DrawWireCube(transform.parent.position, _clampArea);
        }
    }
}
