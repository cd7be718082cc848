using UnityEngine;

/// <summary>
/// Modifies target material params.
/// </summary>
public class MaterialTweaker : MonoBehaviour
{
    [SerializeField] private string _colorPropertyName = "_Color";

    private Material _material;

    private void Awake()
    {
        // Renderer.material makes a per-instance material copy; this throws if no child renderer
        // exists.
        _material = GetComponentInChildren<Renderer>(true).material;
    }

    /// <summary>
    /// Applies material color.
    /// </summary>
    public void SetColor (Color color)
    {
        _material.SetColor(_colorPropertyName, color);
    }

    /// <summary>
    /// Applies material color alpha.
    /// </summary>
    public void SetAlpha (float alpha)
    {
        // Reads and writes back the whole color so only alpha changes.
        Color c = _material.GetColor(_colorPropertyName);

        c.a = alpha;

        _material.SetColor(_colorPropertyName, c);
    }
}
