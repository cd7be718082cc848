/*
 * Holds inspector-set radius, drag and bounciness values; the class defines no methods.
 */
using UnityEngine;

public class UIPhysicsObject : MonoBehaviour
{
    [SerializeField]
    private float _radius = 1;
    [SerializeField]
    private float _drag = 0.1f;
    [SerializeField]
    private float _bounciness = 0.5f;
}
