using CyviRa.Settings;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Jobs 11 and 13 in the play scene: experience, level-up rewards and the doubled rewards.</summary>
public class RewardsTests : GameTest
{
    private static ShopSettings Shop => EasySettingsProvider<ShopSettings>.Instance;

    /// <summary>Plays level 1 and wins it, as when the crewmates' tasks are all done.</summary>
    private static void WinMatch()
    {
        LevelManager.SelectedLevel = 1;
        SceneManager.LoadScene(Scenes.Game);
        Assert.True(Engine.RunUntil(() => LevelManager.Instance.Player, 5f));
        LevelManager.Instance.SendWinnersEvent(NetworkManager.Instance.LocalPlayer.Type);
        Assert.True(Engine.RunUntil(() => LevelManager.Instance.GameOver, 1f));
    }

    [Fact] // Job 13
    public void WinLevelsUpPaysAndDoublesRewardsAndKeepsLevel()
    {
        Shop.SavePlayerExp(90);
        WinMatch();
        Assert.True(Engine.RunUntil(() => Text("ExpLevel") == "2", 3f));
        Assert.Equal("25", Text("EarnedExp"));
        int reward = int.Parse(Text("RewardAmount"));
        int money = Shop.LoadPlayerMoney();
        Assert.Equal(EasySettingsProvider<LevelsSettings>.Instance.GetLevelReward(1) + reward, money);

        Click("DoubleRewards");
        Assert.Equal(money + reward, Shop.LoadPlayerMoney());
        Assert.False(GameObject.Find("DoubleRewards"));
        Assert.Single(Object.FindObjectsOfType<ExpPopupReward>()); // the row is rebuilt, not shown twice

        Restart();
        SceneManager.LoadScene(Scenes.Game);
        Engine.Step();
        Assert.Equal("Level:2", Text("PlayerLevel"));
        Assert.Equal(115, Shop.PlayerExpPath.Value);
    }

    [Fact] // Job 11, double level reward: only a watched ad pays
    public void WatchedAdDoublesLevelReward()
    {
        WinMatch();
        int money = Shop.LoadPlayerMoney();
        Click("DoubleReward");
        Assert.Equal(money, Shop.LoadPlayerMoney());

        Advertisement.NextResult = ShowResult.Finished;
        Click("DoubleReward");
        Assert.Equal(money + EasySettingsProvider<LevelsSettings>.Instance.GetLevelReward(1), Shop.LoadPlayerMoney());
    }
}
