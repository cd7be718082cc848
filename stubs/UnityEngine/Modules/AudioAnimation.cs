// Stand-in for UnityEngine's audio, animation and particle types (Unity can't be had here): nothing
// plays; they keep the values and states set.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip _clip;
        [SerializeField] private float _pitch = 1f;
        [SerializeField] private bool _playOnAwake;

        public AudioClip clip { get => _clip; set => _clip = value; }
        public float pitch { get => _pitch; set => _pitch = value; }
        // Stays true from Play until Stop (there is no sound to end).
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;

        private void Awake()
        {
            if (_playOnAwake && _clip) Play();
        }
    }

    public class AudioListener : Behaviour
    {
    }

    public class AudioReverbFilter : Behaviour
    {
    }

    public class Animator : Behaviour
    {
        [SerializeField] private AnimatorUpdateMode _updateMode;
        private Dictionary<string, bool> _bools;
        // The state last asked for by Play or CrossFade.
        private string _state;

        public AnimatorUpdateMode updateMode { get => _updateMode; set => _updateMode = value; }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => _state = stateName;

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1) => _state = stateName;

        public void SetBool(string name, bool value) => (_bools ??= new Dictionary<string, bool>())[name] = value;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private Dictionary<string, float> _values = new Dictionary<string, float>();

        /// <summary>
        /// Any name is stored and gives true in this stub, unlike Unity, which returns false when
        /// the mixer has no exposed parameter of that name; GetFloat then finds only names set
        /// here.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            _values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => _values.TryGetValue(name, out value);
    }
}
