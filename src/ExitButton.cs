/*
 * Opens the exit confirmation through its static instance instead of quitting.
 */
using UnityEngine;

public class ExitButton : MonoBehaviour
{
    public void Exit()
    {
        ExitConfirmationWindow.Instance.TryExit();
    }
}
