/*
 * Shop entry that tints its icon with the player color at its own _id and forwards clicks to
 * ColorsShop.
 */
using CyviRa.Settings;
using UnityEngine;
using UnityEngine.UI;

public class ColorShopItem : ShopItem
{
    protected override void OnSetup(int id)
    {
        _icon.color = MainSettings.Instance.PlayerColors[_id];
    }

    protected override void OnSelect()
    {
        ColorsShop.Instance.SelectItem(_id);
    }
}
