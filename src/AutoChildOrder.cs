/*
 * Moves this object to the first position among its siblings once, when Start runs.
 */
using UnityEngine;

public class AutoChildOrder : MonoBehaviour
{
    [SerializeField] private bool _first = true;

    private void Start()
    {
        transform.SetAsFirstSibling();
    }
}
