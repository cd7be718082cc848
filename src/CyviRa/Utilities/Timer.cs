/*
 * Countdown timer: Reset loads the duration, and each Tick subtracts elapsed time and reports
 * expiry. The overloads without a deltaTime argument use the frame's deltaTime.
 */
using UnityEngine;

namespace CyviRa.Utilities
{
    [System.Serializable]
    public class Timer
    {
        [SerializeField]
        private float _time;
        /// <summary>
        /// Not serialized and starts at zero, so Running is false and Tick reports expiry until
        /// Reset or ResetRandom is called.
        /// </summary>
        private float _currentTime;

        public float Time { get => _time; }
        public float CurrentTime { get => _currentTime; }
        public bool Running { get => _currentTime > 0; }

        public Timer(float time)
        {
            _time = time;
        }

        public void SetTime(float time, bool reset = false)
        {
            _time = time;
            if (reset)
            {
                Reset();
            }
        }

        public bool Tick()
        {
            return Tick(false);
        }

        public bool Tick(bool autoReset)
        {
            // Fully qualified because this class's Time property hides UnityEngine.Time here.
            return Tick(UnityEngine.Time.deltaTime, autoReset);
        }

        public bool Tick(float deltaTime)
        {
            return Tick(deltaTime, false);
        }

        public bool Tick(float deltaTime, bool autoReset)
        {
            _currentTime -= deltaTime;

            if(CurrentTime <= 0)
            {
                if (autoReset)
                {
                    Reset();
                }
                // Without autoReset the value keeps falling below zero, so every later Tick also
                // returns true. With autoReset, any overshoot past zero is dropped.
                return true;
            }

            return false;
        }

        public void Reset()
        {
            _currentTime = Time;
        }

        public void ResetRandom()
        {
            _currentTime = Random.Range(0f, Time);
        }

        public void Clear()
        {
            _currentTime = 0;
        }
    }
}
