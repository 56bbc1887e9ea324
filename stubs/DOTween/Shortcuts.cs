// Stand-in for DOTween's entry points (headless): DOTween, DOVirtual, shortcut and settings extensions.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();
    }

    public static class DOVirtual
    {
        public static Tweener Float(float from, float to, float duration, Action<float> onVirtualUpdate)
            => new Tweener(null, duration, null, e => onVirtualUpdate(from + (to - from) * e));

        public static Tween DelayedCall(float delay, Action callback, bool ignoreTimeScale = true)
            => new Tweener(null, delay, null, null) { _onComplete = callback };
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = default;
            return new Tweener(target, duration, () => start = target.position, e => target.position = start + (endValue - start) * e);
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            float start = 0;
            return new Tweener(target, duration, () => start = target.color.a, e =>
            {
                Color c = target.color;
                c.a = start + (endValue - start) * e;
                target.color = c;
            });
        }

        /// <summary>
        /// Returns nothing here, unlike DOTween, whose DOKill returns how many tweens it killed.
        /// </summary>
        public static void DOKill(this Component target, bool complete = false) => TweenRunner.Kill(target, complete);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t._delay = delay;
            return t;
        }

        // No time scale here: unscaled time is game time.
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween => t;

        public static T OnComplete<T>(this T t, Action action) where T : Tween
        {
            t._onComplete = action;
            return t;
        }

        public static Tweener SetEase(this Tweener t, Ease ease)
        {
            t._ease = ease;
            return t;
        }
    }
}
