// Stand-in for Unity's audio (headless): nothing sounds; sources track play state from Time.time, mixers keep their values.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>
        /// Settable and defaulting to one second here, while in Unity length is read-only and comes
        /// from the clip's data.
        /// </summary>
        public float length = 1f;
        internal AudioClip() { }
    }

    public class AudioSource : Behaviour
    {
        private bool _playing, _paused;
        private float _start, _pausedAt;

        public AudioClip clip { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }

        float Elapsed => (_paused ? _pausedAt : Time.time) - _start;
        public bool isPlaying => _playing && !_paused && clip != null && (loop || Elapsed < clip.length);

        public void Play() { _playing = true; _paused = false; _start = Time.time; }
        public void Pause() { if (!_paused) { _paused = true; _pausedAt = Time.time; } }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _floats = new();
        internal AudioMixer() { }
        /// <summary>
        /// Always true here, while Unity returns false for a parameter the mixer does not expose.
        /// </summary>
        public bool SetFloat(string name, float value) { _floats[name] = value; return true; }
        public bool GetFloat(string name, out float value) => _floats.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup() { }
    }

    public class AudioMixerSnapshot : Object
    {
        internal AudioMixerSnapshot() { }
        // Nothing reads a mixer's snapshot headless.
        public void TransitionTo(float timeToReach) { }
    }
}
