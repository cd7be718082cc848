// Small working replacement for bl_MiniMap's map item (the library can't be had here), written from the project's calls.
using UnityEngine;

// Shows an icon on the minimap for its object. The icon (iconItem) is made on Awake as a child of the
// scene's bl_MiniMap (of this item when there is none) unless one is assigned.
public class bl_MiniMapItem : MonoBehaviour
{
    public GameObject iconItem;

    private bool _hidden;

    private void Awake()
    {
        if (!iconItem)
        {
            bl_MiniMap map = FindObjectOfType<bl_MiniMap>(true);
            iconItem = new GameObject(name + " Icon");
            iconItem.transform.SetParent(map ? map.transform : transform, false);
        }
        iconItem.SetActive(!_hidden);
    }

    public void HideItem()
    {
        _hidden = true;
        if (iconItem)
        {
            iconItem.SetActive(false);
        }
    }

    public void ShowItem()
    {
        _hidden = false;
        if (iconItem)
        {
            iconItem.SetActive(true);
        }
    }

    private void OnDestroy()
    {
        if (iconItem)
        {
            Destroy(iconItem);
        }
    }
}
