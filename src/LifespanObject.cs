using UnityEngine;

/// <summary>
/// Destroys self after certain time since start.
/// </summary>
public class LifespanObject : MonoBehaviour
{
    [SerializeField] private float _lifeSpan = 5;

    private void Start()
    {
        // The destroy is scheduled from Start, so the lifespan counts from the first frame the
        // object is active.
        Invoke(nameof(DestroyObject), _lifeSpan);
    }

    /// <summary>
    /// Destroy the scene instance of this object.
    /// </summary>
    private void DestroyObject()
    {
        Destroy(gameObject);
    }
}
