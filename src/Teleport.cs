/*
 * Provides a hide ability for an Opsive character: on start it moves the character into a
 * HidingPlace, and on stop it moves the character back to where it stood. Detection uses the base
 * class, but in multiplayer the spot recorded on the NetworkedPlayer comes first, and the chosen
 * spot is stored back on that player. Moving in and out is delayed by a short fixed-step schedule,
 * and the character's input is zeroed every frame while the ability runs.
 */
using UnityEngine;

using Opsive.Shared.Game;
using Opsive.UltimateCharacterController.Character;
using Opsive.UltimateCharacterController.Character.Abilities;

public class Teleport : DetectObjectAbilityBase
{


    HidingPlace HidingSpot;

    public enum phase { Disabled, WaitConfirmation, Confirmed, Active };

    private NetworkedPlayer _player;


    private Vector3 StartingCharacterPos;
    private Quaternion StartingCharacterRot;
   
    public override void Awake()
    {
        base.Awake();
        // The NetworkedPlayer sits on the same object as the character locomotion.
        _player = m_CharacterLocomotion.GetComponent<NetworkedPlayer>();
    }


    /// <summary>
    /// The stored trigger is cleared only when the collider left is the current spot and no hide
    /// request is pending, so a pending request keeps its spot.
    /// </summary>
    public override void OnTriggerExit(Collider other)
    {
        base.OnTriggerExit(other);
        if (LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer)
        {
            //player is not requesting hide and exits the spot
            //indicating the player has left that spot's zone without hiding there.
            if (_player.RequestingHide == false)
            {
                if (HidingSpot)
                {
                    if (HidingSpot.gameObject == other.gameObject)
                    {
                        _player.SetHideSpotTrigger(null);
                    }
                }
            }
        }
    }

    //show hide spot text
    protected override bool ValidateObject(GameObject obj, RaycastHit? raycastHit)
    {
        bool onSpot = false;
        if (LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer)
        {
            //if we already found a spot before, no need to check
            //but also fail if the request is pending
            if (_player.HideSpotRejected == false)
            {
                // Unless the last request was rejected, the spot already stored on the player is
                // reused and base detection is skipped.
                obj = _player.HidingSpotTrigger.gameObject;
                onSpot = true;
                HidingSpot = _player.HidingSpotTrigger;
            }
            
        }
        if (!onSpot)
        {
            // Otherwise the base class decides, and the HidingPlace on the found object becomes
            // the spot; the ability is valid only if one is found.
            if (!base.ValidateObject(obj, raycastHit))
            {
                return false;
            }
            HidingSpot = obj.GetCachedComponent<HidingPlace>();
        }
        if(LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer)
        {
            // Records the spot, which may be null, on the player for the next check and for
            // OnTriggerExit.
            _player?.SetHideSpotTrigger(HidingSpot);
        }

        return HidingSpot != null;
    }
    protected override void AbilityStarted()
    {
        base.AbilityStarted();
        // Entry runs 0.02 seconds later on the fixed-step schedule; StartAbilityInmediate does the
        // same without the delay.
        SchedulerBase.ScheduleFixed(.02f, EnterHidingSpot);
    }

    private void StartAbilityInmediate()
    {
        base.AbilityStarted();
        EnterHidingSpot();
    }

    private void EnterHidingSpot()
    {
        // Position and rotation are saved first so ExitHidingSpot can return the character there.
        StartingCharacterPos = m_CharacterLocomotion.transform.position;
        StartingCharacterRot = m_CharacterLocomotion.transform.rotation;
        HidingSpot.ToggleOccluder(true, m_CharacterLocomotion);
        
        ImmediateMove(HidingSpot.GetTeleportPoint(), HidingSpot.GetTeleportRotation());
        // Other clients receive the teleport point and the character's current yaw.
        _player.BroadCastPosition(HidingSpot.GetTeleportPoint(), _player.transform.eulerAngles.y) ;
        
    }
    protected override void AbilityStopped(bool force)
    {
        base.AbilityStopped(force);
        // The exit is delayed by the same 0.02 seconds as the entry.
        SchedulerBase.ScheduleFixed(.02f, ExitHidingSpot);
    }
    private void ExitHidingSpot()
    {
        if (LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer)
        {
            // In multiplayer the master client is asked to free the spot before the character
            // moves out.
            DetectHidingSpotEvents.Instance.RequestExitSpot(HidingSpot, _player);
        }
        HidingSpot.ToggleOccluder(false, m_CharacterLocomotion);
        // The return point is raised 0.25 units above the saved position.
        ImmediateMove(StartingCharacterPos + Vector3.up*0.25f, StartingCharacterRot);
    }

    public override void Update()
    {
        base.Update();
        // Speed and input are zeroed every frame so the character stays still while hidden.
        base.SetSpeedParameter(0f);
        //Force "standing still"
        m_CharacterLocomotion.InputVector = Vector2.zero;
        m_CharacterLocomotion.MotorThrottle = Vector3.zero;
    }

    private void ImmediateMove(Vector3 pos, Quaternion rot)
    {
        m_CharacterLocomotion.SetPositionAndRotation(pos, rot, true, false, true);
    }
}
