/*
 * Runs the hat shop: it builds one item per configured hat plus an extra leading item, handles
 * selection, and buys locked hats with saved money. Item ids are offset by one from hat indexes,
 * so id i+1 stands for Hats[i] and id 0 for the leading item. Selecting an unlocked item saves it
 * as the player's hat, while selecting a locked one shows the purchase button and a preview. A
 * successful purchase deducts the price, unlocks the hat, refreshes every item and selects the new
 * hat.
 */
using UnityEngine;

public class HatsShop : BaseShop
{
    /// <summary>
    /// Set in Awake, so Instance returns the most recently awakened shop.
    /// </summary>
    private static HatsShop _instance;

    [SerializeField]
    private GameObject _purchaseButton;

    [SerializeField]
    private UnityEngine.Events.UnityEvent _onPurchase;

    [SerializeField]
    private UnityEngine.Events.UnityEvent _onPurchaseFailed;

	private HatShopItem[] _items;

    private int _selectedItem;

    public static HatsShop Instance => _instance;

    protected override void Awake()
    {
        base.Awake();
        _instance = this;
        _purchaseButton.SetActive(false);
    }


    private void OnDisable() {
        _purchaseButton.SetActive(false);
    }

    protected override void Setup()
    {
        var selected = CyviRa.Settings.EasySettingsProvider<ShopSettings>.Instance.LoadPlayerHat();
        var parent = _itemTemplate.transform.parent;
        // The template is switched on while cloning so the copies start active, then hidden again
        // below.
        _itemTemplate.gameObject.SetActive(true);
        _items = new HatShopItem[CyviRa.Settings.EasySettingsProvider<ShopSettings>.Instance.Hats.Length + 1];
        {
            // Slot 0 holds the item with id 0, placed ahead of the hats.
            var item = Instantiate(_itemTemplate, parent) as HatShopItem;
            item.Setup(0, selected == 0);
            _items[0] = item;
        }

        for (int i = 0; i < CyviRa.Settings.EasySettingsProvider<ShopSettings>.Instance.Hats.Length; i++)
        {
		    var item = Instantiate(_itemTemplate, parent) as HatShopItem;
            item.Setup(i + 1, selected == i + 1);
            _items[i + 1] = item;
        }
        _itemTemplate.gameObject.SetActive(false);
        _purchaseButton.SetActive(false);
    }

    public void SelectItem(int id, bool unlocked) {
        _selectedItem = id;
        _purchaseButton.SetActive(!unlocked);

        if (unlocked)
        {
            CyviRa.Settings.EasySettingsProvider<ShopSettings>.Instance.SavePlayerHat(id);
            base.SelectItem(id);

        }
        else
        {
            _preview?.Refresh(id);
        }
    }

    public void PurchaseSelected()
    {
        // Id 0 has no hat to buy; other ids map back to hat indexes.
        if (_selectedItem > 0)
            Purchase(_selectedItem - 1);
    }

    public void Purchase(int id)
    {
        var money = CyviRa.Settings.EasySettingsProvider<ShopSettings>.Instance.LoadPlayerMoney();
        // Buying with exactly the price is allowed: 60 money for a price of 60 leaves 0.
        if (money >= CyviRa.Settings.EasySettingsProvider<ShopSettings>.Instance.Hats[id].Price)
        {
            money -= CyviRa.Settings.EasySettingsProvider<ShopSettings>.Instance.Hats[id].Price;
            CyviRa.Settings.EasySettingsProvider<ShopSettings>.Instance.SavePlayerMoney(money);
            CyviRa.Settings.EasySettingsProvider<ShopSettings>.Instance.UnlockHat(id);
            // Every item refreshes, so each shows its current locked state after the unlock.
            for (int i = 0; i < _items.Length; i++)
            {
                _items[i].Refresh();
            }

            _onPurchase.Invoke();
            // Converts back to the item id and selects it as unlocked, which also saves it as the
            // player's hat.
            SelectItem(id + 1, true);
            AnalyticsReporter.Instance.PurchaseHat(CyviRa.Settings.EasySettingsProvider<ShopSettings>.Instance.Hats[id].Name);
        }
        else
        {
            _onPurchaseFailed.Invoke();
        }
    }
}
