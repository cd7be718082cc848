/*
 * Shows the player's saved money from ShopSettings, reading it once at start and again on every
 * ads state change, whatever the state or reward passed.
 */
using CyviRa.Settings;
using TMPro;
using UnityEngine;

public class PlayerProgressUI : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _moneyText;
    
    private void Start()
    {
        Refresh();
        AdsManager.Instance.OnStateChange += AdsEvent;
    }

    private void AdsEvent(AdsManager.state state, AdsManager.reward reward)
    {
        _moneyText.text = EasySettingsProvider<ShopSettings>.Instance.LoadPlayerMoney().ToString();
    }
    public void Refresh()
    {
        _moneyText.text = EasySettingsProvider<ShopSettings>.Instance.LoadPlayerMoney().ToString();
    }
}
