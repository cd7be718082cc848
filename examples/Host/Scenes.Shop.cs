// Host example, shop area: the store panel of the menu (colours, hats, coins, free-coins ad, skin preview) and
// the rewards of the play scene (experience popup, player level, double reward by ad), as the scenes hold them.
using CyviRa.Settings;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Builds the menu's store: one skin preview shared by both shops, a colour shop and a hat shop
    /// that each get a hidden item template, a coin label that hat purchases refresh, and a
    /// free-coins button.
    /// </summary>
    static partial void MenuShop(Menu menu)
    {
        Transform store = menu.Store.transform;
        // The menu makes its own AdsManager object here, and the play scene makes another in
        // PlayRewards.
        Obj("AdsManager").AddComponent<AdsManager>();

        // The coin balance, shown over every panel; refreshed after a purchase.
        var progress = Add<PlayerProgressUI>("PlayerProgress", menu.Canvas);
        progress.Set("_moneyText", Label("Coins", progress.transform));

        // Built before the shops because both take this same PlayerSkinner as _preview, so colour
        // and hat choices show on one avatar.
        var preview = BuildSkinPreview(store);

        var colors = Add<ColorsShop>("ColorsShop", store);
        // The template lives under an Items child of the shop and comes back inactive from
        // ShopItemTemplate.
        var colorItem = ShopItemTemplate<ColorShopItem>(Obj("Items", colors.transform).transform);
        colors.Set("_itemTemplate", colorItem).Set("_preview", preview);

        var hats = Add<HatsShop>("HatsShop", store);
        var hatItem = ShopItemTemplate<HatShopItem>(Obj("Items", hats.transform).transform);
        var locked = Obj("Locked", hatItem.transform);
        // The price label sits inside the Locked object, so turning Locked off hides the price as
        // well.
        hatItem.Set("_lockedIndicator", locked).Set("_priceText", Label("Price", locked.transform));
        // Only the failed-purchase listener below turns this on; this method never turns it off.
        var notEnoughCoins = Obj("NotEnoughCoins", hats.transform, false);
        // Buy calls PurchaseSelected directly, and its outcome comes back through the two events
        // wired below: success refreshes the coin label, failure shows NotEnoughCoins. Each Get
        // result is cast to UnityEvent, so the field must hold one or the cast throws.
        hats.Set("_itemTemplate", hatItem).Set("_preview", preview)
            .Set("_purchaseButton", Button("Buy", hats.transform, hats.PurchaseSelected).gameObject);
        ((UnityEngine.Events.UnityEvent)hats.Get("_onPurchase")).AddListener(progress.Refresh);
        ((UnityEngine.Events.UnityEvent)hats.Get("_onPurchaseFailed")).AddListener(() => notEnoughCoins.SetActive(true));

        // No click action is passed to Button here, unlike Buy; what the button does is left to
        // the FreeMoneyAdsButton added to it.
        Button("FreeCoins", store).gameObject.AddComponent<FreeMoneyAdsButton>();
    }

    /// <summary>
    /// Builds the play scene's reward UI: a player level label, a double-reward button on the
    /// single-player win panel, and the experience popup with one reward entry as its template.
    /// </summary>
    static partial void PlayRewards(Play play)
    {
        Obj("AdsManager").AddComponent<AdsManager>();
        // The lobby stops here with only the AdsManager, since everything below is for levels.
        if (play.IsLobby) return;

        var level = Label("PlayerLevel", play.Canvas);
        level.gameObject.AddComponent<ShowPlayerLevel>().Set("LevelText", level);

        // Single-player win panel: the level reward again for a watched ad.
        if (play.LevelManager && play.LevelManager.EndGame && play.LevelManager.EndGame.Get("_winPanel") is GameObject winPanel)
        {
            // Reached only when LevelManager and EndGame both exist (Unity's bool test is also
            // false for destroyed objects) and _winPanel holds a GameObject. AdsManager.Instance
            // is read only when the button is clicked, by which time the AdsManager made above
            // exists.
            Button("DoubleReward", winPanel.transform, () => AdsManager.Instance.ShowRewardAds(AdsManager.reward.DoubleReward));
        }

        var popup = Add<ExpPopup>("ExpPopup", play.Canvas);
        var container = Obj("Container", popup.transform);
        var rewards = Obj("Rewards", container.transform).transform;
        // This single reward entry is the popup's _itemRewardTemplate, kept under the Rewards
        // object inside the container.
        var reward = Add<ExpPopupReward>("Reward", rewards);
        // Its icon is an Image on the reward object itself, and its amount is a label beneath it.
        reward.Set("_icon", reward.gameObject.AddComponent<Image>()).Set("_amount", Label("RewardAmount", reward.transform));
        // The listener at the end hides this button once the popup raises _onDoubleRewards.
        var doubleRewards = Button("DoubleRewards", container.transform, popup.RequestDoubleRewards);
        popup.Set("_container", container)
            .Set("_previousLevelExp", Label("PreviousLevelExp", container.transform))
            .Set("_nextLevelExp", Label("NextLevelExp", container.transform))
            .Set("_earnedExp", Label("EarnedExp", container.transform))
            .Set("_expSlider", Slider("ExpSlider", container.transform))
            .Set("_rewardIcon", Add<Image>("RewardIcon", container.transform))
            .Set("_levelText", Label("ExpLevel", container.transform))
            .Set("_itemRewardTemplate", reward);
        ((UnityEngine.Events.UnityEvent)popup.Get("_onDoubleRewards")).AddListener(() => doubleRewards.gameObject.SetActive(false));
    }

    /// <summary>
    /// Makes a button named after T (for example ColorShopItem) with an Icon image child, and
    /// returns the T added to it with _icon set. The button stays inactive, so the template itself
    /// is not shown.
    /// </summary>
    private static T ShopItemTemplate<T>(Transform parent) where T : ShopItem
    {
        var button = Button(typeof(T).Name, parent);
        button.gameObject.SetActive(false);
        return button.gameObject.AddComponent<T>().Set("_icon", Add<Image>("Icon", button.transform));
    }

    /// <summary>
    /// The avatar in the store: body coloured by PlayerSkinner, one object per hat, a backpack coloured through
    /// PlayerSkinEvent → MaterialTweaker, and a glow pulsing through LifetimeEvent → GradientEvent → MaterialTweaker.
    /// </summary>
    private static PlayerSkinner BuildSkinPreview(Transform parent)
    {
        var skinner = Add<PlayerSkinner>("PlayerPreview", parent);
        skinner.AddCameraEvents = false;
        // Hats are built from ShopSettings.Hats in the same order, so _hats[i] is the object for
        // Hats[i].
        var hats = new GameObject[EasySettingsProvider<ShopSettings>.Instance.Hats.Length];
        for (int i = 0; i < hats.Length; i++)
        {
            // Each hat object is named after its settings entry and gets its own renderer.
            hats[i] = Obj(EasySettingsProvider<ShopSettings>.Instance.Hats[i].Name, skinner.transform, false);
            Renderer(hats[i].transform);
        }
        // Only the body renderer goes into _renderers; the hats, backpack and glow are not in it.
        skinner.Set("_renderers", new Renderer[] { Renderer(Obj("Body", skinner.transform).transform) }).Set("_hats", hats);

        var backpack = Obj("Backpack", skinner.transform);
        Renderer(backpack.transform);
        var tweaker = backpack.AddComponent<MaterialTweaker>();
        var skinEvent = backpack.AddComponent<PlayerSkinEvent>();
        ((PlayerSkinEvent.ColorEvent)skinEvent.Get("_onColor")).AddListener(tweaker.SetColor);

        var glow = Obj("Glow", skinner.transform);
        Renderer(glow.transform);
        var glowTweaker = glow.AddComponent<MaterialTweaker>();
        var gradientKeys = new Gradient();
        // Black at 0 to yellow at 1, with alpha 1 throughout, so only the colour changes along the
        // gradient.
        gradientKeys.SetKeys(new[] { new GradientColorKey(Color.black, 0f), new GradientColorKey(Color.yellow, 1f) }, new[] { new GradientAlphaKey(1f, 0f) });
        var gradient = glow.AddComponent<GradientEvent>().Set("_gradient", gradientKeys);
        ((PlayerSkinEvent.ColorEvent)gradient.Get("_event")).AddListener(glowTweaker.SetColor);
        // Starts by itself through _autoStart, with a linear curve from 0 to 1.
        var lifetime = glow.AddComponent<LifetimeEvent>()
            .Set("_autoStart", true).Set("_lifetimeCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
        ((CustomUnityEvents.floatEvent)lifetime.Get("_event")).AddListener(gradient.Trigger);
        return skinner;
    }

    /// <summary>
    /// Gives the object a MeshRenderer with a new material of its own, named after the object, so
    /// the body, hats, backpack and glow never share one material.
    /// </summary>
    private static Renderer Renderer(Transform target)
    {
        var renderer = target.gameObject.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = new Material { name = target.name };
        return renderer;
    }
}
