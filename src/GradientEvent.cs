using UnityEngine;

/// <summary>
/// Triggers event based on gradient value.
/// </summary>
public class GradientEvent : MonoBehaviour
{
    [SerializeField] private Gradient _gradient;
    [SerializeField]
    private PlayerSkinEvent.ColorEvent _event;

    /// <summary>
    /// Triggers event.
    /// </summary>
    public void Trigger (float value)
    {
        // The gradient's time axis is 0..1, so values outside that range evaluate to the end
        // colors.
        _event.Invoke(_gradient.Evaluate(value));
    }
}
