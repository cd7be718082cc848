// Small working replacement for ControlFreak2's CF2Input (the library can't be had here), written from the project's calls.
using UnityEngine;

namespace ControlFreak2
{
    // No touch controls here: keys come from the engine's Input.
    public static class CF2Input
    {
        public static bool GetKeyDown(KeyCode key)
        {
            return Input.GetKeyDown(key);
        }
    }
}
