/*
 * Settings asset for multiplayer rooms that exposes a text asset of room names and an array of
 * per-player speed settings through read-only properties; RuntimeInit registers the asset as the
 * provider's shared instance.
 */
using System;
using UnityEngine;
using CyviRa.Settings;
using CyviRa.Utilities;

[EasySettingsAttribute("Among/Custom Room Settings", "CustomRoomSettings", "Custom Room Settings", new string[] { "Multiplayer", "Room" })]
public class CustomRoomSettings : EasySettingsProvider<CustomRoomSettings>
{
    [System.Serializable]
    public class SpeedSettings
    {
        public float PhysicalSpeed => _physicalSpeed;
        public float NetworkLerpSpeed => _networkLerpSpeed;
        public float AiRotationMultiplier => _aiRotationMultiplier;

        [SerializeField] private float _physicalSpeed;
        [SerializeField] private float _networkLerpSpeed;
        /// <summary>
        /// Defaults to 1, while the other two speed values start at 0.
        /// </summary>
        [SerializeField] private float _aiRotationMultiplier = 1f;
    }


    public SpeedSettings[] PlayerSpeeds => _playerSpeeds;
    public TextAsset RoomNames => _roomNames;


    [SerializeField] private TextAsset _roomNames;
    [SerializeField] private SpeedSettings[] _playerSpeeds;


    public override void RuntimeInit()
    {
        _instance = this;
    }
}
