/*
 * Defines an editor-made audio asset holding a clip array, a volume multiplier (default 1) and an
 * ambience-mute flag, each read through a property.
 */
using UnityEngine;

namespace SOLNEVO
{
    [CreateAssetMenu(menuName = "Hex/Audio Preset")]
    public class AudioPreset : ScriptableObject
    {
        [SerializeField] private AudioClip[] _clips;
        
        [SerializeField] private float _volumeMultiplier = 1f;

        [SerializeField] private bool _muteAmbience;
        
        public AudioClip[] Clips => _clips;
        public float VolumeMultiplier => _volumeMultiplier;

        public bool MuteAmbience => _muteAmbience;
    }
}
