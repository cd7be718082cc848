/*
 * Drives the room settings panel. Sliders bounded by inspector ByteRanges write into RoomSettings
 * properties, and text fields display those properties. Without a LevelManager it runs in
 * main-menu mode and edits the static _preSettings. In a room, the master client copies
 * _preSettings into the network settings one frame after setup. Slider changes set _changed so
 * Update saves settings, and the impostor, crewmate and bot sliders clamp one another against the
 * current player count. NetworkManager and LevelManager events refresh player counts, handle host
 * migration and run the synchronized start countdown that loads the play scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CyviRa.Settings;
using CyviRa.Utilities;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ExitGames.Client.Photon;
using Photon.Realtime;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Random = UnityEngine.Random;
/// <summary>
/// Functionality and UI display for updating and using room settings
/// </summary>
public class RoomSettingsUI : MonoBehaviour
{
	[Space]
	[Header("Tweaks")]
	[SerializeField] private ByteRange _tasksRange;
	[SerializeField] private ByteRange _impostorsRange;
	[SerializeField] private ByteRange _crewmatesRange;
	[SerializeField] private ByteRange _impostorSpeedRange;
	[SerializeField] private ByteRange _crewmateSpeedRange;
	[SerializeField] private ByteRange _impostorKillCooldownRange;
	[SerializeField] private ByteRange _sabotageCooldownRange;
	[SerializeField] private ByteRange _crewmateAbilityCooldownRange;
	[SerializeField] private ByteRange _impostorBotsRange;
	[SerializeField] private ByteRange _crewmateBotsRange;
	[SerializeField] private ByteRange _timeLimitRange;
	/// <summary>
	/// Update ticks this countdown, and OnCountdownStarted resets it and advances it by network
	/// time.
	/// </summary>
	[SerializeField] private Timer _startMatchCountdown = new Timer(5);
	/// <summary>
	/// Reset in Start and by every slider change.
	/// </summary>
	[SerializeField] private Timer _updateRate = new Timer(1);

	[Header("UI")]
	[SerializeField] private bool _autoOpenTweaker;
	[SerializeField] private RectTransform _tweakerContainer;
	[SerializeField] private GameObject _windowToggler;
	[SerializeField] private Button _startMatchButton;
	[SerializeField] private Button _cancelMatchButton;
	[SerializeField] private TextMeshProUGUI _countdownText;
	[Space]
	[SerializeField] private Slider _totalTasksSlider;
	[SerializeField] private Slider _totalImpostorsSlider;
	[SerializeField] private Slider _totalCrewmatesSlider;
	[SerializeField] private Slider _impostorsSpeedSlider;
	[SerializeField] private Slider _crewmatesSpeedSlider;
	[SerializeField] private Slider _impostorKillCooldownSlider;
	[SerializeField] private Slider _sabotageCooldownSlider;
	[SerializeField] private Slider _crewmatesAbilityCooldownSlider;
	[SerializeField] private Slider _impostorBotsSlider;
	[SerializeField] private Slider _crewmateBotsSlider;
	[SerializeField] private Slider _timeLimitSlider;
	[Space]
	[Header("Display")]
	[SerializeField] private TextMeshProUGUI _totalTasks;
	[SerializeField] private TextMeshProUGUI _totalImpostors;
	[SerializeField] private TextMeshProUGUI _totalCrewmates;
	[SerializeField] private TextMeshProUGUI _impostorsSpeed;
	[SerializeField] private TextMeshProUGUI _crewmatesSpeed;
	[SerializeField] private TextMeshProUGUI _impostorKillCooldown;
	[SerializeField] private TextMeshProUGUI _sabotageCooldown;
	[SerializeField] private TextMeshProUGUI _crewmatesAbilityCooldown;
	[SerializeField] private TextMeshProUGUI _impostorBots;
	[SerializeField] private TextMeshProUGUI _crewmateBots;

	[SerializeField] private TextMeshProUGUI _currentPlayers;
	[SerializeField] private TextMeshProUGUI _maxRealPlayers;
	[SerializeField] private GameObject _roomFullLabel;
	[SerializeField] private TextMeshProUGUI _currentBots;
	[SerializeField] private TextMeshProUGUI _totalPlayers;
	[SerializeField] private TextMeshProUGUI _maxPlayers;
	[SerializeField] private TextMeshProUGUI _timeLimit;

	/// <summary>
	/// Set in Start when there is no LevelManager. In that mode slider setup and SetPrivate use
	/// _preSettings instead of the network RoomSettings.
	/// </summary>
	private bool _mainMenuMode;

	/// <summary>
	/// Set by slider listeners and in Start. Update clears it and saves the room settings, so
	/// several changes in one frame cause one save.
	/// </summary>
	private bool _changed;

	/// <summary>
	/// Static so it outlives the scene. It holds main-menu edits, or a snapshot taken on host
	/// migration, until delaySetupSliders applies it in a room and sets it to null.
	/// </summary>
	public static RoomSettings _preSettings;

	//general setup
	void Start()
	{
		_tweakerContainer?.gameObject.SetActive(_autoOpenTweaker);

		//When the clients can start the match
		OnMatchStartConfirmed(false);

		//Room and player update events
		NetworkManager.Instance.OnRoomProperiesUpdated += OnRoomPropertiesUpdate;
		NetworkManager.Instance.OnPlayerEnters += OnPlayersUpdated;
		NetworkManager.Instance.OnPlayerLeaves += OnPlayersUpdated;
		NetworkManager.Instance.OnHostMigration += OnHostMigrated;

		//Countdown event
		if (LevelManager.Instance)
		{
			LevelManager.Instance.OnCountdownStarted += OnCountdownStarted;
			LevelManager.Instance.OnMatchConfirmed += OnMatchStartConfirmed;
		}

		//Refresh UI
		Refresh();

		//Players
		RefreshPlayers();

		//Without a level manager the settings are edited from the main menu and kept locally
		if (!LevelManager.Instance)
		{
			_mainMenuMode = true;

			// A fresh local settings object that the sliders read and write while no room exists.
			_preSettings = new RoomSettings(MainSettings.Instance.MultiplayerMaxPlayers, true);
			StartCoroutine(delaySetupSliders());

			return;
		}


		// In a room only the master client binds the sliders; other clients only display values
		// through Refresh.
		if (!PhotonNetwork.IsMasterClient)
		{
			return;
		}

		_updateRate.Reset();

		// Forces a save on the first Update.
		_changed = true;

		StartCoroutine(delaySetupSliders());

		_startMatchCountdown.Clear();
	}

	/// <summary>
	/// Waits one frame, then in a room applies any pending _preSettings (master only), binds every
	/// slider to its property and range, saves, and drops _preSettings so later setups use the
	/// room's own values.
	/// </summary>
	IEnumerator delaySetupSliders()
	{
		yield return null;

		if (!_mainMenuMode)
		{
			#region SETUP PRESETTINGS
			// Set before the sliders are bound, because SetupSlider reads this flag to choose
			// between range defaults and stored values.
			NetworkManager.Instance.RoomSettings.CustomSettings.Set(true);
			if (PhotonNetwork.IsMasterClient && _preSettings != null)
			{
				Debug.Log("Setup presettings");
				RoomSettings.CopySettings(_preSettings, NetworkManager.Instance.RoomSettings);
				SetPrivate(_mainMenuMode ? _preSettings.Private.Get() : NetworkManager.Instance.RoomSettings.Private.Get());
				NetworkManager.Instance.RoomSettings.UnlockRoom();
			}
			#endregion
		}

		#region SLIDER SETUP

		// Constraint callbacks run inside SetupSlider and read the other sliders as they stand, so
		// results depend on this order. The bot sliders come last and recalculate against the
		// final totals.
		SetupSlider(_totalTasksSlider, _tasksRange, (_mainMenuMode ? _preSettings.TotalTasks : NetworkManager.Instance.RoomSettings.TotalTasks));
		SetupSlider(_totalImpostorsSlider, _impostorsRange, (_mainMenuMode ? _preSettings.TotalImpostors : NetworkManager.Instance.RoomSettings.TotalImpostors), TotalImpostorBotsConstrain);
		SetupSlider(_totalCrewmatesSlider, _crewmatesRange, (_mainMenuMode ? _preSettings.TotalCrewmates : NetworkManager.Instance.RoomSettings.TotalCrewmates), MinCrewmatesConstrain);
		SetupSlider(_impostorsSpeedSlider, _impostorSpeedRange, (_mainMenuMode ? _preSettings.ImpostorSpeed : NetworkManager.Instance.RoomSettings.ImpostorSpeed));
		SetupSlider(_crewmatesSpeedSlider, _crewmateSpeedRange, (_mainMenuMode ? _preSettings.CrewmateSpeed : NetworkManager.Instance.RoomSettings.CrewmateSpeed));
		SetupSlider(_impostorKillCooldownSlider, _impostorKillCooldownRange, (_mainMenuMode ? _preSettings.ImpostorKillCooldown : NetworkManager.Instance.RoomSettings.ImpostorKillCooldown));
		SetupSlider(_sabotageCooldownSlider, _sabotageCooldownRange, (_mainMenuMode ? _preSettings.SabotageCooldown : NetworkManager.Instance.RoomSettings.SabotageCooldown));
		SetupSlider(_crewmatesAbilityCooldownSlider, _crewmateAbilityCooldownRange, (_mainMenuMode ? _preSettings.CrewmatesAbilityCooldown : NetworkManager.Instance.RoomSettings.CrewmatesAbilityCooldown));
		SetupSlider(_impostorBotsSlider, _impostorBotsRange, (_mainMenuMode ? _preSettings.ImpostorBots : NetworkManager.Instance.RoomSettings.ImpostorBots), TotalImpostorBotsConstrain);
		SetupSlider(_crewmateBotsSlider, _crewmateBotsRange, (_mainMenuMode ? _preSettings.CrewmateBots : NetworkManager.Instance.RoomSettings.CrewmateBots), TotalCrewmateBotsConstrain);
		SetupSlider(_timeLimitSlider, _timeLimitRange, (_mainMenuMode ? _preSettings.TimeLimit : NetworkManager.Instance.RoomSettings.TimeLimit));

		if (!_mainMenuMode)
		{
			// Persists the values that the initial listener calls inside SetupSlider have just
			// written.
			NetworkManager.Instance.RoomSettings.SaveSettings();
			_preSettings = null;
		}

		#endregion
	}

	/// <summary>
	/// Removes the same handlers Start added, so a destroyed panel gets no further network or level
	/// events.
	/// </summary>
	void OnDestroy()
	{
		NetworkManager.Instance.OnRoomProperiesUpdated -= OnRoomPropertiesUpdate;
		NetworkManager.Instance.OnPlayerEnters -= OnPlayersUpdated;
		NetworkManager.Instance.OnPlayerLeaves -= OnPlayersUpdated;
		NetworkManager.Instance.OnHostMigration -= OnHostMigrated;

		if (LevelManager.Instance)
		{
			LevelManager.Instance.OnCountdownStarted -= OnCountdownStarted;
			LevelManager.Instance.OnMatchConfirmed -= OnMatchStartConfirmed;
		}
	}

	/// <summary>
	/// Apart from being a UI handler, delaySetupSliders calls this to reapply the private flag
	/// after copying pending settings.
	/// </summary>
	public void SetPrivate(bool privateRoom)
	{
		if (_mainMenuMode)
		{
			_preSettings.Private.Set(privateRoom);

			return;
		}

		NetworkManager.Instance.RoomSettings.Private.Set(privateRoom);
		NetworkManager.Instance.RoomSettings.UnlockRoom();
	}

	/// <summary>
	/// Opening the window defers the layout rebuild and the field refresh to delayUIRefresh.
	/// </summary>
	public void ShowTweakingWindow(bool show)
	{
		_tweakerContainer.gameObject.SetActive(show);
		_windowToggler.SetActive(!show);

		//Refresh UI
		if (show)
		{
			StartCoroutine(delayUIRefresh());
		}
	}

	/// <summary>
	/// Only the master picks impostors and starts the LevelManager match. Every caller swaps the
	/// start button for the countdown text, and only the master sees the cancel button.
	/// </summary>
	public void StartMatch()
	{
		if (PhotonNetwork.IsMasterClient)
		{
			NetworkManager.Instance.RoomSettings.PickImpostors();
			LevelManager.Instance.StartMatch();
		}

		_startMatchButton.gameObject.SetActive(false);

		if (_countdownText)
		{
			_countdownText.gameObject.SetActive(true);
		}

		_cancelMatchButton?.gameObject.SetActive(PhotonNetwork.IsMasterClient);
	}

	public void CancelMatch()
	{
		NetworkManager.Instance.ConfirmStartMatch(false);
	}

	/// <summary>
	/// Marks the container, then each nested VerticalLayoutGroup, for rebuild, one per frame, and
	/// refreshes the text fields after the last one.
	/// </summary>
	IEnumerator delayUIRefresh()
	{
		yield return null;

		LayoutRebuilder.MarkLayoutForRebuild(_tweakerContainer);

		var layouts = _tweakerContainer.GetComponentsInChildren<VerticalLayoutGroup>();

		for (int i = 0; i < layouts.Length; i++)
		{
			yield return null;
			LayoutRebuilder.MarkLayoutForRebuild(layouts[i].GetComponent<RectTransform>());
		}

		yield return null;
		Refresh();
	}

	/// <summary>
	/// Copies each room property into its text field, then updates player counts. It does nothing
	/// while NetworkManager has no RoomSettings.
	/// </summary>
	public void Refresh()
	{
		if (NetworkManager.Instance.RoomSettings == null)
		{
			return;
		}

		RefreshField(_totalTasks, NetworkManager.Instance.RoomSettings.TotalTasks);
		RefreshField(_totalImpostors, NetworkManager.Instance.RoomSettings.TotalImpostors);
		RefreshField(_totalCrewmates, NetworkManager.Instance.RoomSettings.TotalCrewmates);
		RefreshField(_impostorsSpeed, NetworkManager.Instance.RoomSettings.ImpostorSpeed);
		RefreshField(_crewmatesSpeed, NetworkManager.Instance.RoomSettings.CrewmateSpeed);
		RefreshField(_impostorKillCooldown, NetworkManager.Instance.RoomSettings.ImpostorKillCooldown);
		RefreshField(_sabotageCooldown, NetworkManager.Instance.RoomSettings.SabotageCooldown);
		RefreshField(_crewmatesAbilityCooldown, NetworkManager.Instance.RoomSettings.CrewmatesAbilityCooldown);
		RefreshField(_impostorBots, NetworkManager.Instance.RoomSettings.ImpostorBots);
		RefreshField(_crewmateBots, NetworkManager.Instance.RoomSettings.CrewmateBots);
		RefreshField(_timeLimit, NetworkManager.Instance.RoomSettings.TimeLimit);

		RefreshPlayers();
	}

	/// <summary>
	/// Bots are impostor plus crewmate bots, and the total adds them to real players. For example,
	/// 3 players with 1 impostor bot and 2 crewmate bots shows 3 bots and 6 total. The max shown is
	/// impostors plus crewmates from the settings.
	/// </summary>
	public void RefreshPlayers()
	{
		if (PhotonNetwork.CurrentRoom == null)
		{
			return;
		}

		if (_currentPlayers)
		{
			_currentPlayers.text = PhotonNetwork.CurrentRoom.PlayerCount.ToString();
		}
		if (_maxRealPlayers)
		{
			_maxRealPlayers.text = PhotonNetwork.CurrentRoom.MaxPlayers.ToString();
		}

		if (_roomFullLabel)
		{
			_roomFullLabel.SetActive(PhotonNetwork.CurrentRoom.PlayerCount == PhotonNetwork.CurrentRoom.MaxPlayers);
		}

		if (_currentBots)
		{
			_currentBots.text = (NetworkManager.Instance.RoomSettings.ImpostorBots.Get() + NetworkManager.Instance.RoomSettings.CrewmateBots.Get()).ToString();
		}

		if (_totalPlayers)
		{
			_totalPlayers.text = (PhotonNetwork.CurrentRoom.PlayerCount + NetworkManager.Instance.RoomSettings.ImpostorBots.Get() + NetworkManager.Instance.RoomSettings.CrewmateBots.Get()).ToString();
		}

		if (_maxPlayers)
		{
			_maxPlayers.text = (NetworkManager.Instance.RoomSettings.TotalImpostors.Get() + NetworkManager.Instance.RoomSettings.TotalCrewmates.Get()).ToString();
		}
	}

	/// <summary>
	/// Skips text fields left unassigned in the inspector.
	/// </summary>
	void RefreshField<T>(TextMeshProUGUI text, RoomSettings.RoomProperty<T> property)
	{
		if (text)
		{
			text.text = property.Get().ToString();
		}
	}

	#region SLIDERS

	delegate void sliderDelegate(float s);

	/// <summary>
	/// Makes the slider a whole-number slider over the range, then adds a listener that writes the
	/// value back as a byte, flags a save, resets _updateRate and runs the optional constraint.
	/// </summary>
	void SetupSlider(Slider slider, ByteRange range, RoomSettings.RoomProperty<byte> roomProperty, Action constrains = null)
	{
		slider.wholeNumbers = true;
		slider.minValue = range.Min;
		slider.maxValue = range.Max;
		// Uses the range default in main-menu mode or when a room without pending settings holds
		// none of its own yet, otherwise the existing property value.
		slider.value = (_mainMenuMode || (_preSettings == null && !NetworkManager.Instance.RoomSettings.CustomSettings.Get())) ? range.Default : roomProperty.Get();

		sliderDelegate del = new sliderDelegate(
			(float x) =>
			{
				roomProperty.Set((byte)x);
				_changed = true;
				_updateRate.Reset();
				constrains?.Invoke();
			});
		slider.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<float>(del));

		// slider.value was assigned before the listener existed, so the listener is called
		// directly to write the initial value into the property and apply constraints.
		del((_mainMenuMode || (_preSettings == null && !NetworkManager.Instance.RoomSettings.CustomSettings.Get())) ? range.Default : roomProperty.Get());
	}

	/// <summary>
	/// Caps impostor bots at the open slots, which are impostors plus crewmates minus real players
	/// (counted as 1 in main-menu mode), and also at the impostor total. The current value is
	/// lowered if needed. For example, 2 impostors, 6 crewmates and 5 players leave 3 slots, capped
	/// to 2. It then recomputes the crewmate-bot cap.
	/// </summary>
	void TotalImpostorBotsConstrain()
	{
		float totalCrewmatesImpostors = _totalImpostorsSlider.value + _totalCrewmatesSlider.value;

		int realPlayers = _mainMenuMode ? 1 : PhotonNetwork.CurrentRoom.PlayerCount;

		int maxBots = (int)(totalCrewmatesImpostors - realPlayers);

		if (maxBots > _totalImpostorsSlider.value)
		{
			maxBots = (int)_totalImpostorsSlider.value;
		}

		int currentBots = (int)_impostorBotsSlider.value;

		_impostorBotsSlider.maxValue = maxBots;

		if (currentBots > maxBots)
		{
			_impostorBotsSlider.value = maxBots;
		}

		TotalCrewmateBotsConstrain();
	}

	/// <summary>
	/// Crewmate bots may fill what real players and impostor bots leave, capped at the crewmate
	/// total. For example, 2 impostors, 6 crewmates, 3 players and 1 impostor bot give 8 - 3 - 1 =
	/// 4.
	/// </summary>
	void TotalCrewmateBotsConstrain()
	{
		byte totalRealPlayers = _mainMenuMode ? (byte)1 : (byte)(PhotonNetwork.CurrentRoom.PlayerCount);
		byte totalHumans = (byte)(_totalImpostorsSlider.value + _totalCrewmatesSlider.value);
		byte maxBots = (byte)(totalHumans - totalRealPlayers - (byte)_impostorBotsSlider.value);

		totalRealPlayers += (byte)(_impostorBotsSlider.value);

		if(maxBots > _totalCrewmatesSlider.value)
		{
			maxBots = (byte)_totalCrewmatesSlider.value;
		}

		_crewmateBotsSlider.maxValue = maxBots;
	}

	/// <summary>
	/// Raises the crewmate minimum so impostors plus crewmates can hold every real player, never
	/// below 1. For example, 5 players with 2 impostors need at least 3 crewmates. Both bot caps
	/// are then recalculated.
	/// </summary>
	void MinCrewmatesConstrain()
	{
		int realPlayers = _mainMenuMode ? 1 : PhotonNetwork.CurrentRoom.PlayerCount;

		int min = (int)(realPlayers - _totalImpostorsSlider.value);

		if (min < 1)
		{
			min = 1;
		}
		_totalCrewmatesSlider.minValue = min;

		TotalImpostorBotsConstrain();
	}

	#endregion

	#region EVENTS

	//When room properties change
	void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
	{
		Refresh();
	}

	/// <summary>
	/// Only a false confirmation is handled. It restores the pre-countdown state, with start
	/// controls for the master only, and cancel and countdown hidden. Start calls it with false to
	/// set up the initial UI.
	/// </summary>
	void OnMatchStartConfirmed(bool confirmed)
	{
		if (!confirmed)
		{
			if (_windowToggler)
			{
				_windowToggler.gameObject.SetActive(PhotonNetwork.IsMasterClient);
			}

			_startMatchButton?.gameObject.SetActive(PhotonNetwork.IsMasterClient);
			_cancelMatchButton?.gameObject.SetActive(false);
			_countdownText?.gameObject.SetActive(false);
			if (_countdownText)
			{
				_countdownText.text = "";
			}

			_startMatchCountdown.Clear();
		}
	}

	/// <summary>
	/// Every client updates the counts. The master also refreshes all fields and reapplies the
	/// crewmate minimum and bot caps, because they depend on PlayerCount.
	/// </summary>
	void OnPlayersUpdated(Player player)
	{
		RefreshPlayers();

		if (!PhotonNetwork.IsMasterClient)
		{
			return;
		}

		Refresh();

		MinCrewmatesConstrain();
	}

	/// <summary>
	/// Snapshots the network settings into _preSettings so that delaySetupSliders copies them back
	/// on the new master and rebinds the sliders there. Button visibility follows whether a
	/// countdown is already running.
	/// </summary>
	void OnHostMigrated()
	{
		_preSettings = new RoomSettings(1, true);
		_preSettings.CopySettings(NetworkManager.Instance.RoomSettings);

		_startMatchButton?.gameObject.SetActive(!_startMatchCountdown.Running);

		_windowToggler?.gameObject.SetActive(!_startMatchCountdown.Running);

		_cancelMatchButton?.gameObject.SetActive(_startMatchCountdown.Running);

		StartCoroutine(delaySetupSliders());

		Refresh();
	}

	/// <summary>
	/// After resetting, the timer is advanced by the network time elapsed since the countdown
	/// began, so clients that receive the event late stay in step. If that already completes it,
	/// the room is locked and the play scene loaded.
	/// </summary>
	void OnCountdownStarted(double timestamp)
	{
		Debug.Log("Countdown started");

		_startMatchCountdown.Reset();

		_tweakerContainer?.gameObject.SetActive(false);
		_windowToggler?.gameObject.SetActive(false);

		if (_countdownText)
		{
			_countdownText.gameObject.SetActive(true);
			_countdownText.SetText(((int)_startMatchCountdown.CurrentTime).ToString());
		}

		if (_startMatchCountdown.Tick((float)(PhotonNetwork.Time - timestamp)))
		{
			NetworkManager.Instance.LockRoom();
			PhotonNetwork.LoadLevel(MainSettings.Instance.PlayScene);
		}
	}
	#endregion

	/// <summary>
	/// Pending slider changes are saved here, but only in a room. While the countdown runs, the
	/// text shows its time clamped to 0–10000, and the master confirms the start when Tick
	/// completes. Otherwise the master's start button works only when PlayerList and
	/// PlayerInstances have equal counts.
	/// </summary>
	private void Update()
	{
		if (_changed)
		{
			_changed = false;
			if (!_mainMenuMode)
			{
				NetworkManager.Instance.RoomSettings.SaveSettings();
			}
		}

		if (_startMatchCountdown.Running)
		{
			_countdownText?.SetText(((int)Mathf.Clamp(_startMatchCountdown.CurrentTime, 0, 10000)).ToString());

			if (_startMatchCountdown.Tick() && PhotonNetwork.IsMasterClient)
			{
				NetworkManager.Instance.ConfirmStartMatch(true);
			}
		}
		else if (PhotonNetwork.IsMasterClient)
		{
			_startMatchButton.interactable = NetworkManager.Instance.PlayerList.Length == NetworkManager.Instance.PlayerInstances.Count;
		}
	}

	/// <summary>
	/// Inspector-set default, minimum and maximum for one slider, all read by SetupSlider.
	/// </summary>
	[Serializable]
	public class ByteRange
	{
		[SerializeField] private byte _default;
		[SerializeField] private byte _min;
		[SerializeField] private byte _max;

		public byte Min
		{
			get
			{
				return _min;
			}
		}

		public byte Max
		{
			get
			{
				return _max;
			}
		}

		public byte Default
		{
			get
			{
				return _default;
			}
		}
	}
}
