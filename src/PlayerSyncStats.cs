/*
 * Reads and writes a player's hidden, dead and score values in Photon custom properties under the
 * short keys Hi, De and Sc. The setters change only the local table, and Update sends the whole
 * table to the room. The getters cast directly, so GeneratePlayerStats must create the keys first.
 */
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;

public static class PlayerSyncStats
{
    public static Hashtable GeneratePlayerStats()
    {
        Hashtable hash = new Hashtable();
        //can avoid floats using bytes
        hash.Add("Hi", false);
        hash.Add("De", false);
        hash.Add("Sc", (byte)0);

        return hash;
    }

    public static void GeneratePlayerStats(Player player)
    {
        player.SetCustomProperties(GeneratePlayerStats());
    }

    public static void SetHiden(Player player, bool val)
    {
        player.CustomProperties["Hi"] = val;
    }

    public static bool GetHiden(Player player)
    {
        return (bool)player.CustomProperties["Hi"];
    }

    public static void SetDead(Player player, bool val)
    {
        player.CustomProperties["De"] = val;
    }

    public static bool GetDead(Player player)
    {
        return (bool)player.CustomProperties["De"];

    }

    public static void SetScore(Player player, byte val)
    {
        player.CustomProperties["Sc"] = val;
    }

    public static byte AddScore(Player player)
    {
        byte val = GetScore(player);
        // A byte at 255 wraps to 0 here, because C# arithmetic is unchecked by default.
        val++;
        player.CustomProperties["Sc"] = val;
        return val;
    }

    public static byte GetScore(Player player)
    {
        return (byte)player.CustomProperties["Sc"];
    }

    public static bool Update(Player player)
    {
        // Sends all current properties, not just the ones that changed.
        return player.SetCustomProperties(player.CustomProperties);
    }

    public static void Reset(Player player)
    {
        GeneratePlayerStats(player);
    }
}
