/*
 * Holds two weighted reward tables and picks one entry at random, with each entry's chance
 * proportional to its Score.
 */
using UnityEngine;

namespace CyviRa.ExperienceSystem
{
    [CreateAssetMenu(menuName = "CyviRa/Exp System/New Reward System Asset", fileName = "RewardSystem")]
    public class LevelRewardBase : ScriptableObject
    {
        [SerializeField]
        protected RewardData[] _normalRewards;
        [SerializeField]
        protected RewardData[] _specialRewards;

        public RewardData[] NormalRewards { get => _normalRewards; }
        public RewardData[] SpecialRewards { get => _specialRewards; }

        public RewardData GetNormalReward(out int index) { return GetRewardData(ref _normalRewards, out index); }
        public RewardData GetSpecialReward(out int index) { return GetRewardData(ref _specialRewards, out index); }

        private RewardData GetRewardData(ref RewardData[] rewards, out int index)
        {
            index = 0;

            int totalScore = 0;

            for (int i = 0; i < rewards.Length; i++)
            {
                totalScore += rewards[i].Score;
            }

            // The integer overload excludes its upper bound, so randomValue lies in 0 to
            // totalScore - 1. With Scores 1 and 3, a draw of 0 picks index 0 and a draw of 1 to 3
            // picks index 1.
            var randomValue = Random.Range(0, totalScore);

            var currentScore = 0;
            for (int i = 0; i < rewards.Length; i++)
            {
                index = i;
                currentScore += rewards[i].Score;

                if (randomValue < currentScore)
                {
                    break;
                }
            }

            // If every Score is zero, the loop never breaks and the last entry is returned. An
            // empty array makes this index throw.
            return rewards[index];
        }

        
    }
}
