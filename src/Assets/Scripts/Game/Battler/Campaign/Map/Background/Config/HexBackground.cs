/*
 * Defines a background asset with a localized name and a single looping sprite animation. The
 * animation's frames and rate are grouped in a nested serializable class.
 */
using System;
using UnityEngine;
using UnityEngine.Localization;

namespace SOLNEVO
{
    [CreateAssetMenu(menuName = "Hex/Background")]
    public class HexBackground : ScriptableObject
    {
        // --- General
        
        [SerializeField] private LocalizedString _name;
        
        // --- Animation
        
        [SerializeField] private AnimationData _animation;

        public LocalizedString Name => _name;
        public AnimationData Animation => _animation;
        
        [Serializable]
        public class AnimationData
        {
            [SerializeField] private Sprite[] _sprites;
            
            /// <summary>
            /// Defaults to 5 frames per second, so a 10-sprite animation spans 2 seconds at that
            /// rate.
            /// </summary>
            [SerializeField] private float _framesPerSecond = 5f;
            
            public Sprite[] Sprites => _sprites;
            public float FramesPerSecond => _framesPerSecond;
        }
    }
}
