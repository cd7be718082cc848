/*
 * Asks the engine to target 60 frames per second at startup.
 */
using UnityEngine;

public class SetFps60 : MonoBehaviour
{
    void Start()
    {
        Application.targetFrameRate = 60;
    }

    void Update()
    {

    }
}
