/*
 * Hides every active child, then re-enables them one by one in hierarchy order, one every _rate
 * seconds, whenever the object is enabled or Trigger is called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SequenceActivator : MonoBehaviour
{
    [SerializeField] private float _rate = .5f;

    private List<GameObject> _activables = new List<GameObject>();
    private void OnEnable() => Trigger();
    public void Trigger() => StartCoroutine(activationRoutine());
    private IEnumerator activationRoutine()
    {
        yield return null;

        _activables.Clear();
        for (int i = 0; i < transform.childCount; i++)
        {
            if (transform.GetChild(i).gameObject.activeSelf)
            {
                transform.GetChild(i).gameObject.SetActive(false);
                _activables.Add(transform.GetChild(i).gameObject);
            }
        }

        float timer = _rate;

        for (int i = 0; i < _activables.Count; i++)
        {
            while (timer > 0)
            {
                timer -= Time.deltaTime;
                yield return null;
            }
            // Adding instead of resetting carries leftover time forward; e.g. a timer at -0.1 with
            // rate 0.5 becomes 0.4.
            timer += _rate;
            _activables[i].SetActive(true);
        }
    }
}
