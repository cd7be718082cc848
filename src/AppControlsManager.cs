/*
 * Toggles fullscreen mode each time the serialized key, F12 by default, is pressed.
 */
using UnityEngine;

public class AppControlsManager : MonoBehaviour
{
    [SerializeField] private KeyCode _fullScreenKey = KeyCode.F12;

    private void Update()
    {
        if (Input.GetKeyDown(_fullScreenKey))
            Screen.fullScreen = !Screen.fullScreen;
    }
}
