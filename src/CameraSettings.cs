/*
 * Renders the attached camera at a fraction of the screen's pixel size, stretches the result back
 * to the screen, and sets the application frame rate. ApplyResolution builds a render texture of
 * the scaled size. OnPreRender binds it to the camera each frame and rebuilds it when the screen
 * size has changed, and OnPostRender unbinds it and blits it to the screen. With _autoApply off,
 * nothing is built until SetResolution or OnValidate runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraSettings : MonoBehaviour {

    [SerializeField]
    [Range(0, 60)]
    private int _fps = 30;
    [SerializeField]
    [Range(0.1f, 1)]
    private float _resolution = 0.8f;
    [SerializeField]
    private bool _autoApply;
    private Camera _camera;
    private RenderTexture _renderTexture;
    private int _width;
    private int _height;

    private void Awake()
    {
        _camera = GetComponent<Camera>();
        if (_autoApply)
        {
            ApplyResolution();
        }
    }

    IEnumerator Start () {
        // The frame rate is set one frame after Start begins, not in Awake.
        yield return null;
        if (_autoApply)
        {
            Application.targetFrameRate = _fps;
        }
    }

    private void ApplyResolution()
    {
        // Returns when the component has already been destroyed.
        if (!this)
        {
            return;
        }

        // Releases the previous texture before replacing it.
        if (_renderTexture)
        {
            Destroy(_renderTexture);
        }

        if (!_camera)
        {
            _camera = GetComponent<Camera>();
        }

        _renderTexture = new RenderTexture((int)(_camera.pixelWidth * _resolution),
                (int)(_camera.pixelHeight * _resolution), 16);

        // Point filtering keeps the upscaled image blocky rather than blurred.
        _renderTexture.filterMode = FilterMode.Point;
        _renderTexture.Create();
        // Records the screen size this texture was built for, which OnPreRender compares against.
        _width = _camera.pixelWidth;
        _height = _camera.pixelHeight;
    }

    public void SetResolution(float percent) {
        _resolution = percent;
        ApplyResolution();

    }

    public void SetFrameRate(int framerate) {
        _fps = framerate;
        Application.targetFrameRate = _fps;
    }

    void OnValidate()
    {
        Application.targetFrameRate = _fps;
		SetResolution(_resolution);
    }

	void OnPreRender() {

		if (_resolution == 1f)
		{
			return;
		}
		

		if (!_renderTexture)
		{
			return;

		}
		// Compared with the size recorded at the last post-render, so a window resize rebuilds the
		// texture before this frame draws.
		if (_camera.pixelWidth != _width || _camera.pixelHeight != _height)
        {
            Debug.Log("Resized");
            ApplyResolution();
        }
		_camera.forceIntoRenderTexture = true;
		_camera.targetTexture = _renderTexture;
	}

	void OnPostRender () {

		if (_resolution == 1f)
		{
			return;
		}
		// Unbinding after each render keeps the camera's pixel size reporting the screen, which
		// the resize check relies on; the reduced texture is then copied to the screen.
		_camera.targetTexture = null;
		Graphics.Blit(_renderTexture, null as RenderTexture);
        _width = _camera.pixelWidth;
        _height = _camera.pixelHeight;
	}

    void LateUpdate () {

    }


}
