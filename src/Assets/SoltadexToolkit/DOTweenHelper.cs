/*
 * Adds an AudioSource extension that tweens volume from a given start value to an end value over a
 * duration, using a DOTween virtual float tween.
 */
using DG.Tweening;
using UnityEngine;


namespace SOLNEVO
{
    public static class DOTweenHelper
    {
        public static Tweener DOVolume(this AudioSource target, float startValue, float endValue, float duration)
            => DOVirtual.Float(startValue, endValue, duration, (value) => target.volume = value);
    }
}
