/*
 * Shuffles the local positions and rotations of the listed transforms among themselves, so each
 * pose read at the start goes to exactly one element.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Randomize provided hierarchy transforms.
/// Swaps rotations and positions with one another.
/// </summary>
public class HierarchyRandomizer : MonoBehaviour
{
    [SerializeField] private Transform[] _elements;

    /// <summary>
    /// Randomizes all elements.
    /// </summary>
    public void Randomize ()
    {
        List<Transform> leftover = new List<Transform>(_elements);

        // The object's own transform is left out, so it keeps its pose even when listed.
        leftover.Remove(transform);

        List<Vector3> positions = new List<Vector3>(new Vector3[leftover.Count]);
        List<Quaternion> rotations = new List<Quaternion>(new Quaternion[leftover.Count]);

        for (int i = 0; i < positions.Count; i++)
        {
            positions[i] = leftover[i].localPosition;
            rotations[i] = leftover[i].localRotation;
        }

        // Each pass gives the first element the position and rotation at one random remaining
        // index and then removes both, so no pose is reused; three elements draw from 3, then 2,
        // then 1 poses.
        while (leftover.Count > 0)
        {
            int id = Random.Range(0, positions.Count);

            leftover[0].localPosition = positions[id];
            leftover[0].localRotation = rotations[id];

            leftover.RemoveAt(0);
            positions.RemoveAt(id);
            rotations.RemoveAt(id);
        }
    }
}
