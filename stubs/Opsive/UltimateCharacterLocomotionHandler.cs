// Small working replacement for Opsive's UltimateCharacterLocomotionHandler (the library can't be had here), written from the project's calls.
using Opsive.Shared.Input.ControlFreak;
using Opsive.UltimateCharacterController.Character.Abilities;
using UnityEngine;

namespace Opsive.UltimateCharacterController.Character
{
    // The player's controller: each frame moves the locomotion from WASD / the arrow keys and starts
    // (or stops) the abilities whose InputKey went down.
    public class UltimateCharacterLocomotionHandler : MonoBehaviour
    {
        private UltimateCharacterLocomotion _locomotion;
        private ControlFreakInput _input;

        private void Awake()
        {
            _locomotion = GetComponent<UltimateCharacterLocomotion>();
            _input = GetComponent<ControlFreakInput>();
        }

        private void Update()
        {
            if (!_locomotion || (_input && !_input.enabled))
            {
                return;
            }
            float horizontal = Axis(KeyCode.D, KeyCode.RightArrow) - Axis(KeyCode.A, KeyCode.LeftArrow);
            float forward = Axis(KeyCode.W, KeyCode.UpArrow) - Axis(KeyCode.S, KeyCode.DownArrow);
            _locomotion.Move(horizontal, forward, 0f);

            foreach (Ability ability in _locomotion.Abilities)
            {
                if (ability.Enabled && ability.InputKey != KeyCode.None && UnityEngine.Input.GetKeyDown(ability.InputKey))
                {
                    if (ability.IsActive)
                    {
                        ability.StopAbility();
                    }
                    else
                    {
                        ability.StartAbility();
                    }
                }
            }
        }

        private static float Axis(KeyCode key, KeyCode alternative)
        {
            return UnityEngine.Input.GetKey(key) || UnityEngine.Input.GetKey(alternative) ? 1f : 0f;
        }
    }
}
