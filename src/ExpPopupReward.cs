/*
 * One reward entry in the experience popup. It keeps the id and special flag that the popup uses
 * to match rewards, plus a running amount. The amount is shown as text whenever it is set or
 * increased. The icon and text references may be left empty, in which case they are skipped.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ExpPopupReward : MonoBehaviour
{
    [SerializeField] private Image _icon;
    [SerializeField] private TextMeshProUGUI _amount;

    public bool Special { get{ return _special; } }
    private bool _special;

    public int Id { get { return _id; } }
    private int _id;

    private int _currentAmount;

    public void Setup(int id, bool special, Sprite icon, int amount)
    {
        _id = id;
        _special = special;
        if(_icon)
        {
            _icon.sprite = icon;
        }

        _currentAmount = amount;
        RefreshAmount();
    }

    public void AddAmount(int amount)
    {
        _currentAmount += amount;
        RefreshAmount();
    }

    private void RefreshAmount()
    {
        if(_amount)
        {
            _amount.text = _currentAmount.ToString();
        }
    }
}
