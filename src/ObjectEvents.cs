using UnityEngine;

/// <summary>
/// Provides common object events.
/// </summary>
public class ObjectEvents : MonoBehaviour
{
    /// <summary>
    /// Enables target gameobject.
    /// </summary>
    public void EnableObject(GameObject obj)
    {
        // Throws when obj is null; no check is made.
        obj.SetActive(true);
    }
    /// <summary>
    /// Disables target gameobject.
    /// </summary>
    public void DisableObject (GameObject obj)
    {
        // Disabling also stops Update and coroutines on the object's components.
        obj.SetActive(false);
    }
}
