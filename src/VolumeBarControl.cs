using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A settings bar over a Slider: SetValue shows a saved value quietly, and _onValueChanged (wired
/// to a SettingsMenu toggle) fires only when the slider is moved.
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
    }
}
