/*
 * Invokes _trigger once after a delay measured in scaled frame time. The delay starts from
 * Trigger, or automatically on each enable when _autoStart is positive.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class DelayEvent : MonoBehaviour {
    [SerializeField]
	private UnityEvent _trigger;
    [SerializeField]
    [Tooltip("0 means don't autostart")]
    private float _autoStart;

    void OnEnable () {
        if (_autoStart > 0) {
            Trigger(_autoStart);
        }
    }

    public void Cancel () {
        StopAllCoroutines();
    }

	public void Trigger (float delay) {

        // Coroutines cannot start on an inactive object, so calls made while inactive are dropped.
        // Each other call runs its own countdown and fires once, and Cancel stops them all.
        if (gameObject.activeInHierarchy) {
            StartCoroutine(triggerRoutine(delay));
        }
	}

    private IEnumerator triggerRoutine (float delay) {
        var timer = delay;
        // A delay of zero or less invokes at once, inside the Trigger call.
        while (timer > 0) {
            timer -= Time.deltaTime;
            yield return null;
        }
        _trigger.Invoke();
    }
}
