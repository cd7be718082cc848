// Small working replacement for Opsive's character traits (the library can't be had here), written from the project's calls.
using UnityEngine;

namespace Opsive.UltimateCharacterController.Traits
{
    // An object the Interact ability can use when the character is in its trigger.
    public interface IInteractableTarget
    {
        bool CanInteract(GameObject character);
        void Interact(GameObject character);
    }

    // The project only requires it on the player; health itself is kept by the game.
    public class CharacterHealth : MonoBehaviour
    {
    }
}
