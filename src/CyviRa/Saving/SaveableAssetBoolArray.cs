/*
 * Asset holding a bool array through SaveableAsset, created from the Create menu.
 */
using UnityEngine;

namespace CyviRa.Saving
{
    [CreateAssetMenu(menuName = "CyviRa/Saving/Bool Array", fileName = "SaveableBoolArray")]
    public class SaveableAssetBoolArray : SaveableAsset<bool[]>
    {
    }
}
