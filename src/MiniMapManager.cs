/*
 * Switches a bl_MiniMap between its normal and full-screen size and shows its Canvas only while
 * the map is full screen. Open makes the change, LateUpdate maps the E key to it, and the cursor
 * appears with the map unless a task is running.
 */
using UnityEngine;
using ControlFreak2;

public class MiniMapManager : MonoBehaviour
{
    private static MiniMapManager _instance;
    private bl_MiniMap MiniMapScript;
    private Canvas MiniMapCanvas;

    public static MiniMapManager Instance { get { return _instance; } }
    private void Awake()
    {
        _instance = this;
    }

    void Start()
    {
        // Both parts come from children, and the canvas starts out matching the map's initial
        // size.
        MiniMapScript = GetComponentInChildren<bl_MiniMap>();
        MiniMapCanvas = GetComponentInChildren<Canvas>();
        MiniMapCanvas.enabled = MiniMapScript.isFullScreen;
    }

    public void Open(bool open)
    {
        if(LevelManager.Instance.GameMode == LevelManager.gameMode.Lobby)
        {
            return;
        }
        if (LevelManager.Instance.GamePaused)
        {
            return;
        }
        // ToggleSize flips the size, so it is called only when the current state differs from the
        // requested one; calling Open(true) twice leaves the map full screen.
        if (open)
        {
            if(MiniMapScript.isFullScreen == false)
            {
                MiniMapScript.ToggleSize();
            }
        }
        else
        {
            if (MiniMapScript.isFullScreen == true)
            {
                MiniMapScript.ToggleSize();
            }
        }
        MiniMapCanvas.enabled = MiniMapScript.isFullScreen;

        //Overlaps with Task camera/lookat 
        if (!TasksManager.Instance.CurrentTask)
        {
            LevelManager.Instance.EndGame.ShowCursor(open);
        }
        
    }

    private void LateUpdate()
    {
        if (CF2Input.GetKeyDown(KeyCode.E))
        {
            // The canvas visibility reflects the current state, so each press flips it.
            bool open = !MiniMapCanvas.enabled;
            Open(open);
        }
    }


}
