/*
 * Fills a bar with the sabotage cooldown progress while the object is enabled, by registering with
 * UpdateManager to receive ManagedUpdate calls.
 */
using CyviRa.Tools;
using UnityEngine;
using UnityEngine.UI;
using static CyviRa.Tools.UpdateManager;

public class SabotageTaskCooldownUI : MonoBehaviour, IUpdateable
{
    [SerializeField] private Image _fillBar;
    private void OnEnable()
    {
        UpdateManager.Instance?.AddUpdateable(this, true);
    }

    private void OnDisable()
    {
        UpdateManager.Instance?.RemoveUpdateable(this);
    }

    public void ManagedFixedUpdate()
    {
    }

    public void ManagedUpdate()
    {
        // The fill is 1 - CurrentTime/Time, e.g. 2 of 8 gives 0.75.
        _fillBar.fillAmount = 1 - TasksManager.Instance.SabotageCooldown.CurrentTime / TasksManager.Instance.SabotageCooldown.Time;
    }
}
