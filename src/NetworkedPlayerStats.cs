/*
 * Gives one participant, addressed by a byte id, a single set of hidden, dead and score accessors,
 * whether it is a real player or a bot. Real players go through PlayerSyncStats, with the Photon
 * player looked up by actor number on every access. Bots keep a BotStats entry inside the room's
 * bot stats dictionary in RoomSettings. Update publishes changes: the player's stats for a real
 * player, or the whole room property table for a bot.
 */
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using ExitGames.Client.Photon;

public class NetworkedPlayerStats
{
    private byte _id;
    private Player _player;
    private bool _bot;

    public NetworkedPlayerStats(byte id,bool bot)
    {
        _id = id;
        _bot = bot;
        if(!_bot)
            PlayerSyncStats.GeneratePlayerStats(Player);
        else
        {
            // Dictionary.Add throws if this id already has an entry. Set stores the updated
            // dictionary only on the master or in pre-settings mode.
            var temp = NetworkManager.Instance.RoomSettings.BotStats.Get();
            temp.Add(_id, new BotStats());
            NetworkManager.Instance.RoomSettings.BotStats.Set(temp);
        }
    }

    private Player Player
    {
        get
        {
            return PhotonNetwork.CurrentRoom.GetPlayer(_id);
        }
    }
    private BotStats Bot
    {
        get
        {
            return (BotStats)NetworkManager.Instance.RoomSettings.BotStats.Get()[_id];
        }
    }

    public void SetHiden(bool value)
    {
        if (_bot) { Bot.Hiden=value; return; }
        PlayerSyncStats.SetHiden(Player, value);
    }
    public bool GetHiden()
    {
        if (_bot) return Bot.Hiden;
       return PlayerSyncStats.GetHiden(Player);
    }

    public void SetDead(bool value)
    {
        if (_bot) { Bot.Dead = value; return; }
        PlayerSyncStats.SetDead(Player, value);
    }
    public bool GetDead()
    {
        if (_bot) return Bot.Dead;
        return PlayerSyncStats.GetDead(Player);
    }

    public void SetScore(byte value)
    {
        if (_bot) { Bot.Score = value; return; }
        PlayerSyncStats.SetScore(Player, value);
    }
    public void AddScore()
    {
        if (_bot) { Bot.Score ++; return; }
        PlayerSyncStats.AddScore(Player);
    }
    public byte GetScore()
    {
        if (_bot) return Bot.Score;
        return PlayerSyncStats.GetScore(Player);
    }
    
    public bool Update()
    {
        if (_bot)
        {
            return NetworkManager.Instance.RoomSettings.SaveSettings();
        }
        else
        {
            return PlayerSyncStats.Update(Player);
        }
    }

}
