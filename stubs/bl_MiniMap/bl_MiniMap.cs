// Small working replacement for bl_MiniMap's map (the library can't be had here), written from the project's calls.
using UnityEngine;

// The minimap: small or full screen. Item icons are made as children of its object.
public class bl_MiniMap : MonoBehaviour
{
    public bool isFullScreen;

    public void ToggleSize()
    {
        isFullScreen = !isFullScreen;
    }
}
