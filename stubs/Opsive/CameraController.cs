// Small working replacement for Opsive's CameraController (the library can't be had here), written from the project's calls.
using Opsive.UltimateCharacterController.Camera.ViewTypes;
using UnityEngine;

namespace Opsive.UltimateCharacterController.Camera.ViewTypes
{
    public class ViewType
    {
        public ViewType(bool firstPersonPerspective)
        {
            FirstPersonPerspective = firstPersonPerspective;
        }

        public bool FirstPersonPerspective { get; }
    }
}

namespace Opsive.UltimateCharacterController.Camera
{
    // Keeps the perspective (first or third person) and the anchor the camera looks from; the anchor
    // is this camera's own transform when none is set.
    public class CameraController : MonoBehaviour
    {
        private static readonly ViewType _firstPerson = new ViewType(true);
        private static readonly ViewType _thirdPerson = new ViewType(false);

        [SerializeField] private Transform _anchor;
        [SerializeField] private bool _firstPersonPerspective;

        public Transform Anchor { get => _anchor ? _anchor : transform; set => _anchor = value; }
        public ViewType ActiveViewType => _firstPersonPerspective ? _firstPerson : _thirdPerson;

        public void SetPerspective(bool firstPersonPerspective, bool startTransition = false)
        {
            _firstPersonPerspective = firstPersonPerspective;
        }
    }
}
