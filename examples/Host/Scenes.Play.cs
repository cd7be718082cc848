// Host: the core of the play and lobby scenes: LevelManager with its spawn points, patrol points and end panels,
// the floor, input, music, camera, update manager, minimap and pause menu.
using CyviRa.Tools;
using Opsive.UltimateCharacterController.Camera;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void PlayCore(Play play)
    {
        play.LevelManager = Add<LevelManager>("LevelManager");
        play.Level = Obj("Level").transform;
        play.Canvas = Add<Canvas>("Canvas").transform;

        // A 60 x 60 floor with its top at y = 0; crewmates start at the west side, impostors at the east.
        var floor = Add<BoxCollider>("Floor", play.Level);
        floor.center = new Vector3(0f, -0.5f, 0f);
        floor.size = new Vector3(60f, 1f, 60f);
        Transform[] crewmatePoints = Points("CrewmateSpawn", play.Level, new Vector3(-20f, 0f, -6f), new Vector3(0f, 0f, 3f), 5);
        Transform[] impostorPoints = Points("ImpostorSpawn", play.Level, new Vector3(20f, 0f, -6f), new Vector3(0f, 0f, 3f), 5);
        var aiSpawner = Add<AiSpawner>("AiSpawner", play.Level);
        aiSpawner.Set("_patrolPoints", Points("PatrolPoint", aiSpawner.transform, new Vector3(-20f, 0f, -20f), new Vector3(10f, 0f, 10f), 5));

        var endGame = Add<EndGame>("EndGame", play.Canvas);
        endGame.Set("_winPanel", Obj("WinPanel", endGame.transform, false))
            .Set("_losePanel", Obj("LosePanel", endGame.transform, false));

        var playerIcon = Add<bl_MiniMapItem>("PlayerMinimapIcon", play.Level);
        play.LevelManager.Set("_crewmateSpawnPoints", crewmatePoints)
            .Set("_impostorSpawnPoints", impostorPoints)
            .Set("_aiSpawner", aiSpawner)
            .Set("_endGame", endGame)
            .Set("_playerMinimapIcon", playerIcon);
        if (play.IsLobby) play.LevelManager.Set("_gameMode", LevelManager.gameMode.Lobby);

        Add<InputManager>("InputManager");
        Music(null);
        Add<UpdateManager>("UpdateManager");
        var camera = Add<Camera>("Main Camera");
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0f, 20f, -20f);
        camera.gameObject.AddComponent<CameraController>();

        // The minimap: small until E opens the full-screen one (its canvas).
        var minimap = Add<MiniMapManager>("MiniMap", play.Canvas);
        var map = Add<bl_MiniMap>("Map", minimap.transform);
        map.gameObject.AddComponent<Canvas>();

        // Pause: the pause button opens the panel; resume, main menu and restart (single-player only) in it.
        var pauseMenu = Add<PauseMenu>("PauseMenu", play.Canvas);
        GameObject panel = Obj("PausePanel", pauseMenu.transform, false);
        Button("PauseButton", pauseMenu.transform, () => pauseMenu.Pause(true));
        Button("ResumeButton", panel.transform, () => pauseMenu.Pause(false));
        Button("MainMenuButton", panel.transform, pauseMenu.MainMenu);
        var restart = Button("RestartButton", panel.transform, pauseMenu.Restart);
        pauseMenu.Set("_campaingOnlyButtons", new[] { restart.gameObject });
        ((PauseMenu.boolEvent)pauseMenu.Get("_onPause")).AddListener(panel.SetActive);
    }

    private static Transform[] Points(string name, Transform parent, Vector3 start, Vector3 step, int count)
    {
        var points = new Transform[count];
        for (int i = 0; i < count; i++)
        {
            points[i] = Obj(name + i, parent).transform;
            points[i].position = start + step * i;
        }
        return points;
    }
}
