/*
 * Drags an object along a UIPath and reports its progress as a value from 0 at the path's start to
 * 1 at its end. Dragging projects the cursor onto the straight segment between StartPoint and
 * EndPoint, while the SetValue methods place the object with the path's curve. Drag and SetValue
 * report (value + offset) * multiplier through _onDrag, and release reports the raw value through
 * _onRelease. TasksManager drives the click handlers after Start registers the object.
 */
using UnityEngine;
using UnityEngine.Events;

public class PathDragable : MonoBehaviour, ITaskClickable
    {
        [SerializeField]
        private UIPath _path;
        [SerializeField]
        private bool _localZ = true;

        [Space, SerializeField]
        private float _onDragEventOffset;

        [Space, SerializeField]
        private UnityEvent _onStart;
        [SerializeField]
        private CustomUnityEvents.floatEvent _onDrag;
        [SerializeField]
        private CustomUnityEvents.floatEvent _onRelease;

		[Space]
		[SerializeField]
		private bool _autoSnap;
		[SerializeField]
		[Range(0f, 1f)]
		private float _autoSnapValue;

        [SerializeField]
        private float _onDragEventMultiplier = 1f;
		private float _value;

		void Start ()
		{
			if (_autoSnap)
            {
                // Snapping at start moves the object and also raises _onDrag.
                SetValue(_autoSnapValue);
            }
            TasksManager.Instance.AddClickable(this, gameObject);
        }

		public void OnClickDown()
		{
			_onStart.Invoke();
		}

		public void OnClickUp()
		{
			_onRelease.Invoke(_value);
		}

		public void OnClickDrag()
		{
			float depthPos = 0f;
			// Distance along the task camera's view axis keeps the projected cursor at the
			// object's current depth.
			float cameraDepth = TasksManager.Instance.TaskCamera.transform.InverseTransformPoint(transform.position).z;
            if (_localZ) {
                depthPos = transform.localPosition.z;
            }
            else {
                depthPos = 0f;
            }
			
			Vector3 targetPos = TasksManager.Instance.TaskCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, cameraDepth));
			targetPos = FindNearestPointOnLine(_path.StartPoint, _path.EndPoint, targetPos);
			transform.position = targetPos;
			if (_localZ) {
                Vector3 localPos = transform.localPosition;
                transform.localPosition = new Vector3(localPos.x, localPos.y, depthPos);
			}

			float maxDist = (_path.EndPoint - _path.StartPoint).magnitude;
			float currentDist = (_path.EndPoint - targetPos).magnitude;

            // Example: a path 4 units long with the dragged point 1 unit from the end gives
            // InverseLerp 0.25 and a value of 0.75.
            _value = 1f - Mathf.InverseLerp(0f, maxDist, currentDist);

			// An offset of 0.5 and a multiplier of 2 turn a value of 0.75 into 2.5.
			_onDrag.Invoke((_value + _onDragEventOffset) * _onDragEventMultiplier);
		}

		public void SetValue(float value)
		{
			_value = value;
			transform.position = _path.CalculatePoint(_value);
			_onDrag.Invoke((_value + _onDragEventOffset) * _onDragEventMultiplier);
		}

		/// <summary>
		/// Moves the object without raising _onDrag.
		/// </summary>
		public void SetValueNoEvent(float value)
		{
			_value = value;
			transform.position = _path.CalculatePoint(_value);
		}

		public void ResetNoEvent()
		{
			_value = 0;
			transform.position = _path.CalculatePoint(_value);
		}

		public void SetPath(UIPath path)
		{
			// Switching paths resets the value to 0 and moves the object to the new start without
			// raising events.
			_path = path;
			_value = 0;
			transform.position = _path.CalculatePoint(_value);
		}

        private Vector3 FindNearestPointOnLine(Vector3 origin, Vector3 end, Vector3 point)
        {
            //Get heading
            Vector3 heading = (end - origin);
            float magnitudeMax = heading.magnitude;
            heading.Normalize();

            //Do projection from the point but clamp it
            Vector3 lhs = point - origin;
            float dotP = Vector3.Dot(lhs, heading);
            // Clamping keeps the result on the segment: origin (0,0,0), end (4,0,0) and point
            // (5,2,0) give a dot of 5, clamped to 4, so (4,0,0). When start and end coincide, the
            // heading normalises to zero and the origin is returned.
            dotP = Mathf.Clamp(dotP, 0f, magnitudeMax);
            return origin + heading * dotP;
        }
    }
