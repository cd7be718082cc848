/*
 * Adds pointer-click handling to a minimap icon: each AddClickEvent call starts a coroutine that
 * waits one frame, runs Init to put an EventTrigger (and an optional attachable copy) on the icon
 * once, then appends a PointerClick entry that runs the given callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Advance_bl_MiniMapItem : bl_MiniMapItem
{
    [SerializeField]
    private GameObject _attachable;

    private EventTrigger _trigger;
    private bool _init;

    private void Init()
    {
        // Guards against adding a second EventTrigger and a second attachable copy when several
        // click events are added, and waits for the icon when it is not made yet.
        if (_init || !iconItem) return;

        _init = true;
        _trigger = iconItem.gameObject.AddComponent<EventTrigger>();

        if (_attachable)Instantiate(_attachable, iconItem.transform);
    }

    public void AddClickEvent(System.Action ev)
    {
        Init();
        // Init may already succeed here, but the entry itself is still only added after the
        // coroutine's one-frame wait.
        StartCoroutine(delaySetup(ev));
    }

    public void AddClickEvent<T>(System.Action<T> ev, T parameter)
    {
        StartCoroutine(delaySetup(ev, parameter));
    }

    private IEnumerator delaySetup(System.Action ev)
    {
        yield return null;
        Init();

        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;
        entry.callback.AddListener((eventData) => { ev.Invoke(); });
        _trigger.triggers.Add(entry);
    }

    private IEnumerator delaySetup<T>(System.Action<T> ev, T parameter)
    {
        yield return null;
        Init();

        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;
        // The lambda holds the parameter passed to AddClickEvent, so every click hands that same
        // value to the callback.
        entry.callback.AddListener((eventData) => { ev.Invoke(parameter); });
        _trigger.triggers.Add(entry);
    }
}
