using UnityEngine;

namespace CyviRa.ExperienceSystem
{
    /// <summary>
    /// One reward of a LevelRewardBase list: its weight when drawn, amount multiplier and icon.
    /// </summary>
    [System.Serializable]
    public class RewardData
    {
        [SerializeField, Tooltip("Weight when a reward is drawn")]
        private int _score = 1;
        [SerializeField]
        private int _amount = 1;
        [SerializeField]
        private Sprite _icon;

        public int Score { get => _score; }
        public int Amount { get => _amount; }
        public Sprite Icon { get => _icon; }
    }
}
