// Host: the core of the menu scene: the canvas, MainMenu with its four panels, the version and level texts, and
// the buttons that switch panels, pick the level and start a match.
using UnityEngine;

public static partial class Scenes
{
    static partial void MenuCore(Menu menu)
    {
        menu.Canvas = Add<Canvas>("Canvas").transform;
        menu.MainMenu = Add<MainMenu>("MainMenu", menu.Canvas);
        global::MainMenu mainMenu = menu.MainMenu;
        menu.Title = Obj("TitleMenu", menu.Canvas);
        menu.Store = Obj("StoreMenu", menu.Canvas, false);
        menu.Pause = Obj("PauseMenu", menu.Canvas, false);
        menu.Multiplayer = Obj("MultiplayerMenu", menu.Canvas, false);

        mainMenu.Set("_gameVersion", Label("Version", menu.Canvas))
            .Set("_titleMenu", menu.Title)
            .Set("_storeMenu", menu.Store)
            .Set("_pauseMenu", menu.Pause)
            .Set("_multiplayerMenu", menu.Multiplayer)
            .Set("_selectedLevelText", Label("SelectedLevel", menu.Title.transform))
            .Set("_levelPowerText", Label("LevelPower", menu.Title.transform));

        // Title: play, previous/next level, and the buttons to the other panels; each panel has a back button.
        Button("PlayButton", menu.Title.transform, mainMenu.Play);
        Button("PreviousLevelButton", menu.Title.transform, () => mainMenu.SwitchLevel(false));
        Button("NextLevelButton", menu.Title.transform, () => mainMenu.SwitchLevel(true));
        Button("StoreButton", menu.Title.transform, () => mainMenu.OpenMenu((int)global::MainMenu.menuType.Store));
        Button("PauseButton", menu.Title.transform, () => mainMenu.OpenMenu((int)global::MainMenu.menuType.Pause));
        Button("MultiplayerButton", menu.Title.transform, () => mainMenu.OpenMenu((int)global::MainMenu.menuType.Multiplayer));
        foreach (GameObject panel in new[] { menu.Store, menu.Pause, menu.Multiplayer })
        {
            Button("BackButton", panel.transform, () => mainMenu.OpenMenu((int)global::MainMenu.menuType.Title));
        }
    }
}
