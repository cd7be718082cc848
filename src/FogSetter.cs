using UnityEngine;

/// <summary>
/// Updates global RunderSettings for fog.
/// </summary>
public class FogSetter : MonoBehaviour
{
    [SerializeField] private FogSettings[] _fogModes;

    /// <summary>
    /// Applies specific fog mode.
    /// </summary>
    public void SetFog (int id)
    {
        // No bounds check here; an id outside _fogModes throws.
        _fogModes[id].Apply();
    }

    #region Fog Settings

    /// <summary>
    /// Fog container class.
    /// </summary>
    [System.Serializable]
    public class FogSettings
    {
        [SerializeField] private FogMode _mode;
        [SerializeField] private Color _color = Color.black;
        [SerializeField] private float _start;
        [SerializeField] private float _end = 10;

        /// <summary>
        /// Applies specific fog params.
        /// </summary>
        public void Apply()
        {
            // These write the global RenderSettings, so the last applied mode wins for the whole
            // active scene.
            RenderSettings.fogColor = _color;
            RenderSettings.fogMode = _mode;
            RenderSettings.fogStartDistance = _start;
            // Start and end distances only affect Linear fog; the exponential modes rely on
            // density instead.
            RenderSettings.fogEndDistance = _end;
        }
    }

    #endregion
}
