/*
 * Defines a character asset with a localized name and one sprite animation per emotion. Callers
 * look up an animation by emotion through GetAnimation. Each animation entry stores its own frame
 * rate.
 */
using System;
using UnityEngine;
using UnityEngine.Localization;

namespace SOLNEVO
{
    [CreateAssetMenu(menuName = "Hex/Character")]
    public class HexCharacter : ScriptableObject
    {
        // --- General
        
        [SerializeField] private LocalizedString _name;
        [SerializeField] private AnimationData[] _animations;

        public LocalizedString Name => _name;
        
        // --- Methods

        public AnimationData GetAnimation(CharacterEmotion emotion)
        {
            // Entries are checked in array order, and the first entry whose emotion matches is
            // returned. Any later entry with the same emotion is never reached.
            foreach (AnimationData animationData in _animations)
            {
                if (animationData.Emotion == emotion)
                {
                    return animationData;
                }
            }

            // When no entry matches, the result is null, so callers must check for it before
            // reading sprites.
            return null;
        }
        
        [Serializable]
        public class AnimationData
        {
            [SerializeField] private CharacterEmotion _emotion;
            [SerializeField] private Sprite[] _sprites;
            
            /// <summary>
            /// Defaults to 5 for entries added in the inspector. Each entry can set its own rate.
            /// </summary>
            [SerializeField] private float _framesPerSecond = 5f;
            
            public CharacterEmotion Emotion => _emotion;
            public Sprite[] Sprites => _sprites;
            public float FramesPerSecond => _framesPerSecond;
        }
    }
}
