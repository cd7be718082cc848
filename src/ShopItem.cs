using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One entry of a shop, cloned from the shop's template; a click on its Button selects it.
/// </summary>
public abstract class ShopItem : MonoBehaviour
{
    [SerializeField] protected Image _icon;

    protected int _id;

    private void Awake()
    {
        GetComponent<Button>().onClick.AddListener(OnSelect);
    }

    /// <summary>
    /// The item already chosen is selected at once, so the shop and its preview show it.
    /// </summary>
    public void Setup(int id, bool selected)
    {
        _id = id;
        OnSetup(id);

        if (selected)
        {
            OnSelect();
        }
    }

    public virtual void Refresh()
    {
    }

    protected abstract void OnSetup(int id);

    protected abstract void OnSelect();
}
