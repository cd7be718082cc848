/*
 * Turns experience totals into levels at a flat cost per level, and builds level-up rewards from a
 * weighted pick in the linked LevelRewardBase asset. GainExperience relies on the two conversion
 * methods at the bottom, and GetReward needs RewardSystem to be assigned.
 */
using UnityEngine;

namespace CyviRa.ExperienceSystem
{
    [CreateAssetMenu(menuName = "CyviRa/Exp System/New Exp Asset", fileName = "ExpSystem")]
    public class ExpSystem : ScriptableObject
    {
        [SerializeField, Tooltip("Experiecen needed to reach next level for every level")]
        private int _expPerLevel = 100;

        [SerializeField, Tooltip("Arbitrary value used as exchange currency")]
        private int _rewardValuePerLevel = 50;

        [SerializeField, Tooltip("Special reward given every x levels")]
        private int _specialRewardFrequency = 10;

        [SerializeField]
        private LevelRewardBase _rewardSystem;

        public LevelRewardBase RewardSystem { get => _rewardSystem; }

        ///returns number of levels gained
        public int GainExperience(int startingExp, int earnedExp, ref int newLevel, ref int remainderExp)
        {
            var initialLevel = GetLevelForExperience(startingExp);

            newLevel = GetLevelForExperience(startingExp + earnedExp);
            if(newLevel > initialLevel)
            {
                Debug.Log("Level Up!!! " + newLevel);
                // Example with _expPerLevel 100: starting at 50 and earning 200 gives a total of
                // 250. That is level 3, up from level 1, so the remainder is 250 - 200 = 50 and
                // the method returns 2.
                remainderExp = startingExp + earnedExp - GetExperienceForLevel(newLevel);
            }
            else //Didn't level up
            {
                remainderExp = 0;
            }

            return newLevel - initialLevel;
        }

        public RewardInfo GetReward(int newLevel)
        {
            int value = _rewardValuePerLevel * newLevel;
            bool special = newLevel % _specialRewardFrequency == 0;

            if(special)
            {
                // On special levels the value scales with how many special levels have been
                // reached rather than with the level. For example, level 20 with frequency 10 and
                // value 50 gives 2 * 50 = 100 instead of 1000.
                value = (newLevel / _specialRewardFrequency) * _rewardValuePerLevel;
            }

            int index = 0;

            RewardData data = special ? _rewardSystem.GetSpecialReward(out index) : _rewardSystem.GetNormalReward(out index);

            return new RewardInfo {
                data = data,
                special = special,
                newLevel = newLevel,
                value = value * data.Amount,
                id = index,
                icon = data.Icon
            };
        }

        public int GetExperienceForLevel(int level)
        {
            return _expPerLevel * (level - 1);
        }

        public int GetLevelForExperience(int exp)
        {
            // Integer division truncates before CeilToInt, so each full _expPerLevel adds one
            // level. With 100 per level, 0 to 99 gives level 1 and 250 gives level 3. _expPerLevel
            // must not be zero.
            return Mathf.CeilToInt(exp / _expPerLevel) +1 ;
        }
    }
}
