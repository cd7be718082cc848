using Opsive.Shared.Input.ControlFreak;
using UnityEngine;

/// <summary>
/// Turns the local player's input (movement, camera and abilities) on and off.
/// </summary>
public class InputManager : MonoBehaviour
{
    private static InputManager _instance;
    public static InputManager Instance => _instance;

    private void Awake()
    {
        _instance = this;
    }

    public void EnableInput(bool enable)
    {
        if (!LevelManager.Instance.Player) return;

        ControlFreakInput input = LevelManager.Instance.Player.GetComponent<ControlFreakInput>();
        if (input) input.enabled = enable;
    }
}
