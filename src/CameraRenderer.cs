/*
 * Turns off a camera's automatic rendering and instead renders it manually, only on frames where
 * the Timer's Tick(true) returns true.
 */
using UnityEngine;
using CyviRa.Utilities;

public class CameraRenderer : MonoBehaviour
{
    [SerializeField]
    Timer _renderRate = new Timer(0.1f);

    Camera _camera;
    void Awake()
    {
        _camera = GetComponent<Camera>();
        _camera.enabled = false;

        _renderRate.ResetRandom();
    }

    // Update is called once per frame
    void Update()
    {
        if(_renderRate.Tick(true))
            _camera.Render();
    }
}
