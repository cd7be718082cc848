using UnityEngine;

/// <summary>
/// The level's patrol points, where bots roam and flee to.
/// </summary>
public class AiSpawner : MonoBehaviour
{
    [SerializeField] private Transform[] _patrolPoints;

    public Transform[] PatrolPoints => _patrolPoints;
}
