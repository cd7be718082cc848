/*
 * Skips the tracking-permission check on this platform and moves straight to the configured next
 * scene when the object starts.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Unity.Advertisement.IosSupport.Samples
{
    /// <summary>
    /// Sample for displaying a context screen to the user before requesting the iOS 14 App Tracking Transparency native dialog.
    /// </summary>
    public class ContextScreenManager : MonoBehaviour
    {
        /// <summary>
		/// The prefab for the context screen view.
		/// </summary>
        [SerializeField]
        private Components.ContextScreenView contextScreenPrefab;

        /// <summary>
        /// Loaded by name, so the scene must be included in the build's scene list.
        /// </summary>
        [SerializeField]
		private string _nextScene = "Menu";

        private void Start()
        {
            Debug.Log("Unity iOS Support: App Tracking Transparency status not checked, because the platform is not iOS.");

            Continue();
        }

        /// <summary>
		/// Proceeds to the next scene.
		/// </summary>
        private void Continue()
        {
            // The default single load mode unloads the current scene, including this object.
            SceneManager.LoadScene(_nextScene);
        }
    }
}
