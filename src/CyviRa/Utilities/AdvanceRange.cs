/*
 * Serializable min/max pair that draws random floats, integers or 2D vectors within its bounds.
 */
using UnityEngine;

namespace CyviRa.Utilities
{
    [System.Serializable]
    public class AdvanceRange
    {
        [SerializeField]
        private float _minRange;

        [SerializeField]
        private float _maxRange;

        public float MaxRange { get => _maxRange; }
        public float MinRange { get => _minRange; }

        public AdvanceRange(float minRange, float maxRange)
        {
            _minRange = minRange;
            _maxRange = maxRange;
        }

        public float GetRandom()
        {
            return Random.Range(MinRange, MaxRange);
        }
        public int GetRandomInt()
        {
            // The integer Random.Range excludes its maximum, so the +1 makes MaxRange inclusive.
            // The casts truncate toward zero, so a range of 1.9 to 4.7 yields 1 to 4.
            return Random.Range((int)MinRange, (int)MaxRange+1);
        }

        public delegate void RandInt(int min, int max, ref int item);
        public void GetRandomIntCustom(RandInt randomGenerator, ref int result)
        {
            // The supplied generator gets the same exclusive upper bound and writes its value into
            // result.
            randomGenerator((int)MinRange, (int)MaxRange + 1, ref result);
            randomGenerator = null;
        }


        public Vector2 GetRandomVector2()
        {
            return new Vector2(Random.Range(MinRange, MaxRange), Random.Range(MinRange, MaxRange));
        }
    }
}
