/*
 * Connects a separate Photon LoadBalancingClient to find the best region. Connect registers this
 * component for the client's callbacks and connects with the project's app settings, and Update
 * pumps the client each frame so those callbacks fire. Reaching the master server switches the
 * client to the name server, the region list received there is pinged, and the best region's code
 * goes to OnRegionsPinged.
 */
using ExitGames.Client.Photon;

using Photon.Pun;
using Photon.Realtime;

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BalancingManager : MonoBehaviourPunCallbacks
{
    private LoadBalancingClient _balancingClient = new LoadBalancingClient(ConnectionProtocol.Udp);
    public LoadBalancingClient BalancingClient => _balancingClient;

    private bool _connectedToNameServer;
    private bool _regionsReady;
    public bool RegionsReady => _regionsReady;

    public d_regionsPinged OnRegionsPinged;
    public delegate void d_regionsPinged(string bestRegion);

    public void Connect()
    {
        // Once the name server step has begun, further calls do nothing.
        if(_connectedToNameServer)
            return;

        Debug.Log("Connecting balancing client");

        _balancingClient.AddCallbackTarget(this);
        if (!_balancingClient.ConnectUsingSettings(PhotonNetwork.PhotonServerSettings.AppSettings))
        {
            Debug.LogError("Cannot connect balancing client");
        }
    }

    public override void OnConnectedToMaster()
    {
        // Skips the ping step if the name server connection was already requested, or if this is
        // PhotonNetwork's own OnConnectedToMaster (e.g. offline mode) before this client connects.
        if (_connectedToNameServer == false && _balancingClient.IsConnected)
        {
            Debug.Log("Balancing Connected to Master! " + PhotonNetwork.ServerAddress);

            StartCoroutine(pingRegions());
        }
    }
    private IEnumerator pingRegions()
    {
        // Set before the switch so that any later OnConnectedToMaster skips this step.
        _connectedToNameServer = true;

        _balancingClient.ConnectToNameServer();

        yield return null;
    }

    private void OnPingRegions(RegionHandler regionHandler)
    {
        _regionsReady = true;

        OnRegionsPinged?.Invoke(regionHandler.BestRegion.Code);
    }

    public override void OnRegionListReceived(RegionHandler regionHandler)
    {
        regionHandler.PingMinimumOfRegions(OnPingRegions, string.Empty);
    }

    private void Update()
    {
        // Without this per-frame call the client sends and receives nothing, and none of the
        // callbacks here run.
        _balancingClient.Service();
    }

    private void OnDestroy()
    {
        _balancingClient.RemoveCallbackTarget(this);
        _balancingClient.Disconnect();
    }
}
