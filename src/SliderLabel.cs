/*
 * Mirrors a slider's value as text on this object's TextMeshPro label, updating on every change.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SliderLabel : MonoBehaviour
{
    [SerializeField] private Slider _slider;
    private TextMeshProUGUI _text;
    private void Start()
    {
        _text = GetComponent<TextMeshProUGUI>();
        _slider.onValueChanged.AddListener(Refresh);
        // Shows the starting value before any change event arrives.
        Refresh(_slider.value);
    }

    private void Refresh(float value)
    {
        _text.text = value.ToString();
    }
}
