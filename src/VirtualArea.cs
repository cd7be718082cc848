/*
 * Picks random points inside a rectangle and draws it as a gizmo in the editor.
 */
using UnityEngine;

public class VirtualArea : MonoBehaviour
{
    [SerializeField]
    private Rect _area = new Rect(0f, 0f, 5f, 5f);

    /// <summary>
    /// Points are uniform over the rect's own coordinates, without applying the transform: the
    /// default area gives x and y in [0, 5].
    /// </summary>
    public Vector2 GetRandomPoint()
    {
        return new Vector2(_area.x + Random.Range(0f, 1f) * _area.width,
            _area.y + Random.Range(0f, 1f) * _area.height);
    }

    private void OnDrawGizmos()
    {
        Gizmos.DrawWireCube((Vector2)transform.TransformPoint(new Vector2(_area.x, _area.y)), new Vector2(_area.width, _area.height));
    }
}
