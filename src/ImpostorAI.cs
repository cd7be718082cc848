using Opsive.Shared.Input.ControlFreak;
using Opsive.UltimateCharacterController.Character;
using UnityEngine;

/// <summary>
/// On the impostor: holds the victim at the avatar's victim pivot while the kill plays.
/// </summary>
public class ImpostorAI : MonoBehaviour
{
    private Transform _victimPivot;
    private Transform _victim;

    public void SetVictimPivot(Transform pivot)
    {
        _victimPivot = pivot;
    }

    /// <summary>
    /// A victim owned here loses its locomotion and controls (given back by its ghost revival); a
    /// remote one is already moved only by the network.
    /// </summary>
    public void FreezeTarget(GameObject target, bool remote)
    {
        _victim = target.transform;
        if (remote) return;

        UltimateCharacterLocomotion locomotion = target.GetComponent<UltimateCharacterLocomotion>();
        if (locomotion) locomotion.enabled = false;
        ControlFreakInput input = target.GetComponent<ControlFreakInput>();
        if (input) input.enabled = false;
    }

    public void ResetKillState()
    {
        _victim = null;
    }

    private void LateUpdate()
    {
        // The victim's avatar follows its body, so it is dragged into the pivot while it shrinks.
        if (_victim && _victimPivot)
        {
            _victim.position = _victimPivot.position;
        }
    }
}
