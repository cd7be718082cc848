/*
 * Exercises the main menu's store: picking colour and hat items updates the preview model, buying
 * spends saved coins, the free-coins button pays only for a finished ad, and the chosen colour
 * reaches other materials. Each test starts from OpenStore. Persistence is checked by Restart
 * followed by reading ShopSettings through its Load methods. Item finds a shop item by its private
 * _id, so the numbers used here are the items' own ids.
 */
using System.Linq;
using CyviRa.Settings;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Jobs 7 to 12: colours, hats, coins, the free-coins ad and the player's colour on objects.</summary>
public class ShopTests : GameTest
{
    private static ShopSettings Shop => EasySettingsProvider<ShopSettings>.Instance;

    private static void OpenStore()
    {
        SceneManager.LoadScene(Scenes.MainMenu);
        Engine.Step();
        Click("StoreButton");
    }

    private static T Item<T>(int id) where T : ShopItem
    {
        // Single throws unless exactly one item of that type has the id.
        return Object.FindObjectsOfType<T>().Single(i => (int)i.Get("_id") == id);
    }

    private static Color Preview(string part)
    {
        return GameObject.Find(part).GetComponent<Renderer>().material.color;
    }

    private static bool HatShown(int hat)
    {
        // Hat numbers here start at 1 while Hats is indexed from 0, so hat n is Hats[n - 1]; the
        // preview child with that hat's name tells whether it is shown.
        return GameObject.Find("PlayerPreview").transform.Find(Shop.Hats[hat - 1].Name).gameObject.activeSelf;
    }

    private static string Coins => GameObject.Find("Coins").GetComponent<TextMeshProUGUI>().text;

    [Fact] // Job 7
    public void ChosenColourIsPreviewedAndKept()
    {
        OpenStore();
        // There is one colour item for each colour in the main settings.
        Assert.Equal(EasySettingsProvider<MainSettings>.Instance.PlayerColors.Length, Object.FindObjectsOfType<ColorShopItem>().Length);

        Click(Item<ColorShopItem>(2));
        Assert.Equal(EasySettingsProvider<MainSettings>.Instance.PlayerColors[2], Preview("Body"));

        Restart();
        OpenStore();
        Assert.Equal(2, Shop.LoadPlayerColor());
        Assert.Equal(EasySettingsProvider<MainSettings>.Instance.PlayerColors[2], Preview("Body"));
    }

    [Fact] // Job 8
    public void FreeHatIsWornLockedHatOnlyPreviewed()
    {
        OpenStore();
        Click(Item<HatShopItem>(2));
        Assert.True(HatShown(2));

        // Hat 4 is locked: it replaces hat 2 on the preview and brings up the Buy button, yet
        // after a restart the saved hat is still 2.
        Click(Item<HatShopItem>(4));
        Assert.True(HatShown(4));
        Assert.False(HatShown(2));
        Assert.True(GameObject.Find("Buy"));

        Restart();
        OpenStore();
        Assert.Equal(2, Shop.LoadPlayerHat());
        Assert.True(HatShown(2));
    }

    [Fact] // Job 9
    public void BuyingHatSpendsCoinsUnlocksAndWearsIt()
    {
        Shop.SavePlayerMoney(150);
        OpenStore();
        Click(Item<HatShopItem>(3));
        Click("Buy");

        // 150 coins less the price leave 50, so hat 3 costs 100.
        Assert.Equal("50", Coins);
        Assert.True(HatShown(3));
        Assert.False(Item<HatShopItem>(3).transform.Find("Locked").gameObject.activeSelf);
        Assert.False(GameObject.Find("Buy"));

        Restart();
        OpenStore();
        Assert.Equal(50, Shop.LoadPlayerMoney());
        // Unlocked flags are indexed from 0, so index 2 is hat 3.
        Assert.True(Shop.LoadUnlockedHats()[2]);
        Assert.Equal(3, Shop.LoadPlayerHat());
    }

    [Fact] // Job 9, too few coins
    public void TooFewCoinsBuysNothing()
    {
        Shop.SavePlayerMoney(50);
        OpenStore();
        Click(Item<HatShopItem>(3));
        Click("Buy");

        // With 50 coins the purchase fails: a message shows, and the money, the unlocked flag and
        // the saved hat of 0 all stay as they were.
        Assert.True(GameObject.Find("NotEnoughCoins"));
        Assert.Equal(50, Shop.LoadPlayerMoney());
        Assert.False(Shop.LoadUnlockedHats()[2]);
        Assert.Equal(0, Shop.LoadPlayerHat());
    }

    [Fact] // Job 10
    public void SavedCoinsAreShown()
    {
        Shop.SavePlayerMoney(250);
        Restart();
        OpenStore();
        Assert.Equal("250", Coins);
    }

    [Fact] // Job 11
    public void WatchedAdPaysCoinsSkippedAdPaysNothing()
    {
        OpenStore();
        // The first click uses the ad result already set, and no coins are paid; only a Finished
        // result pays 100, which shows at once.
        Click("FreeCoins");
        Assert.Equal(0, Shop.LoadPlayerMoney());

        Advertisement.NextResult = ShowResult.Finished;
        Click("FreeCoins");
        Assert.Equal(100, Shop.LoadPlayerMoney());
        Assert.Equal("100", Coins);
    }

    [Fact] // Job 12
    public void PlayerColourAndGradientReachMaterials()
    {
        OpenStore();
        Click(Item<ColorShopItem>(4));
        Assert.Equal(EasySettingsProvider<MainSettings>.Instance.PlayerColors[4], Preview("Backpack"));

        // After 1.1 seconds of play the Glow material is yellow.
        Engine.RunSeconds(1.1f);
        Assert.Equal(Color.yellow, Preview("Glow"));
    }
}
