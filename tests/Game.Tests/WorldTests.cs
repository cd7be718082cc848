/*
 * Runs a level 1 match and checks the play scene's world objects, namely hinged and sliding doors,
 * the vent's push on a crate, the crate's blob shadow, sabotage fog and the minimap camera, then
 * the debug window's traffic counts, lag simulation and screenshots. StartMatch writes the private
 * _showDebugWindow flag of the main settings first, so the debug window is turned on only for
 * tests that pass true. RenderCounter is added to a camera to count the frames it draws, because
 * the minimap camera stays disabled yet still draws.
 */
using System.IO;
using System.Linq;
using CyviRa.Settings;
using CyviRa.Tools;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Job 34: the play scene's world objects; job 35: the debug window.</summary>
public class WorldTests : GameTest
{
    private static NetworkedPlayer Player => NetworkManager.Instance.LocalPlayer;

    private static void StartMatch(bool debugWindow = false)
    {
        // The flag is written before the load so the new scene sees it.
        EasySettingsProvider<MainSettings>.Instance.Set("_showDebugWindow", debugWindow);
        LevelManager.SelectedLevel = 1;
        SceneManager.LoadScene(Scenes.Game);
        Assert.True(Engine.RunUntil(() => Player, 2f));
    }

    // Counts the frames a camera draws.
    private class RenderCounter : MonoBehaviour
    {
        public int Renders;

        /// <summary>
        /// Unity calls OnPostRender on a camera's components after each frame that camera draws.
        /// </summary>
        private void OnPostRender() => Renders++;
    }

    [Fact] // Job 34: doors
    public void DoorsOpenWhileSomeoneStandsInTheDoorwayAndCloseAfter()
    {
        StartMatch();
        Door door = Object.FindObjectOfType<Door>();
        SlidingDoor sliding = Object.FindObjectOfType<SlidingDoor>();
        Transform pivot = door.transform.Find("Pivot"), slidingPivot = sliding.transform.Find("Pivot");
        Vector3 start = Player.transform.position;

        // One unit to the right of the door is in its doorway; after 1.5 seconds the hinged pivot
        // has swung to 160 degrees, give or take 0.2, while the sliding door stays shut.
        Player.SetPosition(door.transform.position + Vector3.right);
        Engine.RunSeconds(1.5f);
        Assert.Equal(160f, pivot.localEulerAngles.y, 0.2f);
        Assert.Equal(Vector3.zero, slidingPivot.localPosition);

        Player.SetPosition(sliding.transform.position + Vector3.right);
        Engine.RunSeconds(1.5f);
        // Moving to the sliding door lets the hinged one swing back to 0 and lifts the sliding
        // pivot by 2.5.
        Assert.Equal(0f, pivot.localEulerAngles.y, 0.2f);
        Assert.Equal(new Vector3(0f, 2.5f, 0f), slidingPivot.localPosition);

        // Leaving halfway turns the door back from where it is.
        Player.SetPosition(start);
        Engine.RunSeconds(0.5f);
        // Half a second after leaving, the pivot lies between 0.5 and 2, neither snapped shut nor
        // still fully open; a second later it is closed.
        Assert.InRange(slidingPivot.localPosition.y, 0.5f, 2f);
        Engine.RunSeconds(1f);
        Assert.Equal(Vector3.zero, slidingPivot.localPosition);
    }

    [Fact] // Job 34: force field, blob shadow, fog, camera renderer
    public void VentBlowsTheCrateFogFollowsSabotageMinimapCameraDrawsSlowly()
    {
        StartMatch();
        Rigidbody crate = GameObject.Find("Crate").GetComponent<Rigidbody>();
        Transform vent = GameObject.Find("AirVent").transform, shadow = crate.transform.Find("Shadow");
        Camera minimap = Object.FindObjectOfType<CameraRenderer>().GetComponent<Camera>();
        var counter = minimap.gameObject.AddComponent<RenderCounter>();
        Color calm = RenderSettings.fogColor;

        Engine.RunSeconds(1f);
        // After one second the vent has pushed the crate more than 3.5 units away.
        Assert.True(Vector3.Distance(crate.position, vent.position) > 3.5f);
        // The shadow stays at height 0.1 under the crate, its x and z within 0.2 of the crate's.
        Assert.Equal(0.1f, shadow.position.y, 0.001f);
        Assert.True(Vector3.Distance(new Vector3(crate.position.x, 0.1f, crate.position.z), shadow.position) < 0.2f);
        Assert.False(minimap.enabled);
        // The minimap camera is disabled yet draws 8 to 11 times in that second.
        Assert.InRange(counter.Renders, 8, 11);

        TasksManager.Instance.LockTasks(true, 0); // as a sabotage of challenge task 0 does
        Assert.Equal(FogMode.Linear, RenderSettings.fogMode);
        // Locking tasks switches to linear, dark red fog; unlocking brings back the colour read
        // before.
        Assert.Equal(new Color(0.5f, 0f, 0f, 1f), RenderSettings.fogColor);
        TasksManager.Instance.LockTasks(false);
        Assert.Equal(calm, RenderSettings.fogColor);
    }

    [Fact] // Job 35
    public void DebugWindowShowsTrafficSimulatesLagAndTakesScreenshots()
    {
        StartMatch(true);
        DebugWindow debug = Object.FindObjectOfType<DebugWindow>();
        GameObject window = debug.transform.Find("Window").gameObject;
        Assert.False(window.activeSelf);

        // Both keys are pressed in the same frame; afterwards the window is open and its toggler
        // hidden.
        Input.PressKey(KeyCode.F2);
        Input.PressKey(KeyCode.F3);
        Engine.Step();
        Assert.True(window.activeSelf);
        Assert.False(debug.transform.Find("Toggler").gameObject.activeSelf);
        Engine.Step();
        // One reliable event sent to all receivers, the sender included, counts once out and once
        // in.
        PhotonNetwork.RaiseEvent(1, null, new RaiseEventOptions { Receivers = ReceiverGroup.All }, SendOptions.SendReliable);
        Engine.RunSeconds(1.5f);
        TextMeshProUGUI stats = GameObject.Find("TotalMessages").GetComponent<TextMeshProUGUI>();
        // Two messages over the one elapsed second give an average of 2 per second.
        Assert.Equal("Out    1 | In    1 | Sum    2 | Avr 2/s", stats.text);
        Assert.Equal("1sec", GameObject.Find("ElapsedTime").GetComponent<TextMeshProUGUI>().text);
        Engine.Click(GameObject.Find("ResetStats"));
        Engine.Step();
        // After the reset the counts read 0; only the start of the line is checked.
        Assert.StartsWith("Out    0 | In    0 | Sum    0", stats.text);

        Input.PressKey(KeyCode.F4);
        Engine.Step();
        // 120.6 on the lag slider becomes 120 ms of incoming and outgoing lag, the fraction
        // dropped, and simulation is switched on.
        GameObject.Find("Lag").GetComponent<Slider>().value = 120.6f;
        Engine.Step();
        var peer = PhotonNetwork.NetworkingClient.LoadBalancingPeer;
        Assert.True(peer.IsSimulationEnabled);
        Assert.Equal(120, peer.NetworkSimulationSettings.IncomingLag);
        Assert.Equal(120, peer.NetworkSimulationSettings.OutgoingLag);

        Input.PressKey(KeyCode.Tab);
        Engine.Step();
        // After Tab a Screenshots folder exists under the data path.
        Assert.True(Directory.Exists(Path.Combine(Application.dataPath, "Screenshots")));
    }

    [Fact] // Job 35: a screenshot without the UI
    public void ScreenshotWithoutUiHidesTheShownCanvasesUntilTaken()
    {
        StartMatch(true);
        Engine.Step();
        // The test disables the first shown canvas itself, so that it stands for a canvas that was
        // already hidden.
        Canvas[] canvases = Object.FindObjectsOfType<Canvas>().Where(c => c.enabled).ToArray();
        canvases[0].enabled = false;

        Input.PressKey(KeyCode.F1);
        Engine.Step();
        // F1 hides every shown canvas; they stay hidden through the frame Tab is pressed and
        // return one frame later, except the canvas hidden beforehand, which must stay off.
        Assert.All(canvases, c => Assert.False(c.enabled));
        Input.PressKey(KeyCode.Tab);
        Engine.Step();
        Assert.All(canvases, c => Assert.False(c.enabled));
        Engine.Step();
        Assert.False(canvases[0].enabled);
        Assert.All(canvases.Skip(1), c => Assert.True(c.enabled));
    }
}
