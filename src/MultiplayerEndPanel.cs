/*
 * Builds the end-of-match screen for a networked game. It titles the winning side, spawns every
 * player's avatar, poses the winners on the player spots and the top scorer of each side on the
 * MVP spots, credits gold for the local player's score and grants experience. It also runs the
 * rematch flow: the master client gets the rematch button after a delay, while other clients wait
 * for the host's request and then count down on Photon's shared clock before leaving or joining.
 * Subscriptions to NetworkManager and AdsManager events made in Start are removed in OnDestroy.
 */
using UnityEngine;
using TMPro;
using CyviRa.Settings;

public class MultiplayerEndPanel : MonoBehaviour
{

    [SerializeField]
    private string _crewmatesTitle = "Crewmates wins";
    [SerializeField]
    private string _impostorsTitle = "Impostors wins";

    [SerializeField]
    private TextMeshProUGUI _winnersText = null;

    [SerializeField]
    private Transform _rendererContainer = null;
    [SerializeField]
    private Transform[] _playerSpots = null;

    [SerializeField]
    private TextMeshProUGUI _rewardText = null;

    [SerializeField]
    private UnityEngine.Events.UnityEvent _onDoubleReward = null;

    [Space]
    [Header("MVP")]
    [SerializeField]
    private Transform _mvpCrewmatePosition = null;
    [SerializeField]
    private TextMeshProUGUI _mvpCrewmateScore = null;

    [SerializeField]
    private Transform _mvpImpostorPosition = null;
    [SerializeField]
    private TextMeshProUGUI _mvpImpostorScore = null;

    [SerializeField]
    private GameObject _rematchButton = null;
    [Space]
    [Header("Rematch")]
    [SerializeField]
    private string _waitingHostMessage = "Waiting for host";
    [SerializeField]
    [Tooltip("Used for messages and countdown")]
    private TextMeshProUGUI _rematchCounter = null;
    [SerializeField]
    private float _allowRematchDelay = 3f;

    private double _rematchRequestTime = 0;

    private int _reward = 0;

    /// <summary>
    /// Avatars are keyed by player Id; Add throws if two players share an Id.
    /// </summary>
    private System.Collections.Generic.Dictionary<byte, CharacterAvatar> _playerAvatars = new System.Collections.Generic.Dictionary<byte, CharacterAvatar>();

    private void Start()
    {
        _rematchButton.SetActive(false);

        if (Photon.Pun.PhotonNetwork.IsMasterClient)
        {
            _rematchCounter.gameObject.SetActive(false);
            StartCoroutine(delayRematchButton());
        }
        else
        {
            _rematchCounter.gameObject.SetActive(true);
            _rematchCounter.text = _waitingHostMessage;

            // Non-host clients show the rematch controls only after the host's request arrives
            // through this event.
            NetworkManager.Instance.OnHostRequestRematch += OnRematch;
        }

        bool crewmateWins = LevelManager.Instance.Winners == NetworkedPlayer.playerType.Crewmate;//If false the impostor wins
        _winnersText.text = crewmateWins ? _crewmatesTitle : _impostorsTitle;

        var crewmates = new System.Collections.Generic.List<NetworkedPlayer>(NetworkManager.Instance.GetCrewmates(false));
        var impostors = new System.Collections.Generic.List<NetworkedPlayer>(NetworkManager.Instance.GetImpostors());

        // Avatars are created for both sides, but only the winning side is moved onto spots below.
        for(int i = 0; i < crewmates.Count; i++)
        {
            _playerAvatars.Add(crewmates[i].Id, crewmates[i].InstantiateAvatar());
        }

        for (int i = 0; i < impostors.Count; i++)
        {
            _playerAvatars.Add(impostors[i].Id, impostors[i].InstantiateAvatar());
        }

        // SortByScore puts the highest score first, so index 0 is each side's best player.
        crewmates.Sort(SortByScore);
        impostors.Sort(SortByScore);

        var mainPlayers = crewmateWins ? crewmates : impostors;

        // Winners beyond the spot count are not moved; with 3 spots and 5 winners, only the top 3
        // are placed.
        for (int i = 0; i < Mathf.Min(_playerSpots.Length, mainPlayers.Count); i++)
        {
            _playerAvatars[mainPlayers[i].Id].transform.SetPositionAndRotation(_playerSpots[i].position + Vector3.up * mainPlayers[i].AvatarVerticalOffset, _playerSpots[i].rotation);
            // Dead players are given the preview ghost material.
            if(mainPlayers[i].Dead) { _playerAvatars[mainPlayers[i].Id].GetComponentInChildren<PlayerSkinner>().SetMaterial(EasySettingsProvider<MainSettings>.Instance.PreviewGhostMaterial); }
        }

        if (crewmates.Count > 0)
        {
            // The MVP gets a second avatar instance instead of reusing the one in _playerAvatars,
            // which may already stand on a player spot.
            var crewmate = crewmates[0].InstantiateAvatar();
            crewmate.transform.SetPositionAndRotation(_mvpCrewmatePosition.position + Vector3.up * crewmates[0].AvatarVerticalOffset, _mvpCrewmatePosition.rotation);
            if (crewmates[0].Dead) { crewmate.GetComponentInChildren<PlayerSkinner>().SetMaterial(EasySettingsProvider<MainSettings>.Instance.PreviewGhostMaterial); }
            _mvpCrewmateScore.text = crewmates[0].Stats.GetScore().ToString();
        }
        else
        {
            // With no crewmates, no MVP avatar is made and the score shows 0.
            _mvpCrewmateScore.text = "0";
        }

        if (impostors.Count > 0)
        {
            var impostor = impostors[0].InstantiateAvatar();
            impostor.transform.SetPositionAndRotation(_mvpImpostorPosition.position + Vector3.up * impostors[0].AvatarVerticalOffset, _mvpImpostorPosition.rotation);
            if (impostors[0].Dead) { impostor.GetComponentInChildren<PlayerSkinner>().SetMaterial(EasySettingsProvider<MainSettings>.Instance.PreviewGhostMaterial); }
            _mvpImpostorScore.text = impostors[0].Stats.GetScore().ToString();
        }
        else
        {
            _mvpImpostorScore.text = "0";
        }

        StartCoroutine(delayControls());

        // Gold is credited once here; the ad event can later add the same amount again.
        Reward();
        AdsManager.Instance.OnStateChange += AdsManagerEvent;
        NetworkManager.Instance.OnHostMigration += OnHostMigrated;

        // The local player wins when their type equals the winning side.
        bool won = LevelManager.Instance.Winners == NetworkManager.Instance.LocalPlayer.Type;
        LevelManager.Instance.AddExperience(won ? EasySettingsProvider<LevelsSettings>.Instance.WinningExp : EasySettingsProvider<LevelsSettings>.Instance.LosingExp);
    }

    private void OnDestroy()
    {
        if (NetworkManager.Instance)
        {
            NetworkManager.Instance.OnHostRequestRematch -= OnRematch;
            NetworkManager.Instance.OnHostMigration -= OnHostMigrated;
        }
        AdsManager.Instance.OnStateChange -= AdsManagerEvent;
    }

    /// <summary>
    /// Whenever the host changes, the rematch button is shown and the waiting text is cleared.
    /// </summary>
    private void OnHostMigrated()
    {
        _rematchButton.SetActive(true);
        _rematchCounter.text = "";
    }

    private System.Collections.IEnumerator delayControls()
    {
        // Showing the cursor is deferred by one frame after Start.
        yield return null;
        LevelManager.Instance.EndGame.ShowCursor(true);
    }

    private int SortByScore(NetworkedPlayer a, NetworkedPlayer b)
    {
        // Compares b to a, which gives descending order: scores 3 and 7 sort as 7, 3.
        return b.Stats.GetScore().CompareTo(a.Stats.GetScore());
    }

    private void Reward()
    {
        // The reward is the score times the gold rate per point, then capped. For example, a score
        // of 12 at 5 gold per point gives 60, and with a cap of 50 the player gets 50.
        _reward = NetworkManager.Instance.GetPlayerById(Photon.Pun.PhotonNetwork.LocalPlayer.ActorNumber).Stats.GetScore()
            * EasySettingsProvider<MainSettings>.Instance.GoldRewardPerMultiplayerScore;

        if (_reward > EasySettingsProvider<MainSettings>.Instance.MaxMultiplayerReward) { _reward = EasySettingsProvider<MainSettings>.Instance.MaxMultiplayerReward; }

        if (_rewardText)
        {
            _rewardText.text = "+ " + _reward;
        }

        // The reward is added to the saved money immediately, before any ad reward.
        EasySettingsProvider<ShopSettings>.Instance.SavePlayerMoney(EasySettingsProvider<ShopSettings>.Instance.LoadPlayerMoney() + _reward);
    }

    private void AdsManagerEvent(AdsManager.state state, AdsManager.reward reward)
    {
        // Only a successful DoubleReward ad counts; any other state or reward kind is ignored.
        if (state == AdsManager.state.Success && reward == AdsManager.reward.DoubleReward)
        {
            Debug.Log("Double rewarding multiplayer score: " + _reward);
            // The base reward is saved again and then only the displayed figure is doubled: with
            // 50 already credited, 50 more is saved and the text reads "+ 100".
            EasySettingsProvider<ShopSettings>.Instance.SavePlayerMoney(EasySettingsProvider<ShopSettings>.Instance.LoadPlayerMoney() + _reward);
            _reward *= 2;
            if (_rewardText)
            {
                _rewardText.text = "+ " + _reward;
            }
            _onDoubleReward.Invoke();

        }
    }

    private System.Collections.IEnumerator delayRematchButton()
    {
        // WaitForSeconds uses scaled time, so the host's button appears after _allowRematchDelay
        // scaled seconds.
        yield return new WaitForSeconds(_allowRematchDelay);
        _rematchButton.SetActive(true);
    }

    private void OnRematch(double timestamp)
    {
        // The timestamp is compared against PhotonNetwork.Time, so every client counts down from
        // the same moment on the shared clock.
        _rematchRequestTime = timestamp;

        _rematchButton.SetActive(true);

        _rematchCounter.gameObject.SetActive(true);
        _rematchCounter.text = EasySettingsProvider<MainSettings>.Instance.RematchTimeLimit.ToString();
        StartCoroutine(coundownRematch());
    }

    /// <summary>
    /// The host starts the rematch, and other clients accept the host's.
    /// </summary>
    public void Rematch()
    {
        if (Photon.Pun.PhotonNetwork.IsMasterClient)
        {
            NetworkManager.Instance.HostRematch();
        }
        else
        {
            LevelManager.Instance.AcceptRematch();
        }
    }

    private System.Collections.IEnumerator coundownRematch()
    {
        // The loop runs once per frame until the elapsed time reaches the limit, and the remaining
        // seconds are truncated: a limit of 10 with 3.4 s elapsed shows "6".
        while((Photon.Pun.PhotonNetwork.Time - _rematchRequestTime) < EasySettingsProvider<MainSettings>.Instance.RematchTimeLimit)
        {
            _rematchCounter.text = ((int)(EasySettingsProvider<MainSettings>.Instance.RematchTimeLimit - (Photon.Pun.PhotonNetwork.Time - _rematchRequestTime))).ToString();
            yield return null;
        }

        _rematchCounter.text = "0";

        // After the time runs out, Leave returns to the main menu and Join accepts the rematch;
        // any other option leaves the panel as it is.
        if(EasySettingsProvider<MainSettings>.Instance.ActionAfterTimeLimit == MainSettings.joinGameOption.Leave)
        {
            LevelManager.Instance.MainMenu();
        }
        else if(EasySettingsProvider<MainSettings>.Instance.ActionAfterTimeLimit == MainSettings.joinGameOption.Join)
        {
            Rematch();
        }
    }

    public void TriggerDoubleReward()
    {
        // Does nothing when no AdsManager exists; the result arrives later through
        // AdsManagerEvent.
        AdsManager.Instance?.ShowRewardAds(AdsManager.reward.DoubleReward);
    }

}
