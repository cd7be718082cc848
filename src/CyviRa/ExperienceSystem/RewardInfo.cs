using UnityEngine;

namespace CyviRa.ExperienceSystem
{
    /// <summary>
    /// The reward drawn for a level reached: data drawn, special or not, level, total value, index
    /// in its list and icon.
    /// </summary>
    public class RewardInfo
    {
        public RewardData data;
        public bool special;
        public int newLevel;
        public int value;
        public int id;
        public Sprite icon;
    }
}
