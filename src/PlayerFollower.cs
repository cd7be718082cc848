using UnityEngine;

/// <summary>
/// Snaps to the player's position and rotation.
/// </summary>
public class PlayerFollower : MonoBehaviour
{
    private Transform _player;

    public void SnapToPlayer()
    {
        // Reads the player through LevelManager.Instance each call; the _player field is not used.
        transform.SetPositionAndRotation(LevelManager.Instance.Player.transform.position, LevelManager.Instance.Player.transform.rotation);
    }
}
