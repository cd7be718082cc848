/*
 * Starts a rewarded Money ad when the button is clicked, so AdsManager adds gold once the ad
 * finishes.
 */
using UnityEngine;
using UnityEngine.UI;

public class FreeMoneyAdsButton : MonoBehaviour
{
    private Button _button;

    private void Awake()
    {
        _button = GetComponent<Button>();
        _button.onClick.AddListener(WatchAds);
    }

    public void WatchAds()
    {
        AdsManager.Instance.ShowRewardAds(AdsManager.reward.Money);
    }
}
