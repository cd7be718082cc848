using UnityEngine;

/// <summary>
/// Spawn objects.
/// </summary>
public class ObjectSpawn : MonoBehaviour
{
    [SerializeField] private GameObject _spawnable;

    /// <summary>
    /// Spawn common prefab.
    /// </summary>
    public void Spawn()
    {
        Spawn(transform);
    }

    /// <summary>
    /// Spawn common prefab at target position.
    /// </summary>
    public void Spawn(GameObject position)
    {
        Spawn(position.transform);
    }

    /// <summary>
    /// Spawn common prefab at target transform.
    /// </summary>
    public void Spawn (Transform position)
    {
        // Activates the copy, so the prefab can be stored inactive. The copy has no parent.
        Instantiate(_spawnable, 
            position.position,
            position.rotation).SetActive(true);
    }
}
