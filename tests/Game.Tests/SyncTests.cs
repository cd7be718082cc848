using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;
using Xunit;

/// <summary>Movement sync between clients: the one local client plays both sides through the Photon stand-in.</summary>
public class SyncTests : GameTest
{
    [Fact] // Jobs 21 and 22
    public void RemoteCopy_StaysWhereItsOwnerSpawned_FollowsTheMovementEvents_SnapsOnEvent12_AndTheOwnerIsKeptAboveTheLevel_FarOutToo()
    {
        EnterLobby();
        NetworkedPlayer local = NetworkManager.Instance.LocalPlayer;
        Vector3 start = local.transform.position;
        PhotonNetwork.AddRemotePlayer(2);
        // The test plays player 2's client: the local player's copy there is made where it spawned, and what the
        // local client sends to it (its position a frame after spawn, then its movement) comes back as player 2's
        // own events, for its copy.
        var copy = PhotonNetwork.InstantiateAs(2, "Player", start, Quaternion.identity, new object[] { (byte)0, (byte)0, false })
            .GetComponent<NetworkedPlayer>();
        Relay(copy, 2);
        Assert.Equal(start, copy.transform.position);

        Input.SetKey(KeyCode.W, true);
        Relay(copy, 50);
        Input.SetKey(KeyCode.W, false);
        Assert.True(Vector3.Distance(start, local.transform.position) > 3f);
        Relay(copy, 50); // a near player is sent to often (one 20 m away or more every 4 s in the lobby)
        Assert.True(Vector3.Distance(copy.transform.position, local.transform.position) < 0.05f);

        // A snap from anyone but the copy's owner is ignored; the owner's puts it there at once.
        var spot = new Vector3(3f, 0f, -4f);
        PhotonNetwork.DeliverEvent(12, new object[] { copy.Id, spot, 90f, PhotonNetwork.Time }, 3);
        Engine.Step();
        Assert.NotEqual(spot, copy.transform.position);
        PhotonNetwork.DeliverEvent(12, new object[] { copy.Id, spot, 90f, PhotonNetwork.Time }, 2);
        Engine.Step();
        Assert.Equal(spot, copy.transform.position);
        Assert.Equal(90f, copy.transform.eulerAngles.y, 2);

        // The owner fell through the floor: it is put back on it.
        local.Locomotion.SetPosition(new Vector3(0f, -5f, 0f));
        Engine.Step(2);
        Assert.True(local.transform.position.y > -0.1f);

        // A spot far out, within the world's bounds (to -1000), reaches the copy as it is.
        local.SetPosition(new Vector3(-600f, 0f, -400f));
        Relay(copy, 250); // sent to every 4 s from this far
        Assert.True(Mathf.Abs(copy.transform.position.x + 600f) < 0.05f && Mathf.Abs(copy.transform.position.z + 400f) < 0.05f);
    }

    private static void Relay(NetworkedPlayer copy, int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            foreach (EventData sent in PhotonNetwork.RaisedEvents.Where(e => e.Code == 9 || e.Code == 12))
            {
                var data = (object[])((object[])sent.CustomData).Clone();
                data[0] = copy.Id;
                PhotonNetwork.DeliverEvent(sent.Code, data, 2);
            }
            PhotonNetwork.RaisedEvents.Clear();
            Engine.Step();
        }
    }
}
