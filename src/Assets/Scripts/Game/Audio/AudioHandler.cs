/*
 * Plays one-shot sound effects and layered, looping ambience through an AudioMixer, and is reached
 * through a static instance set in Awake. Each effect borrows a pooled AudioSource and returns it
 * once the clip length has passed; it can also switch the mixer to a snapshot that silences
 * ambience for that long. Ambience is a list of entries with priorities. Pushing or playing an
 * entry fades out entries at or below its priority and parks them in a dictionary of muted
 * entries. Popping or clearing a layer fades the highest remaining entry back in. Parked entries
 * keep their own AudioSource, so a later request for the same preset reuses it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Audio;

namespace SOLNEVO
{
    public class AudioHandler : MonoBehaviour
    {
        private const float MUTE_AMBIENCE_TIME = 0.1f;
        private const float UNMUTE_AMBIENCE_TIME = 0.3f;
        private static AudioHandler _instance;
        
        [SerializeField] private AudioMixer _mixer;
        [SerializeField] private AudioMixerGroup _ambienceMixerGroup;
        [SerializeField] private AudioMixerGroup _sfxMixerGroup;
        
        [SerializeField] private AudioMixerSnapshot _defaultSnapshot;
        [SerializeField] private AudioMixerSnapshot _muteAmbienceSnapshot;
        
        private Coroutine _muteAmbienceCoroutine;

        /// <summary>
        /// Parked entries, keyed by preset, with at most one entry per preset. An entry found here
        /// is reused with its existing source and the priority it was created with.
        /// </summary>
        private Dictionary<AudioPreset, AmbienceData> _mutedAmbiencesDict = new();
        /// <summary>
        /// Ambience stack in insertion order. The audible entry is the last one holding the highest
        /// priority, and lower entries that were muted stay in this list as well as in the
        /// dictionary.
        /// </summary>
        private List<AmbienceData> _currentAmbience = new();
        
        public static AudioHandler Instance => _instance;
        
        private void Awake()
        {
            _instance = this;
        }

        public bool HasPreset(string name)
        {
            return HexDatabase.Instance.GetAudioPreset(name) != null;
        }

        public void PlaySfx(AudioPreset preset, System.Action callback = null)
        {
            if (preset == null || preset.Clips == null || preset.Clips.Length == 0)
            {
                return;
            }
            
            // Random.Range with int arguments excludes the upper bound, so with three clips the
            // index is 0, 1 or 2.
            AudioClip clip = preset.Clips.Length > 1 ? preset.Clips[Random.Range(0, preset.Clips.Length)] : preset.Clips[0];
            
            AudioSource source = AudioSourcePool.Get();
            source.outputAudioMixerGroup = _sfxMixerGroup;
            source.spatialBlend = 0f;
            source.volume = preset.VolumeMultiplier;
            source.clip = clip;
            source.Play();

            // Restarting the coroutine keeps ambience muted until the most recently started clip
            // ends. For example, a 2 s clip followed 1 s later by a 3 s clip unmutes at about the
            // 4 s mark.
            if (preset.MuteAmbience)
            {
                if (_muteAmbienceCoroutine != null)
                {
                    StopCoroutine(_muteAmbienceCoroutine);
                }
                
                _muteAmbienceCoroutine = StartCoroutine(AmbienceMuteCoroutine(clip.length));
            }

            // Passing false makes the delay follow Time.timeScale, like the WaitForSeconds in
            // AmbienceMuteCoroutine. The callback runs before the source goes back to
            // AudioSourcePool.
            DOVirtual.DelayedCall(clip.length, () =>
            {
                callback?.Invoke();
                AudioSourcePool.Release(source);
            }, false);
        }
        
        /// <summary>
        /// Unknown names are ignored, and the callback is then never invoked.
        /// </summary>
        public void PlaySfx(string name, System.Action callback = null)
        {
            AudioPreset preset = HexDatabase.Instance.GetAudioPreset(name);
            if (preset != null)
            {
                PlaySfx(preset, callback);
            }
        }

        /// <summary>
        /// Example: with A at priority 0 playing, pushing B at 1 fades A out, parks it and fades B
        /// in. Pushing C at 0 next leaves A parked and adds C silently, because the max priority is
        /// 1. A later PopAmbience(1) then fades C in.
        /// </summary>
        public void PushAmbience(AudioPreset preset, int priority = 0)
        {
            if (preset == null)
            {
                return;
            }
            
            // Mute all with less or equal priority
            
            foreach (AmbienceData ambienceData in _currentAmbience.Where(a => a.Priorty <= priority))
            {
                if (!_mutedAmbiencesDict.ContainsKey(ambienceData.Preset))
                {
                    if (ambienceData.IsPlaying)
                    {
                        ambienceData.FadeOut(1f);   
                    }
                    
                    _mutedAmbiencesDict.Add(ambienceData.Preset, ambienceData);
                }
            }
            
            // Play after muting

            if (!_mutedAmbiencesDict.TryGetValue(preset, out AmbienceData data))
            {
                data = new AmbienceData(preset, CreateAmbienceSource(), priority);
            }
            else
            {
                // A reused entry leaves the muted set but keeps its original priority, not the one
                // passed here.
                _mutedAmbiencesDict.Remove(preset);
            }
            
            _currentAmbience.Add(data);
            
            // GetMaxPriority already counts the new entry, so it fades in only when nothing higher
            // is on the list.
            if (priority == GetMaxPriority())
            {
                data.FadeIn(1f);
            }
        }

        /// <summary>
        /// Removes the newest entry with exactly this priority, and does nothing if none matches.
        /// </summary>
        public void PopAmbience(int priority = 0)
        {
            if (_currentAmbience.Count > 0)
            {
                AmbienceData data = _currentAmbience.LastOrDefault(a => a.Priorty == priority);
                if (data != null)
                {
                    _currentAmbience.Remove(data);
                    
                    // Playback is handed down only when the removed entry was audible. Popping a
                    // silent entry leaves the current one playing.
                    if (data.IsPlaying)
                    {
                        data.FadeOut(1f);
                        
                        if (_currentAmbience.Count > 0)
                        {
                            int maxPriority = GetMaxPriority();
                            AmbienceData nextData = _currentAmbience.Last(a => a.Priorty == maxPriority);
                            
                            nextData.FadeIn(1f);
                            _mutedAmbiencesDict.Remove(nextData.Preset);
                        }
                    }
                    
                    // The popped entry is parked, replacing any earlier entry for that preset, so
                    // pushing the preset again reuses its source.
                    _mutedAmbiencesDict[data.Preset] = data;
                }   
            }
        }
        
        /// <summary>
        /// A null preset clears the given priority layer. A non-null preset replaces whatever
        /// occupies that layer, unless the preset is already anywhere in the list.
        /// </summary>
        public void PlayAmbience(AudioPreset preset, int priority = 0)
        {
            // Disable
            if (preset == null)
            {
                foreach (AmbienceData ambienceData in _currentAmbience.Where(a => a.Priorty == priority))
                {
                    if (!_mutedAmbiencesDict.ContainsKey(ambienceData.Preset))
                    {
                        if (ambienceData.IsPlaying)
                        {
                            ambienceData.FadeOut(1f);   
                        }
                        
                        _mutedAmbiencesDict.Add(ambienceData.Preset, ambienceData);
                    }
                }
                
                _currentAmbience.RemoveAll(a => a.Priorty == priority);
                
                int maxPriority = GetMaxPriority();
                // Playback passes down only when the cleared layer was above everything left.
                // Example: with A at 0 muted and B at 2 playing, PlayAmbience(null, 2) parks B,
                // and since 2 > 0, A fades back in.
                if (_currentAmbience.Count > 0 && priority > maxPriority)
                {
                    AmbienceData nextData = _currentAmbience.Last(a => a.Priorty == maxPriority);
                    
                    nextData.FadeIn(1f);
                    _mutedAmbiencesDict.Remove(nextData.Preset);
                    return;
                }
            }
            // Enable
            else
            {
                // This checks list membership, not audibility, so a preset listed but muted under
                // a higher layer is neither restarted nor moved.
                if (IsPresetPlaying(preset))
                {
                    return;
                }
                
                foreach (AmbienceData ambienceData in _currentAmbience.Where(a => a.Priorty <= priority))
                {
                    if (!_mutedAmbiencesDict.ContainsKey(ambienceData.Preset))
                    {
                        if (ambienceData.IsPlaying)
                        {
                            ambienceData.FadeOut(1f);   
                        }
                        
                        _mutedAmbiencesDict.Add(ambienceData.Preset, ambienceData);
                    }
                }
                
                _currentAmbience.RemoveAll(a => a.Priorty == priority);
                
                // Play after muting

                if (!_mutedAmbiencesDict.TryGetValue(preset, out AmbienceData data))
                {
                    data = new AmbienceData(preset, CreateAmbienceSource(), priority);
                }
                else
                {
                    _mutedAmbiencesDict.Remove(preset);
                }
                
                _currentAmbience.Add(data);

                if (priority >= GetMaxPriority())
                {
                    data.FadeIn(1f);
                }
            }
        }
        
        /// <summary>
        /// The lookup result is passed on even when null, so an unknown name clears that priority
        /// layer.
        /// </summary>
        public void PlayAmbience(string name, int priority = 0)
        {
            AudioPreset preset = HexDatabase.Instance.GetAudioPreset(name);
            PlayAmbience(preset, priority);
        }

        public void SetMasterVolume(float value)
        {
            SetVolume("MasterVolume", value);
        }
        
        private void SetVolume(string parameterName, float value)
        {
            if (_mixer != null)
            {
                // Converts linear volume to decibels. 1 gives 0 dB and 0.5 about -6 dB. Values at
                // or below 0.0001 are clamped to -80 dB, and values above 1 are capped at 0 dB.
                _mixer.SetFloat(parameterName, Mathf.Log10(Mathf.Clamp(value, 0.0001f, 1f)) * 20);
            }
            else
            {
                Debug.LogWarning("AudioMixer is not assigned.");
            }
        }

        private bool IsPresetPlaying(AudioPreset preset)
        {
            if (_currentAmbience.Count > 0)
            {
                foreach (AmbienceData data in _currentAmbience)
                {
                    if (data.Preset == preset)
                    {
                        return true;
                    }
                }
            }
            
            return false;
        }
        
        private AudioSource CreateAmbienceSource()
        {
            GameObject newObject = new GameObject("Ambience");
            newObject.transform.SetParent(transform, false);
            
            AudioSource source = newObject.AddComponent<AudioSource>();
            source.outputAudioMixerGroup = _ambienceMixerGroup;
            source.loop = true;
            source.playOnAwake = false;
            source.volume = 0f;
            source.Pause();
            
            return source;
        }

        /// <summary>
        /// Switches to the mute snapshot over MUTE_AMBIENCE_TIME and waits the clip length in
        /// scaled time. It then blends back to the default snapshot over UNMUTE_AMBIENCE_TIME.
        /// </summary>
        private IEnumerator AmbienceMuteCoroutine(float time)
        {
            _muteAmbienceSnapshot.TransitionTo(MUTE_AMBIENCE_TIME);
            yield return new WaitForSeconds(time);
            _defaultSnapshot.TransitionTo(UNMUTE_AMBIENCE_TIME);
        }
        
        // Ambience

        private int GetMaxPriority()
        {
            return _currentAmbience.Count > 0 ? _currentAmbience.Max(a => a.Priorty) : 0;
        }
        
        private class AmbienceData
        {
            private AudioPreset _preset;

            private AudioSource _source;
            private Tweener _tweener;

            private int _priority;

            public AudioPreset Preset => _preset;
            public int Priorty => _priority;
            public bool IsPlaying => _source.isPlaying;

            public AmbienceData(AudioPreset preset, AudioSource source, int priority)
            {
                _preset = preset;
                _source = source;
                _priority = priority;
            }
            
            public void FadeIn(float duration)
            {
                Debug.Log($"{_preset.name} starts playing");
                
                // Kill(false) stops the fade without completing it, so an interrupted fade-out
                // never reaches its Pause callback.
                if (_tweener != null && _tweener.IsActive() && _tweener.IsPlaying())
                {
                    _tweener.Kill(false);
                }

                // A paused source also reports not playing, so resuming a parked entry picks a new
                // random clip and starts it from the beginning.
                if (!_source.isPlaying)
                {
                    _source.clip = _preset.Clips[Random.Range(0, _preset.Clips.Length)];
                    _source.Play();
                }
                
                // The fade starts from the current volume, so an interrupted fade carries on from
                // where it stopped. SetUpdate(true) runs it in unscaled time.
                _tweener = DOTweenHelper.DOVolume(_source, _source.volume, 1f * _preset.VolumeMultiplier, duration)
                    .SetEase(Ease.Linear)
                    .SetUpdate(true);
            }

            public void FadeOut(float duration)
            {
                Debug.Log($"{_preset.name} stops playing");
                
                if (_tweener != null && _tweener.IsActive() && _tweener.IsPlaying())
                {
                    _tweener.Kill(false);
                }
                
                // Pausing only when the volume reaches 0 keeps IsPlaying true during the fade, so
                // the handler still treats the entry as audible until then.
                _tweener = DOTweenHelper.DOVolume(_source, _source.volume, 0f, duration)
                    .SetEase(Ease.Linear)
                    .SetUpdate(true)
                    .OnComplete(() =>
                    {
                        if (_source.isPlaying)
                        {
                            _source.Pause();
                        }
                    });
            }
        }
    }
}
