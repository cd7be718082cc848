/*
 * Builds one shop entry per configured player color from a template, marks the saved color as
 * selected, and saves a newly chosen color.
 */
using UnityEngine;
using CyviRa.Settings;

public class ColorsShop : BaseShop {
    private static ColorsShop _instance;
    public static ColorsShop Instance { get => _instance; }

    protected override void Awake() {
        base.Awake();
        // The most recently awakened shop becomes the shared instance.
        _instance = this;
    }

    protected override void Setup() {
        var playerColor = EasySettingsProvider<ShopSettings>.Instance.LoadPlayerColor();
        var template = _itemTemplate;
        var itemsRoot = template.transform.parent;
        // Enabled while cloning so the copies start active; hidden again afterwards.
        template.gameObject.SetActive(true);
        for (int i = 0; i < EasySettingsProvider<MainSettings>.Instance.PlayerColors.Length; i++) {
            var colorShop = Instantiate(template, itemsRoot) as ColorShopItem;
            colorShop.Setup(i, playerColor == i);
        }
        template.gameObject.SetActive(false);
    }

    public override void SelectItem(int id) {
        // Saves the chosen color index before the base selection logic runs.
        EasySettingsProvider<ShopSettings>.Instance.SavePlayerColor(id);
        base.SelectItem(id);
    }
}
