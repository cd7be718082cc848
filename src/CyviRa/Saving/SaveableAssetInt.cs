/*
 * Asset holding an int through SaveableAsset, created from the Create menu.
 */
using UnityEngine;

namespace CyviRa.Saving
{
    [CreateAssetMenu(menuName = "CyviRa/Saving/Int", fileName = "SaveableInt")]
    public class SaveableAssetInt : SaveableAsset<int>
    {
    }
}
