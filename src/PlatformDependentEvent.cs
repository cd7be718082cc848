using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Triggers one of events depending on platform.
/// </summary>
public class PlatformDependentEvent : MonoBehaviour
{
    [SerializeField] private bool _editorAsMobile;
    [SerializeField] private UnityEvent _onMobile;
    [SerializeField] private UnityEvent _onDesktop;

    private void OnEnable()
    {
        // Only the desktop event fires here; _editorAsMobile and _onMobile are not read.
        _onDesktop.Invoke();
    }
}
