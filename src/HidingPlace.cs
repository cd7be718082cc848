/*
 * Runs a hiding spot. Its trigger reports the local player entering or leaving, and ToggleOccluder
 * moves the player into or out of hiding by switching gravity, camera perspective, movement type
 * and, in singleplayer, an occluder object. One CameraController and one camera offset are kept in
 * static fields that all hiding spots share. Start finds the controller, and once a player exists
 * a delayed Init measures the offset. GetTeleportPoint adds that offset to the spot's teleport
 * point, so it relies on Init having run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Opsive.UltimateCharacterController.Character;
using Opsive.UltimateCharacterController.Camera;

public class HidingPlace : MonoBehaviour
{
    public UnityAction OnEnteredTrigger;
    public UnityAction OnExitedTrigger;
    public UnityAction OnActivatedHidingSpot;
    public UnityAction OnDeactivatedHidingSpot;

    public uint Id => _id;
    public GameObject Occluder;

    [SerializeField] protected Transform TeleportPoint;
    [SerializeField] private uint _id;

    /// <summary>
    /// Static, so the first spot to start finds and enables the controller and every later spot
    /// reuses it.
    /// </summary>
    private static CameraController CameraManager;
    private static Vector3 CameraOffset;

    /// <summary>
    /// Perspective saved when the player enters and restored on exit; it starts as first person.
    /// </summary>
    private bool isPlayerInFirstPerson = true;

    private void Start()
    {
        if (CameraManager == null)
        {
            CameraManager = FindObjectOfType<CameraController>(true);
            CameraManager.enabled = true;
        }

        // Subscribing covers a later spawn and the direct call covers a player that already
        // exists, so Init runs in both cases.
        LevelManager.Instance.OnPlayerSpawned += OnPlayerSpawned;
        if (LevelManager.Instance.Player)
        {
            OnPlayerSpawned(LevelManager.Instance.Player.gameObject);
        }
    }

    private void OnPlayerSpawned(GameObject player)
    {
        StartCoroutine(Init());
    }

    private void OnTriggerEnter(Collider other)
    {
        //Feed events
        if (LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer)
        {
            if (other.GetComponentInParent<NetworkedPlayer>())
            {
                // In multiplayer only this client's own player raises events; other players entering
                // are ignored.
                if (other.GetComponentInParent<NetworkedPlayer>().Id == NetworkManager.Instance.LocalPlayer.Id)
                {
                    OnEnteredTrigger?.Invoke();
                }
            }
        }
        else if (LevelManager.Instance.GameMode == LevelManager.gameMode.Singleplayer)
        {
            if (other.CompareTag("PlayerTrigger"))
            {
                OnEnteredTrigger?.Invoke();
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        //Feed events
        if (LevelManager.Instance.GameMode == LevelManager.gameMode.Multiplayer)
        {
            if (other.GetComponentInParent<NetworkedPlayer>())
            {
                // Same own-player rule as on enter, so enter and exit events stay paired.
                if (other.GetComponentInParent<NetworkedPlayer>().Id == NetworkManager.Instance.LocalPlayer.Id)
                {
                    OnExitedTrigger?.Invoke();
                }
            }
        }
        else if (LevelManager.Instance.GameMode == LevelManager.gameMode.Singleplayer)
        {
            if (other.CompareTag("PlayerTrigger"))
            {
                OnExitedTrigger?.Invoke();
            }
        }
    }

    public void ToggleOccluder(bool enteredHidingSpot, UltimateCharacterLocomotion player)
    {
        var isPlayer = player == LevelManager.Instance.Player;

        if (enteredHidingSpot && isPlayer)
        {
            // Captured only on entry, so the exit path restores the view the player had before
            // hiding.
            isPlayerInFirstPerson = CameraManager.ActiveViewType.FirstPersonPerspective;
        }

        if (LevelManager.Instance.GameMode == LevelManager.gameMode.Singleplayer)
        {
            Occluder.SetActive(enteredHidingSpot);
        }
        player.UseGravity = !enteredHidingSpot;

        if (isPlayer)
        {
            // Forced to first person on both entry and exit; on exit the saved view is put back
            // after a short delay.
            CameraManager.SetPerspective(true);
            player.SetMovementType(player.MovementTypes[1].GetType());

            if (!enteredHidingSpot)
            {
                StartCoroutine(DelaySetPerspective());
            }

            IEnumerator DelaySetPerspective()
            {
                // Restores 0.02 s later, after the forced first-person switch above, using
                // movement type index 1 for first person and 0 otherwise.
                yield return new WaitForSeconds(0.02f);
                CameraManager?.SetPerspective(isPlayerInFirstPerson);
                player.SetMovementType(player.MovementTypes[isPlayerInFirstPerson ? 1 : 0].GetType());
            }

            if (enteredHidingSpot)
            {
                OnActivatedHidingSpot?.Invoke();
            }
            else
            {
                OnDeactivatedHidingSpot?.Invoke();
            }
        }
    }

    public Vector3 GetTeleportPoint() => TeleportPoint.position + CameraOffset;
    public Quaternion GetTeleportRotation() => TeleportPoint.rotation;

    private IEnumerator Init()
    {
        yield return new WaitForSeconds(0.1f);
        // Computed only while still zero, so the first spot to finish Init sets the shared offset
        // for all spots.
        if (CameraOffset == Vector3.zero)
        {
            CameraOffset = CameraManager.Anchor.position - CameraManager.transform.position;
            Debug.Log(CameraOffset);
            // Only the vertical part is kept: an anchor 1.6 above and 0.3 behind the camera gives
            // an offset of (0, 1.6, 0).
            CameraOffset.x = 0;
            CameraOffset.z = 0;
        }
    }
}
