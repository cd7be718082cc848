/*
 * Raises _onHold every frame while a mouse press that started over this object is held, and raises
 * _onClick on release. A press counts only when the task camera's ray through the cursor first
 * hits a collider on ClickMask that belongs to this same GameObject. The release may happen
 * anywhere.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class ClickEvent : MonoBehaviour {
    [SerializeField]
    private LayerMask ClickMask = -1;
    [SerializeField]
    private UnityEngine.Events.UnityEvent _onClick;
    [SerializeField]
    private UnityEngine.Events.UnityEvent _onHold;
    Camera TaskCamera;
    bool IsHit;
    void Start() {
        TaskCamera = FindObjectOfType<TasksManager>().TaskCamera;
    }
    void Update() {
        bool mousedown = Input.GetMouseButtonDown(0);
        bool mouseup = Input.GetMouseButtonUp(0);
        if (mousedown) {
            var ray = TaskCamera.ScreenPointToRay(Input.mousePosition);
            Debug.DrawRay(ray.origin, ray.direction * 1000f, Color.magenta, 1.0f);
            RaycastHit hitInfo;
            if (Physics.Raycast(ray, out hitInfo, 1000f, ClickMask)) {
                if (hitInfo.collider?.gameObject == gameObject) {
                    // Restarting the hold loop keeps a repeated press from running two loops at
                    // once.
                    StopAllCoroutines();
                    StartCoroutine(HoldRoutine());
                    IsHit = true;
                }
            }
        }
        if (mouseup && IsHit) {
            // Ends the hold loop before the click event fires.
            StopAllCoroutines();
            _onClick.Invoke();
            IsHit = false;
        }
    }

    private IEnumerator HoldRoutine() {
        while (true) {
            _onHold.Invoke();
            yield return null;
        }
    }


}
