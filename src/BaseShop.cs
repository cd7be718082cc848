/*
 * Base for shop screens: Awake finds a PlayerSkinner preview when none is assigned, Start runs the
 * overridable Setup, and SelectItem refreshes that preview.
 */
using CyviRa.Settings;
using UnityEngine;

public class BaseShop : MonoBehaviour
{
    [SerializeField] protected ShopItem _itemTemplate;
    [SerializeField] protected PlayerSkinner _preview;

    protected virtual void Awake()
    {
        if(!_preview)
        {
            _preview = FindObjectOfType<PlayerSkinner>();
        }
    }

    void Start()
    {
        Setup();
    }

    protected virtual void Setup()
    {
    }

    public virtual void SelectItem(int id)
    {
        _preview?.Refresh();
    }
}
