/*
 * Serializable concrete UnityEvent subclasses for float, int, bool, GameObject and Vector3
 * payloads, so Unity can serialize them and show their listeners in the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

namespace CustomUnityEvents
{
    [System.Serializable]
    public class floatEvent : UnityEvent<float> { }

    [System.Serializable]
    public class intEvent : UnityEvent<int> { }

    [System.Serializable]
    public class boolEvent : UnityEvent<bool> { }

    [System.Serializable]
    public class gameObjectEvent : UnityEvent<GameObject> { }

    [System.Serializable]
    public class vector3Event : UnityEvent<Vector3> { }
}
