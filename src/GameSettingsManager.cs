using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

    /// <summary>
    /// Manages quality settings like FPS and graphics.
    /// </summary>
    public class GameSettingsManager : MonoBehaviour
    {
        /// <summary>
        /// Only the first instance is kept; later copies destroy themselves in Awake.
        /// </summary>
        private static GameSettingsManager _instance;

        /// <summary>
        /// When empty, every camera that renders to the screen is included; otherwise only cameras
        /// with a matching tag.
        /// </summary>
        [SerializeField] private string[] _cameraTags;

        [SerializeField] private ResolutionSettings[] _resolutionSettings;

        [SerializeField] private FpsSettings[] _fpsSettings;

        #region Properties
        /// <summary>
        /// Gets the instance of the GameSettingsManager.
        /// </summary>
        public static GameSettingsManager Instance
        {
            get { return _instance; }
        }

        #endregion

        /// <summary>
        /// This array stays null until the first scene has loaded and one frame has passed.
        /// </summary>
        private CameraSettings[] _cameraSettings;

        #region Constants
        /// <summary>
        /// These PlayerPrefs keys hold indices into the option arrays, not raw values.
        /// </summary>
        private const string RESOLUTION_PATH = "_Resolution__";
        private const string FPS_PATH = "_FPS__";
        #endregion

        #region Unity Functions
        private void Awake()
        {
            if (_instance)
            {
                Destroy(gameObject);
                // Returning here keeps a duplicate from registering a second sceneLoaded handler.
                return;
            }
            _instance = this;

            DontDestroyOnLoad(gameObject);

            // Registered only by the surviving instance; cameras are fetched after every scene
            // load.
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void Start()
        {
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            StartCoroutine(Delay());
        }
        #endregion

        #region Helper Functions

        /// <summary>
        /// Retrieves CameraSettings attached on a Camera.
        /// </summary>
        private void FetchCameraSettings()
        {
            // Passing true includes cameras on inactive objects.
            Camera[] _allCameras = FindObjectsOfType<Camera>(true);
            List<CameraSettings> _cameraSettingsList = new List<CameraSettings>();

            for (int i = 0; i < _allCameras.Length; i++)
            {
                // Cameras that render to a texture are skipped.
                if (!_allCameras[i].targetTexture)
                {
                    // A camera that persists across loads keeps the component an earlier fetch added.
                    CameraSettings settings = _allCameras[i].GetComponent<CameraSettings>();
                    if (_cameraTags.Length > 0)
                    {
                        for (int j = 0; j < _cameraTags.Length; j++)
                        {
                            if (_allCameras[i].CompareTag(_cameraTags[j]))
                            {
                                _cameraSettingsList.Add(settings ? settings : _allCameras[i].gameObject.AddComponent<CameraSettings>());
                                // break prevents adding twice when a camera matches more than one
                                // tag.
                                break;
                            }
                        }
                    }
                    else
                        _cameraSettingsList.Add(settings ? settings : _allCameras[i].gameObject.AddComponent<CameraSettings>());

                }
            }
            _cameraSettings = _cameraSettingsList.ToArray();
        }

        /// <summary>
        /// Sets the default resolution setting if not already set.
        /// </summary>
        /// <param name="def">The default value for the resolution setting.</param>
        public void SetDefaultResolution(int def)
        {
            // Only the first call has effect; an existing saved choice is kept.
            if (!PlayerPrefs.HasKey(RESOLUTION_PATH))
            {
                PlayerPrefs.SetInt(RESOLUTION_PATH, def);
            }
        }

        /// <summary>
        /// Sets the default FPS setting if not already set.
        /// </summary>
        /// <param name="def">The default value for the FPS setting.</param>
        public void SetDefaultFps(int def)
        {
            if (!PlayerPrefs.HasKey(FPS_PATH))
            {
                PlayerPrefs.SetInt(FPS_PATH, def);
            }

        }

        /// <summary>
        /// Gets or sets the resolution setting. Applies the settings after a value has been set.
        /// </summary>
        public int Resolution
        {
            get
            {
                // When nothing is saved, the default index is 1.
                return PlayerPrefs.GetInt(RESOLUTION_PATH, 1);
            }

            set
            {
                PlayerPrefs.SetInt(RESOLUTION_PATH, value);
                // Saves before applying, so ApplySettings reads the new index.
                ApplySettings();
            }
        }

        /// <summary>
        /// Gets or sets the FPS setting. Applies the settings after a value has been set.
        /// </summary>
        public int FPS
        {
            get
            {
                // When nothing is saved, the default index is 0, the first FPS option.
                return PlayerPrefs.GetInt(FPS_PATH, 0);
            }
            set
            {
                PlayerPrefs.SetInt(FPS_PATH, value);
                ApplySettings();
            }
        }

        /// <summary>
        /// Gets or sets the list of resolution settings.
        /// </summary>
        public ResolutionSettings[] ResolutionSettingsList
        {
            get
            {
                return _resolutionSettings;
            }
            set
            {
                _resolutionSettings = value;
            }
        }

        /// <summary>
        /// Gets or sets the list of FPS settings.
        /// </summary>
        public FpsSettings[] FpsSettingsList
        {
            get
            {
                return _fpsSettings;
            }
            set
            {
                _fpsSettings = value;
            }
        }

        /// <summary>
        /// Applies the current resolution and FPS settings to all cameras with CameraSettings component.
        /// </summary>
        public void ApplySettings()
        {
            for (int i = 0; i < _cameraSettings.Length; i++)
            {
                // The saved value is an index; it must be within _resolutionSettings, or this
                // throws.
                _cameraSettings[i].SetResolution(_resolutionSettings[PlayerPrefs.GetInt(RESOLUTION_PATH, 1)].Value);
                // The unset default is the first FPS entry; the saved index must be within
                // _fpsSettings.
                _cameraSettings[i].SetFrameRate(_fpsSettings[PlayerPrefs.GetInt(FPS_PATH, 0)].Value);
            }
        }
        #endregion

        #region Delay Functions
        private IEnumerator Delay()
        {
            // Waits one frame after sceneLoaded so the new scene's cameras exist before they are
            // fetched.
            yield return null;
            FetchCameraSettings();
            ApplySettings();
        }
        #endregion

        /// <summary>
        /// Base class for settings data.
        /// Describes a specific settings data, with a name and a value.
        /// </summary>
        [System.Serializable]
        public class SettingsData
        {
            [SerializeField] private string _name;
            #region Properties
            /// <summary>
            /// Gets the name of the settings data.
            /// </summary>
            public string Name
            {
                get { return _name; }
            }
            #endregion
        }

        /// <summary>
        /// Represents resolution settings with a name and a value.
        /// </summary>
        [System.Serializable]
        public class ResolutionSettings : SettingsData
        {
            #region Serialzed Fields
            /// <summary>
            /// The scale factor is limited to 0.1..1 in the inspector.
            /// </summary>
            [SerializeField][Range(0.1f, 1)] private float _value = 1;
            #endregion
            /// <summary>
            /// Gets the value representing the resolution scale.
            /// </summary>
            public float Value
            {
                get { return _value; }
            }
        }

        /// <summary>
        /// Represents FPS settings with a name and a value.
        /// </summary>
        [System.Serializable]
        public class FpsSettings : SettingsData
        {
            #region Serialized Fields
            [SerializeField] private int _value = 30;
            #endregion

            #region Properties
            /// <summary>
            /// Gets the value representing the FPS value.
            /// </summary>
            public int Value
            {
                get { return _value; }
            }
            #endregion
        }
    }
