/*
 * Sends a player color to listeners through a UnityEvent, using the saved shop color unless a
 * color was already set before Start.
 */
using UnityEngine;
using UnityEngine.Events;
using CyviRa.Settings;

public class PlayerSkinEvent : MonoBehaviour
{
    [System.Serializable]
    public class ColorEvent : UnityEvent<Color> { }

    [SerializeField] private ColorEvent _onColor;

    private bool _set;
    private void Start()
    {
        if (_set)
        {
            return;
        }
        SetColor(EasySettingsProvider<ShopSettings>.Instance.LoadPlayerColor());
    }

    public void SetColor(Color color)
    {
        _set = true;
        _onColor.Invoke(color);
    }
    public void SetColor(int color)
    {
        // The int is an index into the configured PlayerColors list.
        SetColor(EasySettingsProvider<MainSettings>.Instance.PlayerColors[color]);
    }
}
