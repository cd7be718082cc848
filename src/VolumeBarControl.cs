using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A settings bar over a Slider: _onValueChanged (wired to a SettingsMenu toggle) fires when the
/// slider is moved and when SetValue restores a saved value, so the setting is applied again.
/// </summary>
public class VolumeBarControl : MonoBehaviour
{
    [SerializeField] private Slider _slider;
    [SerializeField] private CustomUnityEvents.floatEvent _onValueChanged;

    private void Awake()
    {
        _slider.onValueChanged.AddListener(_onValueChanged.Invoke);
    }

    /// <summary>
    /// Works before Awake too, since SettingsMenu may restore values while the menu is inactive.
    /// </summary>
    public void SetValue(float value)
    {
        _slider.SetValueWithoutNotify(value);
        _onValueChanged.Invoke(value);
    }
}
