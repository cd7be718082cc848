/*
 * Wraps Unity Ads in one persistent instance that registers itself as the ads listener and starts
 * the SDK when it wakes. A show call first stores which payout to grant in _reward and then shows
 * the placement. The SDK callbacks then move _state through Ready, Watching, Success and Failed. A
 * finished rewarded placement applies the stored payout: either the level's double reward or gold
 * added to the saved money. Listeners on OnStateChange hear each real state change together with
 * the stored reward.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class AdsManager : MonoBehaviour, IUnityAdsListener
{
    /// <summary>
    /// _state starts at Ready, the zero value, so the first OnUnityAdsReady callback raises no
    /// event.
    /// </summary>
    public enum state
    {
        Ready,
        NotReady,
        Watching,
        Success,
        Failed
    }

    /// <summary>
    /// Payout for the next finished rewarded video; SkipableAd sets None.
    /// </summary>
    public enum reward
    {
        DoubleReward,
        Money,
        None,
        DoubleLevelUpReward
    }

    /// <summary>
    /// Receives the new state and the reward chosen by the most recent show call.
    /// </summary>
    public delegate void d_stateChange(state newState, reward reward);

    private static AdsManager _instance;

    [SerializeField] private string _gameIdAndroid = "0000000";
    [SerializeField] private string _gameIdIOS = "0000000";

    [Space]
    [SerializeField] private bool _debug;

    [Space]
    [SerializeField] private int _goldRewardAmount = 100;

    private state _state;
    /// <summary>
    /// Never cleared after a payout, so later state events still carry the last chosen reward.
    /// </summary>
    private reward _reward = reward.None;
    private string _videoAd = "video";
    private string _videoAdReward = "rewardedVideo";

    public d_stateChange OnStateChange;

    public static AdsManager Instance => _instance;
    public string CurrentGameId => "";
    public state State => _state;
    public reward Reward => _reward;

    private void Awake()
    {
        // A second copy destroys itself, so callbacks and payouts run on one object only.
        if (_instance && _instance != this)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;

        // DontDestroyOnLoad works only on root objects, hence the detach first.
        transform.SetParent(null);
        DontDestroyOnLoad(gameObject);

        // The listener is added before Initialize so that ready callbacks raised during startup
        // reach this object.
        Advertisement.AddListener(this);
        Advertisement.Initialize(CurrentGameId, _debug);
    }

    public void SkipableAd()
    {
        // When no ad is ready nothing happens, and the caller is not told.
        if (Advertisement.IsReady())
        {
            // Cleared so that listeners of this ad's state changes see no payout.
            _reward = reward.None;
            Advertisement.Show(_videoAd);
        }
    }

    public void ShowRewardAds(reward rewardType)
    {
        // Only shows when the rewarded placement is ready; otherwise the requested reward is not
        // stored.
        if (Advertisement.IsReady(_videoAdReward))
        {
            _reward = rewardType;
            Advertisement.Show(_videoAdReward);
        }
    }

    public void OnUnityAdsReady(string placementId)
    {
        ChangeState(state.Ready);
    }

    public void OnUnityAdsDidError(string message)
    {
        ChangeState(state.Failed);
    }

    public void OnUnityAdsDidStart(string placementId)
    {
        ChangeState(state.Watching);
    }

    public void OnUnityAdsDidFinish(string placementId, ShowResult showResult)
    {
        // Payouts depend on the placement id and a Finished result; a skipped rewarded video pays
        // nothing.
        if (placementId == _videoAdReward)
        {
            if (showResult == ShowResult.Finished)
            {
                switch (_reward)
                {
                    case reward.DoubleReward:
                        LevelManager.Instance.DoubleReward();
                        break;

                    case reward.Money:
                        Debug.Log("Money reward success: " + _goldRewardAmount);
                        CyviRa.Settings.EasySettingsProvider<ShopSettings>.Instance.SavePlayerMoney(CyviRa.Settings.EasySettingsProvider<ShopSettings>.Instance.LoadPlayerMoney() + _goldRewardAmount);
                        break;
                }
            }
        }

        // Reached for every placement; only a finished view reports Success, skipped and failed ones report Failed.
        ChangeState(showResult == ShowResult.Finished ? state.Success : state.Failed);
    }

    /// <summary>
    /// Repeated states are dropped, e.g. Ready reported for two placements in a row raises one
    /// event.
    /// </summary>
    private void ChangeState(state newState)
    {
        if (newState != _state)
        {
            _state = newState;

            if (OnStateChange != null)
            {
                OnStateChange(_state, _reward);
            }
        }
    }
}
