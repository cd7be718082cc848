/*
 * Drives a kill button for the local imposter: on each tick of a throttled timer it dims and
 * disables the canvas group while the attack cooldown runs, and otherwise enables it when the
 * target test finds a player or vent.
 */
using UnityEngine;
using UInput = UnityEngine.Input;
using CyviRa.Utilities;

public class KillButon : MonoBehaviour   
{
    [SerializeField] private Timer _testRate = new Timer(0.5f);
    private CanvasGroup _canvasGroup;

    void Awake()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
    }
    void EnableCanvas(bool enable)
    {
        _canvasGroup.interactable = enable;
        _canvasGroup.alpha = enable ? 1 : 0.1f;
    }

    /// <summary>
    /// Gives 0 for non-imposters, else 1 minus CurrentTime over Time: CurrentTime 0.25 of Time 1
    /// gives 0.75.
    /// </summary>
    float GetCooldown()
    {
        float cooldown = 0f;
        if (NetworkManager.Instance.LocalPlayer.Type == NetworkedPlayer.playerType.Imposter)
            cooldown = 1 - NetworkManager.Instance.LocalPlayer.AttackCooldown.CurrentTime / NetworkManager.Instance.LocalPlayer.AttackCooldown.Time;
        return cooldown;
    }


    void Update()
    {
        if (!LevelManager.Instance.Player)
            return;

        if (NetworkManager.Instance.LocalPlayer.Type != NetworkedPlayer.playerType.Imposter)
            return;

        if (_testRate.Tick(true))
        {
            // Only a result of 1 or more, that is CurrentTime at or below 0, gets past this check.
            if (GetCooldown() < 1)
            {
                EnableCanvas(false);
                return;
            }

            var hitVent = false;
            var networkedPlayerTarget = NetworkManager.Instance.LocalPlayer.TestTarget(out hitVent);



            // hitVent alone also enables the button.
            EnableCanvas(networkedPlayerTarget || hitVent);
        }
    }
}
