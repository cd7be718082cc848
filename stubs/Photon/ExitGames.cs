// Plain stand-in for Photon's client and server (ExitGames.Client.Photon), which can't be had here: one local client.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's Hashtable: a missing key reads as null.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }

        public new object this[object key]
        {
            get => TryGetValue(key, out object value) ? value : null;
            set => base[key] = value;
        }
    }

    public class EventData
    {
        public byte Code;
        public int Sender;
        public object CustomData;
    }

    public struct SendOptions
    {
        public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };
        public static readonly SendOptions SendUnreliable = new SendOptions { Reliability = false };
        public bool Reliability;
    }

    public enum ConnectionProtocol : byte { Udp = 0, Tcp = 1 }

    public delegate byte[] SerializeMethod(object customObject);
    public delegate object DeserializeMethod(byte[] serializedCustomObject);

    public class TrafficStats
    {
        public int TotalPacketCount { get; internal set; }
        public int TotalPacketBytes { get; internal set; }

        public override string ToString() => string.Format("TotalPacketBytes: {0} TotalPacketsCount: {1}", TotalPacketBytes, TotalPacketCount);
    }

    /// <summary>Message counters at game level; the "longest" timings stay 0 here (no real network).</summary>
    public class TrafficStatsGameLevel
    {
        public int TotalOutgoingMessageCount { get; internal set; }
        public int TotalIncomingMessageCount { get; internal set; }
        public int TotalMessageCount => TotalOutgoingMessageCount + TotalIncomingMessageCount;
        public int TotalOutgoingByteCount { get; internal set; }
        public int LongestDeltaBetweenSending { get; internal set; }
        public int LongestDeltaBetweenDispatching { get; internal set; }
        public int LongestEventCallback { get; internal set; }
        public byte LongestEventCallbackCode { get; internal set; }
        public int LongestOpResponseCallback { get; internal set; }
        public byte LongestOpResponseCallbackOpCode { get; internal set; }
    }

    /// <summary>Network simulation values: stored only, nothing is delayed or dropped here.</summary>
    public class NetworkSimulationSet
    {
        public int IncomingLag { get; set; }
        public int OutgoingLag { get; set; }
        public int IncomingJitter { get; set; }
        public int OutgoingJitter { get; set; }
        public int IncomingLossPercentage { get; set; }
        public int OutgoingLossPercentage { get; set; }
    }

    public class PhotonPeer
    {
        private static readonly Dictionary<Type, (byte code, SerializeMethod serialize, DeserializeMethod deserialize)> _customTypes
            = new Dictionary<Type, (byte, SerializeMethod, DeserializeMethod)>();

        private bool _statsEnabled;
        private double _statsSince;
        private double _statsElapsed;

        public TrafficStats TrafficStatsIncoming { get; private set; } = new TrafficStats();
        public TrafficStats TrafficStatsOutgoing { get; private set; } = new TrafficStats();
        public TrafficStatsGameLevel TrafficStatsGameLevel { get; private set; } = new TrafficStatsGameLevel();
        public NetworkSimulationSet NetworkSimulationSettings { get; } = new NetworkSimulationSet();
        public bool IsSimulationEnabled { get; set; }
        /// <summary>
        /// Set here only from the region's ping in the settings on connect, and zeroed on
        /// disconnect, whereas Photon measures it from the server's replies.
        /// </summary>
        public int RoundTripTime { get; internal set; }
        public int RoundTripTimeVariance { get; internal set; }
        /// <summary>
        /// Always 0 here; Photon's peer counts the reliable commands it had to send again.
        /// </summary>
        public int ResentReliableCommands => 0;

        public bool TrafficStatsEnabled
        {
            get => _statsEnabled;
            set
            {
                if (value == _statsEnabled) return;
                if (value) _statsSince = Now;
                else _statsElapsed += Now - _statsSince;
                _statsEnabled = value;
            }
        }

        public long TrafficStatsElapsedMs => (long)((_statsElapsed + (_statsEnabled ? Now - _statsSince : 0)) * 1000);

        public void TrafficStatsReset()
        {
            TrafficStatsIncoming = new TrafficStats();
            TrafficStatsOutgoing = new TrafficStats();
            TrafficStatsGameLevel = new TrafficStatsGameLevel();
            _statsElapsed = 0;
            _statsSince = Now;
        }

        private static double Now => Time.unscaledTime;

        public static bool RegisterType(Type customType, byte code, SerializeMethod serializeMethod, DeserializeMethod constructor)
        {
            if (_customTypes.ContainsKey(customType)) return false;
            foreach (var entry in _customTypes.Values) if (entry.code == code) return false;
            _customTypes[customType] = (code, serializeMethod, constructor);
            return true;
        }

        internal static void ClearTypes() => _customTypes.Clear();

        /// <summary>Counts a message sent (outgoing) or dispatched (incoming) when stats are enabled.</summary>
        internal void Count(bool outgoing, object content)
        {
            if (!_statsEnabled) return;
            // Adds an estimated size for each message, not the bytes of real packets that Photon's
            // stats count.
            int bytes = 12 + SizeOf(content);
            TrafficStats stats = outgoing ? TrafficStatsOutgoing : TrafficStatsIncoming;
            stats.TotalPacketCount++;
            stats.TotalPacketBytes += bytes;
            if (outgoing)
            {
                TrafficStatsGameLevel.TotalOutgoingMessageCount++;
                TrafficStatsGameLevel.TotalOutgoingByteCount += bytes;
            }
            else
            {
                TrafficStatsGameLevel.TotalIncomingMessageCount++;
            }
        }

        /// <summary>Rough size of a value as Photon would write it (custom types through their registered serializer).</summary>
        private static int SizeOf(object value)
        {
            switch (value)
            {
                case null: return 1;
                case bool _: case byte _: return 2;
                case short _: return 3;
                case int _: case float _: return 5;
                case long _: case double _: return 9;
                case string s: return 3 + s.Length;
                case byte[] b: return 5 + b.Length;
                case Vector3 _: return 13;
                case Quaternion _: return 17;
                case object[] array:
                    int size = 3;
                    foreach (object item in array) size += SizeOf(item);
                    return size;
                case System.Collections.IDictionary dictionary:
                    int total = 3;
                    foreach (System.Collections.DictionaryEntry e in dictionary) total += SizeOf(e.Key) + SizeOf(e.Value);
                    return total;
            }
            return _customTypes.TryGetValue(value.GetType(), out var custom) ? 4 + custom.serialize(value).Length : 8;
        }
    }
}
