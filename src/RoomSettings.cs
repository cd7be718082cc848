/*
 * Holds the match configuration as typed RoomProperty entries that all write into one shared
 * Photon Hashtable, which SaveSettings pushes to the room's custom properties. Only the master
 * client changes values; other clients read straight from the room. In pre-settings mode the same
 * entries live only in the local table and Photon is not touched. CopySettings moves values from
 * one RoomSettings into another. Changes to the impostor or crewmate counts recompute the room's
 * player cap through UpdateMaxPlayers.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon;
using System;

[Serializable]
public class RoomSettings
{
    [Serializable]
    public class RoomProperty<T>
    {
        string _key;
        bool _hasCallback;

        Action<T> _callback;

        ExitGames.Client.Photon.Hashtable _table;

        bool _preSettings;

        public RoomProperty(string key, T defaultValue, ExitGames.Client.Photon.Hashtable table)
        {
            Setup(key, defaultValue, table, null, false);
        }

        public RoomProperty(string key, T defaultValue, ExitGames.Client.Photon.Hashtable table, bool preSettings)
        {
            Setup(key, defaultValue, table, null, preSettings);
        }

        public RoomProperty(string key, T defaultValue, ExitGames.Client.Photon.Hashtable table, Action<T> callback)
        {
            Setup(key, defaultValue, table, callback);
        }
        public RoomProperty(string key, T defaultValue, ExitGames.Client.Photon.Hashtable table, Action<T> callback, bool preSettings)
        {
            Setup(key, defaultValue, table, callback, preSettings);
        }

        void Setup(string key, T defaultValue, ExitGames.Client.Photon.Hashtable table, Action<T> callback, bool preSettings = false)
        {
            _table = table;
            _key = key;
            _preSettings = preSettings;

            // Add does not overwrite an entry, so each key must be new to the table.
            _table.Add(_key, defaultValue);

            // Pre-settings stop here, before any Photon access, and keep the callback.
            if (_preSettings)
            {
                SetCallback(callback);
                return;
            }

            // On the master, the default also goes into the room's local CustomProperties. Only
            // the master registers the callback here, so on other clients a callback given to the
            // constructor is dropped.
            if (PhotonNetwork.IsMasterClient)
            {
                PhotonNetwork.CurrentRoom.CustomProperties.Add(_key, defaultValue);
                SetCallback(callback);
            }
        }

        public void SetCallback(Action<T> callback)
        {
            _callback = callback;
            _hasCallback = _callback != null;
        }

        public T Get()
        {
            // Non-master clients read the room properties directly, so they see only what the
            // master has saved; pre-settings live only in the local table.
            if (!_preSettings && !PhotonNetwork.IsMasterClient) return Fetch();
            else return (T)_table[_key];
        }
        public T Fetch()
        {
            return (T)PhotonNetwork.CurrentRoom.CustomProperties[_key];
        }
        
        /// <summary>
        /// Copies the room's value into the local table directly, bypassing both the master check
        /// and the callback.
        /// </summary>
        public void FetchAndSet()
        {
            _table[_key] = Fetch();
        }

        public void Set(T value)
        {
            // On non-master clients outside pre-settings, the call is ignored without any signal.
            // The callback runs after the value is stored, so it can read the new value back
            // through Get.
            if (_preSettings || PhotonNetwork.IsMasterClient)
            {
                _table[_key] = value;
                if (_hasCallback) _callback(value);
            }
        }

        public void CopyFrom(RoomProperty<T> from)
        {
            // Goes through Set, so the copy follows the same master or pre-settings rule and fires
            // this property's callback.
            Set(from.Get());
        }
    }

    #region KEYS
    /// <summary>
    /// Each property is stored under one of these keys in both the local table and the room
    /// properties, so the key strings must stay distinct.
    /// </summary>
    public const string CUSTOM_SETTINGS_KEY = "C";

    public const string TOTAL_TASK_KEY = "TT";

    public const string TOTAL_IMPOSTOR_KEY = "TI";
    public const string TOTAL_CREWMATES_KEY = "TC";

    public const string IMPOSTORS_SPEED_KEY = "IS";
    public const string CREWMATES_SPEED_KEY = "CS";

    public const string IMPOSTOR_KILL_COOLDOWN_KEY = "IK";
    public const string SABOTAGE_COOLDOWN_KEY = "SC";
    public const string CREWMATE_ABILITY_COOLDOWN_KEY = "CA";

    public const string IMPOSTOR_BOTS_KEY = "IB";
    public const string CREWMATE_BOTS_KEY = "CB";
    public const string BOT_STATS_KEY = "BS";
    public const string CHOSEN_IMPOSTORS_KEY = "CI";

    public const string TIME_LIMIT_KEY = "TL";
    public const string MATCH_START_TIME_KEY = "MS";

    public const string HIDE_SPOTS_KEY = "HS";
    public const string OPENED_TASKS_KEY = "OT";
    public const string PRIVATE_ROOM_KEY = "PR";

    #endregion

    #region Properties
    RoomProperty<bool> _customSettings;

    RoomProperty<byte> _totalTasks;

    RoomProperty<byte> _totalImpostors;
    RoomProperty<byte> _totalCrewmates;

    RoomProperty<byte> _impostorSpeed;
    RoomProperty<byte> _crewmateSpeed;

    RoomProperty<byte> _impostorKillCooldown;
    RoomProperty<byte> _sabotageCooldown;
    RoomProperty<byte> _crewmatesAbilityCooldown;

    RoomProperty<byte> _impostorBots;
    RoomProperty<byte> _crewmateBots;

    RoomProperty<byte> _timeLimit;
    RoomProperty<double> _matchStartTime;

    RoomProperty<byte[]> _hidingSpotStates;
    RoomProperty<Dictionary<int, object>> _botStats;
    RoomProperty<Dictionary<int, byte>> _openedTasks;
    RoomProperty<bool> _private;
    RoomProperty<byte[]> _chosenImpostors;

    public RoomProperty<bool> CustomSettings { get { return _customSettings; } }
    public RoomProperty<byte> TotalTasks { get { return _totalTasks; } }

    public RoomProperty<byte> TotalImpostors { get { return _totalImpostors; } }
    public RoomProperty<byte> TotalCrewmates { get { return _totalCrewmates; } }

    public RoomProperty<byte> ImpostorSpeed { get { return _impostorSpeed; } }
    public RoomProperty<byte> CrewmateSpeed { get { return _crewmateSpeed; } }

    public RoomProperty<byte> ImpostorKillCooldown { get { return _impostorKillCooldown; } }
    public RoomProperty<byte> CrewmatesAbilityCooldown { get { return _crewmatesAbilityCooldown; } }

    public RoomProperty<byte> ImpostorBots { get { return _impostorBots; } }
    public RoomProperty<byte> CrewmateBots { get { return _crewmateBots; } }
    public RoomProperty<byte> SabotageCooldown { get { return _sabotageCooldown; } }
    public RoomProperty<byte[]> ChosenImpostors { get { return _chosenImpostors; } }
    public RoomProperty<Dictionary<int, object>> BotStats { get { return _botStats; } }
    public bool PreSettings => _preSettings;
    public byte PreSettingsMaxPlayer => _preSettingsMaxPlayer;

    public RoomProperty<byte> TimeLimit { get { return _timeLimit; } }
    public RoomProperty<double> MatchStartTime { get { return _matchStartTime; } }

    public RoomProperty<byte[]> HidingSpotStates { get { return _hidingSpotStates; } }
    public RoomProperty<Dictionary<int, byte>> OpenedTasks { get { return _openedTasks; } }

    public RoomProperty<bool> Private { get { return _private; } }

    /// <summary>
    /// Every RoomProperty writes into this table, and SaveSettings sends the whole table at once.
    /// </summary>
    ExitGames.Client.Photon.Hashtable _roomProperties = new ExitGames.Client.Photon.Hashtable();

    #endregion

    bool _preSettings;
    byte _preSettingsMaxPlayer;
    /// <summary>
    /// Upper limit that UpdateMaxPlayers applies to the room's MaxPlayers.
    /// </summary>
    byte _maxRealPlayers;

    /// <summary>
    /// Registers every property with its default: counts, cooldowns and times are 1, and arrays and
    /// dictionaries are empty. It pushes them when not in pre-settings, and only then attaches the
    /// max-player callbacks, so construction does not change MaxPlayers.
    /// </summary>
    public RoomSettings(byte maxRealPlayers, bool preSettings = false)
    {
        _maxRealPlayers = maxRealPlayers;
        _preSettings = preSettings;

        _customSettings = new RoomProperty<bool>(CUSTOM_SETTINGS_KEY, false, _roomProperties, _preSettings);
        _totalTasks = new RoomProperty<byte>(TOTAL_TASK_KEY, 1, _roomProperties, _preSettings);

        _totalImpostors = new RoomProperty<byte>(TOTAL_IMPOSTOR_KEY, 1, _roomProperties, _preSettings);
        _totalCrewmates = new RoomProperty<byte>(TOTAL_CREWMATES_KEY, 1, _roomProperties, _preSettings);

        _impostorSpeed = new RoomProperty<byte>(IMPOSTORS_SPEED_KEY, 1, _roomProperties, _preSettings);
        _crewmateSpeed = new RoomProperty<byte>(CREWMATES_SPEED_KEY, 1, _roomProperties, _preSettings);

        _impostorKillCooldown = new RoomProperty<byte>(IMPOSTOR_KILL_COOLDOWN_KEY, 1, _roomProperties, _preSettings);
        _sabotageCooldown = new RoomProperty<byte>(SABOTAGE_COOLDOWN_KEY, 1, _roomProperties, _preSettings);
        _crewmatesAbilityCooldown = new RoomProperty<byte>(CREWMATE_ABILITY_COOLDOWN_KEY, 1, _roomProperties, _preSettings);

        _impostorBots = new RoomProperty<byte>(IMPOSTOR_BOTS_KEY, 1, _roomProperties, _preSettings);
        _crewmateBots = new RoomProperty<byte>(CREWMATE_BOTS_KEY, 1, _roomProperties, _preSettings);

        _timeLimit = new RoomProperty<byte>(TIME_LIMIT_KEY, 1, _roomProperties, _preSettings);
        _matchStartTime = new RoomProperty<double>(MATCH_START_TIME_KEY, 1, _roomProperties, _preSettings);

        _chosenImpostors = new RoomProperty<byte[]>(CHOSEN_IMPOSTORS_KEY, new byte[] { }, _roomProperties, _preSettings);

        _hidingSpotStates = new RoomProperty<byte[]>(HIDE_SPOTS_KEY, new byte[] { }, _roomProperties,_preSettings);
        _openedTasks = new RoomProperty<Dictionary<int, byte>>(OPENED_TASKS_KEY, new Dictionary<int, byte>(), _roomProperties, _preSettings);

        _private = new RoomProperty<bool>(PRIVATE_ROOM_KEY, false, _roomProperties, _preSettings);

        _botStats = new RoomProperty<Dictionary<int, object>>(BOT_STATS_KEY, new Dictionary<int, object>(), _roomProperties, _preSettings);

        if (!_preSettings)
            SaveSettings();

        SetCallbacks();
    }

    void SetCallbacks()
    {
        // Both counts feed the same callback, which recomputes from the two stored values rather
        // than from the one that changed.
        _totalImpostors.SetCallback(UpdateMaxPlayers);
        _totalCrewmates.SetCallback(UpdateMaxPlayers);
    }

    public void CopySettings(RoomSettings from)
    {
        CopySettings(from, this);
    }

    /// <summary>
    /// Properties are copied one by one through Set. Callbacks therefore fire on the target during
    /// the copy, while it still has its old _maxRealPlayers. CustomSettings is not among the copied
    /// values. The final SaveSettings publishes the result on the master.
    /// </summary>
    public static void CopySettings(RoomSettings from, RoomSettings to)
    {
        to._totalTasks.CopyFrom(from._totalTasks);

        to._totalImpostors.CopyFrom(from._totalImpostors);
        to._totalCrewmates.CopyFrom(from._totalCrewmates);

        to._impostorSpeed.CopyFrom(from._impostorSpeed);
        to._crewmateSpeed.CopyFrom(from._crewmateSpeed);

        to._impostorKillCooldown.CopyFrom(from._impostorKillCooldown);
        to._sabotageCooldown.CopyFrom(from._sabotageCooldown);
        to._crewmatesAbilityCooldown.CopyFrom(from._crewmatesAbilityCooldown);

        to._impostorBots.CopyFrom(from._impostorBots);
        to._crewmateBots.CopyFrom(from._crewmateBots);

        to._timeLimit.CopyFrom(from._timeLimit);
        to._matchStartTime.CopyFrom(from._matchStartTime);

        to._chosenImpostors.CopyFrom(from._chosenImpostors);
        to._hidingSpotStates.CopyFrom(from._hidingSpotStates);
        to._botStats.CopyFrom(from._botStats);
        to._openedTasks.CopyFrom(from._openedTasks);
        to._private.CopyFrom(from._private);
        to._maxRealPlayers = from._maxRealPlayers;
        to.SaveSettings();

        to.SetCallbacks();
    }

    /// <summary>
    /// Pulls each listed property from the room into the local table without firing callbacks, so
    /// MaxPlayers is not recomputed, then republishes on the master. CustomSettings is not fetched.
    /// </summary>
    public void FetchAllProperties()
    {
        _totalTasks.FetchAndSet();

        _totalImpostors.FetchAndSet();
        _totalCrewmates.FetchAndSet();

        _impostorSpeed.FetchAndSet();
        _crewmateSpeed.FetchAndSet();

        _impostorKillCooldown.FetchAndSet();
        _sabotageCooldown.FetchAndSet();
        _crewmatesAbilityCooldown.FetchAndSet();

        _impostorBots.FetchAndSet();
        _crewmateBots.FetchAndSet();

        _timeLimit.FetchAndSet();
        _matchStartTime.FetchAndSet();

        _chosenImpostors.FetchAndSet();
        _hidingSpotStates.FetchAndSet();
        _botStats.FetchAndSet();
        _openedTasks.FetchAndSet();
        _private.FetchAndSet();

        SaveSettings();
    }

    public void Reset()
    {
        // Only the master resets; the emptied values are pushed by the SaveSettings at the end.
        if (!PhotonNetwork.IsMasterClient) return;
        _botStats.Set(new Dictionary<int, object>());
        // On the master, Get returns the stored dictionary, so Clear empties it in place rather
        // than replacing it.
        _openedTasks.Get().Clear();
        _hidingSpotStates.Set(new byte[] { });
        SaveSettings();
    }

    public void LockRoom()
    {
        PhotonNetwork.CurrentRoom.IsVisible = false;
        PhotonNetwork.CurrentRoom.IsOpen = false;
    }

    public void UnlockRoom()
    {
        // A private room stays hidden from listings when reopened; a public one becomes visible
        // again.
        PhotonNetwork.CurrentRoom.IsVisible = !_private.Get();
        PhotonNetwork.CurrentRoom.IsOpen = true;
    }

    void UpdateMaxPlayers(byte amount)
    {
        // The argument is ignored and the cap is rebuilt from both counts. Example: 8 crewmates
        // and 2 impostors give 10, lowered to _maxRealPlayers if that is smaller. The byte cast
        // wraps sums above 255, so 200 + 100 becomes 44.
        amount = (byte)(_totalCrewmates.Get() + _totalImpostors.Get());
        if (amount > _maxRealPlayers)
            amount = _maxRealPlayers;

        // In pre-settings mode the capped sum is only stored.
        if (_preSettings)
        {
            _preSettingsMaxPlayer = amount;
            return;
        }

        PhotonNetwork.CurrentRoom.MaxPlayers = amount;
    }

    /// <summary>
    /// Keeps a random subset of the connected players' actor numbers as the real-player impostors,
    /// sized as total impostors minus impostor bots.
    /// </summary>
    public void PickImpostors()
    {
        if (!PhotonNetwork.IsMasterClient) return;

        int botAmount = _impostorBots.Get();
        int realPlayerAmount = _totalImpostors.Get() - botAmount;
        List<byte> chosenImpostors = new List<byte>();

        var list=PhotonNetwork.PlayerList;
        for (byte i = 0; i < list.Length; i++)
        {
            // Actor numbers are narrowed to byte to fit the byte[] property.
            chosenImpostors.Add((byte)list[i].ActorNumber);
        }

        // Removes random entries until realPlayerAmount remain; with fewer players than that,
        // every player is kept. Example: 3 impostors with 1 bot among 5 players leaves 2 random
        // actor numbers.
        while (realPlayerAmount < chosenImpostors.Count)
        {
            chosenImpostors.RemoveAt(UnityEngine.Random.Range(0,chosenImpostors.Count));
        }

        Debug.Log("Chosen impostors:");
        for (int i = 0; i < chosenImpostors.Count; i++)
        {
            Debug.Log("P"+ chosenImpostors[i]);
        }


        // The choice is stored locally only; other clients see it once SaveSettings runs.
        if (_chosenImpostors != null)
            _chosenImpostors.Set(chosenImpostors.ToArray());
        else
            _chosenImpostors = new RoomProperty<byte[]>(CHOSEN_IMPOSTORS_KEY, chosenImpostors.ToArray(), _roomProperties);
    }

    public bool SaveSettings()
    {
        // Non-master clients cannot publish and get false. Otherwise the result is Photon's
        // SetCustomProperties return value for the whole table.
        if (!PhotonNetwork.IsMasterClient) return false;
        return PhotonNetwork.CurrentRoom.SetCustomProperties(_roomProperties);
    }
}
