/*
 * Settings asset for the shop: the hat list with name, icon and price, and the saved paths for
 * player color, hat, money, experience and unlocked hats. The save and load methods call Init
 * first, which once per run fits the unlocked-hat array to the hat list and unlocks every free hat
 * by default. Writes go through each path's saveable value and are followed by a save through
 * SaveManager.
 */
using UnityEngine;
using CyviRa.Settings;
using CyviRa.Saving;

[EasySettingsAttribute("Among/ShopSettings", "ShopSettings", "Shop Settings", new string[] { "Shop, Settings" })]
public class ShopSettings : EasySettingsProvider<ShopSettings>
{
    [System.Serializable]
    public class HatData
    {
        public string Name => _name;
        public Sprite Icon => _icon;
        public int Price => _price;

        [SerializeField] private string _name;
        [SerializeField] private Sprite _icon;
        [SerializeField] private int _price;
    }



    public SaveableAssetInt PlayerColorPath => _playerColorPath;
    public HatData[] Hats => _hats;
    public SaveableAssetInt PlayerHatPath => _playerHatPath;
    public SaveableAssetInt PlayerMoneyPath => _playerMoneyPath;
    public SaveableAssetBoolArray UnlockedHatsPath => _unlockedHatsPath;
    public SaveableAssetInt PlayerExpPath => _playerExpPath;


    [Header("General")]
    [SerializeField] private HatData[] _hats;

    // Not serialized, so it is not stored with the asset and starts false.
    [System.NonSerialized] private bool _init = false;


    [Header("Saving")]
    [SerializeField] private SaveableAssetInt _playerColorPath;
    [SerializeField] private SaveableAssetInt _playerHatPath;
    [SerializeField] private SaveableAssetInt _playerMoneyPath;
    [SerializeField] private SaveableAssetBoolArray _unlockedHatsPath;
    [SerializeField] private SaveableAssetInt _playerExpPath;


    public override void RuntimeInit()
    {
        _instance = this;
    }


    private void Init()
    {
        if (_init)
            return;

        _init = true;
        // A price of 0 means unlocked by default; with prices 0, 50, 0 the defaults are true,
        // false, true.
        bool[] defaults = new bool[_hats.Length];
        for (int i = 0; i < _hats.Length; i++)
        {
            defaults[i] = _hats[i].Price == 0;
        }

        _unlockedHatsPath.Saveable.Value = SaveManager.Instance.NormalizeSaveableArray(_unlockedHatsPath.Saveable, _unlockedHatsPath.Value, defaults);
    }



    public void SavePlayerColor(int id)
    {
        Init();

        _playerColorPath.Saveable.Value = id;
        SaveManager.Instance.Save();
    }

    public int LoadPlayerColor()
    {
        Init();

        return _playerColorPath.Value;
    }

    public void SavePlayerHat(int id)
    {
        Init();

        _playerHatPath.Saveable.Value = id;
        SaveManager.Instance.Save();
    }

    public int LoadPlayerHat()
    {
        Init();

        return _playerHatPath.Value;
    }

    public void AddPlayerMoney(int extraMoney)
    {
        // Reads the stored amount and saves the sum; adding 50 to 120 saves 170.
        SavePlayerMoney(_playerMoneyPath.Value + extraMoney);
    }

    public void SavePlayerMoney(int money)
    {
        Init();

        _playerMoneyPath.Saveable.Value = money;
        SaveManager.Instance.Save();
    }

    public int LoadPlayerMoney()
    {
        Init();

        return _playerMoneyPath.Value;
    }

    public void UnlockHat(int id)
    {
        Init();

        // The id indexes the array normalized by Init, so it must lie between 0 and the hat count
        // minus 1.
        _unlockedHatsPath.Saveable.Value[id] = true;
        SaveManager.Instance.Save();
    }

    public bool GetRandomHatByPrice(int price, out int hatId)
    {
        // Filters a copy of the list and maps the pick back to its index in the full list; with
        // prices 0, 50, 50 and price 50 the result is 1 or 2, and with no match hatId is -1 and
        // the method returns false.
        System.Collections.Generic.List<HatData> allHats = new System.Collections.Generic.List<HatData>(_hats);
        System.Collections.Generic.List<HatData> allHatsWithPrice = new System.Collections.Generic.List<HatData>(_hats);

        for (int i = 0; i < allHatsWithPrice.Count; i++)
        {
            if (allHatsWithPrice[i].Price != price)
            {
                allHatsWithPrice.RemoveAt(i);
                i--;
            }
        }

        if (allHatsWithPrice.Count > 0)
        {
            hatId = allHats.IndexOf(allHatsWithPrice[Random.Range(0, allHatsWithPrice.Count)]);
            return true;
        }
        else
        {
            hatId = -1;
            return false;
        }
    }

    public bool[] LoadUnlockedHats()
    {
        Init();

        return _unlockedHatsPath.Value;
    }

    public void SavePlayerExp(int exp)
    {
        Init();

        _playerExpPath.Saveable.Value = exp;
        SaveManager.Instance.Save();
    }
}
