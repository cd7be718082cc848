using UnityEngine;

/// <summary>
/// Instantiates target prefab.
/// </summary>
public class Instantiator : MonoBehaviour
{
    [SerializeField] private GameObject _prefab;

    /// <summary>
    /// Instiatiate prefab.
    /// </summary>
    public void Trigger ()
    {
        // Spawned at the prefab's own position and rotation, with no parent.
        Instantiate(_prefab);
    }
}
