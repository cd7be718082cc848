/*
 * Tracks transforms inside this object's trigger and raises events as they enter and leave.
 * OnTriggerEnter filters by tag and by an object list, records accepted transforms and raises
 * _onContact, and OnTriggerExit removes them. FixedUpdate drops destroyed contacts and, with
 * _autoSnap, moves every contact onto this object's position each physics step.
 */
using System.Collections.Generic;
using UnityEngine;


public class ContactEvent : MonoBehaviour
{
    [SerializeField]
    [Tooltip("Exit is triggered only after all contacts left")]
    private bool _accumulative;
    [SerializeField]
    private bool _autoSnap = true;
    [SerializeField]
    private List<Transform> _contacts = new List<Transform>();
    [SerializeField]
    private CustomUnityEvents.gameObjectEvent _onContact;
    [SerializeField]
    private CustomUnityEvents.gameObjectEvent _onExitContact;
    [SerializeField]
    private string _tagFilter;
    [SerializeField]
    private GameObject[] _objectsFilter;
    /// <summary>
    /// Set on disable, so the first FixedUpdate after re-enabling returns early without cleanup or
    /// snapping.
    /// </summary>
    private bool _framed;

    void OnDisable()
    {
        _framed = true;
    }

    void OnTriggerEnter(Collider other)
    {
        // A transform that is already held is ignored, so repeated enters do not duplicate it.
        if (_contacts.Contains(other.transform))
        {
            return;
        }
        if (!string.IsNullOrEmpty(_tagFilter))
        {
            if (!other.CompareTag(_tagFilter))
            {
                return;
            }
        }
        // An empty object list means no object filter; otherwise the entering object must be one
        // of the listed ones.
        if (_objectsFilter.Length > 0)
        {
            var found = false;
            for (int i = 0; i < _objectsFilter.Length; i++)
            {
                if (other.gameObject == _objectsFilter[i].gameObject)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                return;
            }
        }
        _contacts.Add(other.transform);
        // Accumulative mode raises the event only for the first contact. Otherwise every accepted
        // contact raises it, since the count is at least 1 after the add.
        if (
            _accumulative &&
            _contacts.Count == 1
        )
        {
            _onContact.Invoke(other.gameObject);
        }
        else if (
            !_accumulative &&
            _contacts.Count > 0
        )
        {
            _onContact.Invoke(other.gameObject);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (_contacts.Contains(other.transform))
        {
            _contacts.Remove(other.transform);
            // The exit event is raised only in accumulative mode, when the last tracked contact
            // leaves.
            if (_accumulative && _contacts.Count == 0)
            {
                _onExitContact.Invoke(other.gameObject);
            }
        }
    }

    public void Clear()
    {
        // Empties the list without raising exit events.
        _contacts.Clear();
    }

    void FixedUpdate()
    {
        if (_framed)
        {
            _framed = false;
            return;
        }

        // A contact destroyed inside the trigger gets no exit call, so it is dropped here.
        _contacts.RemoveAll(contact => !contact);

        if (_autoSnap && _contacts.Count > 0)
        {
            // Snapping every physics step keeps contacts pinned to this object until they are
            // removed.
            for (int i = 0; i < _contacts.Count; i++)
            {
                _contacts[i].position = transform.position;
            }
        }
    }
}
