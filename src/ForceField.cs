/*
 * Pushes rigidbodies inside this trigger directly away from its centre every physics step. Bodies
 * are collected on trigger enter and dropped on exit or once destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class ForceField : MonoBehaviour
{
    [SerializeField]
    private float _force = 1;

    private List<Rigidbody> _targets = new List<Rigidbody>();

    private void OnTriggerEnter(Collider other)
    {
        // Colliders without a rigidbody cannot receive force and are ignored.
        if(!other.attachedRigidbody)
        {
			return;
		}
		if (!_targets.Contains(other.attachedRigidbody))
		{
            _targets.Add(other.attachedRigidbody);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if(!other.attachedRigidbody)
        {
            return;
        }
        if (_targets.Contains(other.attachedRigidbody))
        {
            _targets.Remove(other.attachedRigidbody);
        }
    }

    private void FixedUpdate()
    {
        for (int i = 0; i < _targets.Count; i++)
        {
            if (!_targets[i])
            {
                _targets.RemoveAt(i);
                // Steps back after the removal so the next element is not skipped.
                i--;
                continue;
            }

            Vector3 force = _targets[i].position - transform.position;
            // Strength falls with distance: with _force 1, a body 2 units away gets a force of 0.5
            // along the outward direction. A negative _force pulls inward.
            _targets[i].AddForce(force.normalized * _force/ (force.magnitude));
        }
    }
}
