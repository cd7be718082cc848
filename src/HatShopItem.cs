/*
 * Shop entry for one hat. Refresh pulls the icon, unlock state and price from ShopSettings, and
 * selection and purchase are forwarded to HatsShop. Item ids are one higher than hat list indices,
 * so id 0 stands for no hat and counts as unlocked.
 */
using CyviRa.Settings;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HatShopItem : ShopItem
{
    [SerializeField] private GameObject _lockedIndicator;

    [SerializeField] private TextMeshProUGUI _priceText;

    private bool _unlocked;

    public bool Unlocked
    {
        get
        {
            return _unlocked;
        }
    }

    protected override void OnSetup(int id)
    {
        Refresh();
    }

    protected override void OnSelect()
    {
        HatsShop.Instance.SelectItem(_id, _unlocked);
    }

    public void Purchase()
    {
        // HatsShop receives the hat list index, which is one less than the item id.
        HatsShop.Instance.Purchase(_id - 1);
    }

    public override void Refresh()
    {
        // The no-hat entry has no icon or lock, so it returns before any hat list lookup.
        if(_id <= 0)
        {
            _icon.enabled = false;
            _lockedIndicator.SetActive(false);
            _unlocked = true;

            return;
        }


        _icon.enabled = true;

        _icon.sprite = ShopSettings.Instance.Hats[_id - 1].Icon;

        if(_id > 0)
        {
            _unlocked = ShopSettings.Instance.LoadUnlockedHats()[_id - 1];
        }
        else
        {
            _unlocked = true;
        }

        _lockedIndicator.SetActive(!_unlocked);

        // Only locked hats show a price.
        if (!_unlocked)
        {
            _priceText.text = ShopSettings.Instance.Hats[_id - 1].Price.ToString();
        }
    }
}
