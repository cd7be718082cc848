using UnityEngine;

/// <summary>
/// Destroy target object.
/// </summary>
public class ObjectDestroyer : MonoBehaviour
{
    /// <summary>
    /// Destroys the target object.
    /// </summary>
    public void DestroyTarget(Object obj)
    {
        // This overload accepts any UnityEngine.Object, such as a component or asset.
        Destroy(obj);
    }

    /// <summary>
    /// Destroys the target object.
    /// </summary>
    public void DestroyTarget(GameObject obj)
    {
        // A GameObject-specific overload makes the method selectable from inspector events.
        Destroy(obj);
    }
}
