using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;
using Xunit;

/// <summary>Movement sync between clients: the one local client plays both sides through the Photon stand-in.</summary>
public class SyncTests : GameTest
{
    [Fact] // Job 22
    public void RemoteCopy_FollowsTheMovementEvents_SnapsOnEvent12_AndTheOwnerIsKeptAboveTheLevel()
    {
        EnterLobby();
        NetworkedPlayer local = NetworkManager.Instance.LocalPlayer;
        PhotonNetwork.AddRemotePlayer(2);
        var copy = PhotonNetwork.InstantiateAs(2, "Player", Vector3.zero, Quaternion.identity, new object[] { (byte)0, (byte)0, false })
            .GetComponent<NetworkedPlayer>();
        Engine.Step(2);
        Vector3 start = local.transform.position;

        // The local player walks; the test plays player 2's client: what the local client sends to it comes back
        // as player 2's own movement, for its copy.
        Input.SetKey(KeyCode.W, true);
        Relay(copy, 50);
        Input.SetKey(KeyCode.W, false);
        Assert.True(Vector3.Distance(start, local.transform.position) > 3f);
        Relay(copy, 250); // a near player is sent to every 4 s in the lobby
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
    }

    private static void Relay(NetworkedPlayer copy, int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            PhotonNetwork.RaisedEvents.Clear();
            Engine.Step();
            foreach (EventData sent in PhotonNetwork.RaisedEvents.Where(e => e.Code == 9))
            {
                var data = (object[])((object[])sent.CustomData).Clone();
                data[0] = copy.Id;
                PhotonNetwork.DeliverEvent(9, data, 2);
            }
        }
    }
}
