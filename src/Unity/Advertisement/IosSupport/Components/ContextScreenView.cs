/*
 * Non-iOS handling of the tracking-permission request: no dialog is shown, and the request is only
 * logged and reported to listeners.
 */
using UnityEngine;

namespace Unity.Advertisement.IosSupport.Components
{
    /// <summary>
    /// The script controlling the Context Screen view.
    /// </summary>
    public sealed class ContextScreenView : MonoBehaviour
    {
        /// <summary>
        /// Event for when the App Tracking Transparency authorization request has been sent to the user.
        /// </summary>
        public event System.Action sentTrackingAuthorizationRequest;

        /// <summary>
        /// Requests the iOS 14 App Tracking Transparency native dialog.
        /// </summary>
        /// <remarks> The system dialog will only be shown once in the lifecycle of your app, until your app is removed from RAM.</remarks>
        public void RequestAuthorizationTracking()
        {
            Debug.LogWarning("Unity iOS Support: Tried to request iOS App Tracking Transparency native dialog, but the current platform is not iOS.");
            // Raised right away so subscribers continue their flow as if the request had been
            // sent. The null-conditional call skips it when nobody has subscribed.
            sentTrackingAuthorizationRequest?.Invoke();
        }
    }
}
