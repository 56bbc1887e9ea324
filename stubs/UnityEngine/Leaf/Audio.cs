// Stand-in for Unity's audio (headless): nothing sounds; sources track play state from Time.time, mixers keep their values.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length = 1f;
        internal AudioClip() { }
    }

    public class AudioSource : Behaviour
    {
        private bool _playing, _paused;
        private float _start, _pausedAt, _oneShotEnd = float.MinValue;

        public AudioClip clip { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }

        float Elapsed => (_paused ? _pausedAt : Time.time) - _start;
        public bool isPlaying => (_playing && !_paused && clip != null && (loop || Elapsed < clip.length)) || Time.time < _oneShotEnd;
        public float time
        {
            get => _playing && clip != null ? (loop ? Elapsed % clip.length : Mathf.Min(Elapsed, clip.length)) : 0f;
            set => _start = (_paused ? _pausedAt : Time.time) - value;
        }

        public void Play() { _playing = true; _paused = false; _start = Time.time; }
        public void Stop() { _playing = _paused = false; _oneShotEnd = float.MinValue; }
        public void Pause() { if (!_paused) { _paused = true; _pausedAt = Time.time; } }
        public void UnPause() { if (_paused) { _paused = false; _start += Time.time - _pausedAt; } }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) => _oneShotEnd = Mathf.Max(_oneShotEnd, Time.time + clip.length);
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _floats = new();
        internal AudioMixer() { }
        public AudioMixerSnapshot currentSnapshot { get; internal set; }
        public float transitionTime { get; internal set; }
        public bool SetFloat(string name, float value) { _floats[name] = value; return true; }
        public bool GetFloat(string name, out float value) => _floats.TryGetValue(name, out value);
        public bool ClearFloat(string name) => _floats.Remove(name);
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup() { }
        public AudioMixer audioMixer { get; private set; }
    }

    public class AudioMixerSnapshot : Object
    {
        internal AudioMixerSnapshot() { }
        public AudioMixer audioMixer { get; private set; }
        public void TransitionTo(float timeToReach)
        {
            if (audioMixer == null) return;
            audioMixer.currentSnapshot = this;
            audioMixer.transitionTime = timeToReach;
        }
    }
}
