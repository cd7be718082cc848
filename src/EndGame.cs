using UnityEngine;

/// <summary>
/// End of a single-player match (win or lose panel) and the cursor state of the play scene.
/// </summary>
public class EndGame : MonoBehaviour
{
    [SerializeField] private GameObject _winPanel;
    [SerializeField] private GameObject _losePanel;

    /// <summary>
    /// A shown cursor is free; a hidden one is locked for the camera.
    /// </summary>
    public void ShowCursor(bool show)
    {
        Cursor.visible = show;
        Cursor.lockState = show ? CursorLockMode.None : CursorLockMode.Locked;
    }

    public void OnWin()
    {
        _winPanel.SetActive(true);
        ShowCursor(true);
    }

    public void OnLose()
    {
        _losePanel.SetActive(true);
        ShowCursor(true);
    }
}
