/*
 * Settings menu singleton. It loads music volume, SFX volume and look sensitivity from PlayerPrefs
 * into its controls, and fills the resolution and FPS dropdowns from GameSettingsManager when one
 * exists. Init runs only once, whether it is first reached from Start, the Instance getter, the
 * sensitivity getter or a handler, so callers can use the menu before its object has started.
 * Audio and sensitivity handlers apply the value and raise OnSettingsChanged. Dropdown choices go
 * straight to GameSettingsManager.
 */
using System.Collections.Generic;
using CyviRa.Settings;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SettingsMenu : MonoBehaviour
{
	private static SettingsMenu _instance;
	/// <summary>
	/// Searches inactive objects too and initializes the menu found on first access.
	/// </summary>
	public static SettingsMenu Instance
	{
		get
		{
			if (!_instance)
			{
				_instance = FindObjectOfType<SettingsMenu>(true);
				_instance.Init();
			}

			return _instance;
		}
	}

	#region Events

	public delegate void d_changed();
	public d_changed OnSettingsChanged;

	#endregion

	/// <summary>
	/// PlayerPrefs key for the unscaled sensitivity, read back with a default of 0.5.
	/// </summary>
	private const string SENSITIVITY_PATH = "LookSensitivity_";

	[SerializeField] float _sensitivityMultiplier = 2;

	[SerializeField] VolumeBarControl SFXVolume;
	[SerializeField] VolumeBarControl MusicVolume;
	[SerializeField] VolumeBarControl LookSensitivity;

	[SerializeField] TMP_Dropdown _resolution;

	[SerializeField] TMP_Dropdown _fps;

	/// <summary>
	/// Scaled sensitivity, the stored value times _sensitivityMultiplier; for example, 0.5 × 2 = 1.
	/// </summary>
	float _lookSensitivityMultiplier = 1;
	public float LookSensitivityMultiplier
	{
		get
		{
			Init();
			return _lookSensitivityMultiplier;
		}
	}

	bool _init;

	void Start()
	{
		Init();
	}

	void Init()
	{
		if (_init)
		{
			return;
		}
		_init = true;

		_instance = this;

		//Load Audio preferences
		float musicCurrentVol = PlayerPrefs.GetFloat("MusicVolume", 1f);
		MusicVolume.SetValue(musicCurrentVol);

		float sfxCurrentVol = PlayerPrefs.GetFloat("SFXVolume", 1f);
		SFXVolume.SetValue(sfxCurrentVol);

		//Load Sensitivity preference
		float sensitivity = PlayerPrefs.GetFloat(SENSITIVITY_PATH, 0.5f);
		LookSensitivity.SetValue(sensitivity);

		if (GameSettingsManager.Instance)
		{
			var options = new List<TMP_Dropdown.OptionData>();

			for (int i = 0; i < GameSettingsManager.Instance.ResolutionSettingsList.Length; i++)
			{
				options.Add(new TMP_Dropdown.OptionData(GameSettingsManager.Instance.ResolutionSettingsList[i].Name));
			}
			_resolution.options = options;
			_resolution.onValueChanged.AddListener(SetResolution);
			// The listener is added first, so assigning a stored index that differs from the
			// current one passes it back through SetResolution.
			_resolution.value = GameSettingsManager.Instance.Resolution;

			options = new List<TMP_Dropdown.OptionData>();

			for (int i = 0; i < GameSettingsManager.Instance.FpsSettingsList.Length; i++)
			{
				options.Add(new TMP_Dropdown.OptionData(GameSettingsManager.Instance.FpsSettingsList[i].Name));
			}
			_fps.options = options;
			_fps.onValueChanged.AddListener(SetFps);
			_fps.value = GameSettingsManager.Instance.FPS;
		}
	}

	#region Audio
	public void ToggleSFX(float value)
	{
		Init();

		MusicManager.Instance.ToggleSFX(value);
		OnSettingsChanged?.Invoke();
	}
	public void ToggleMusic(float value)
	{
		Init();

		MusicManager.Instance.ToggleMusic(value);
		OnSettingsChanged?.Invoke();
	}

	public void ToggleSensitivity(float value)
	{
		Init();

		_lookSensitivityMultiplier = value * _sensitivityMultiplier;

		// The unscaled value is stored, matching what Init reads back into the control.
		PlayerPrefs.SetFloat(SENSITIVITY_PATH, value);
		OnSettingsChanged?.Invoke();
	}

	public void SetResolution(int val)
	{
		GameSettingsManager.Instance.Resolution = val;
	}
	public void SetFps(int val)
	{
		GameSettingsManager.Instance.FPS = val;
	}
	#endregion
}
