// Stand-in for DOTween's tweens (headless): delay, then the eased value from start to end, advanced by TweenRunner.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    /// <summary>
    /// Only two eases exist here, unlike DOTween's many; Run gives any tween not set to Linear the
    /// p*(2-p) curve, which is DOTween's OutQuad and its default.
    /// </summary>
    public enum Ease { Linear, OutQuad }

    public abstract class Tween
    {
        internal object _target;
        internal float _delay;
        internal Action _onComplete;
        internal Sequence _parent;
        private double _time;
        private bool _started;
        private bool _active = true;

        internal Tween(object target)
        {
            _target = target;
            TweenRunner.Add(this);
        }

        public bool IsActive() => _active;

        /// <summary>
        /// IsPlaying equals IsActive here because nothing can pause a tween, whereas in DOTween a
        /// paused tween is active but not playing.
        /// </summary>
        public bool IsPlaying() => _active;

        public void Kill(bool complete = false)
        {
            if (complete) Step(float.PositiveInfinity);
            _active = false;
        }

        // Returns whether the tween is still alive; a destroyed target kills it.
        internal bool Step(float deltaTime)
        {
            if (!_active) return false;
            if (_target is UnityEngine.Object o && o == null) return _active = false;
            _time += deltaTime;
            if (_time < _delay) return true;
            if (!_started)
            {
                _started = true;
                Begin();
            }
            if (!Run((float)(_time - _delay))) return true;
            _active = false;
            _onComplete?.Invoke();
            return false;
        }

        protected virtual void Begin() { }

        protected abstract bool Run(float elapsed);
    }

    public sealed class Tweener : Tween
    {
        internal Ease _ease = Ease.OutQuad;
        private readonly float _duration;
        private readonly Action _begin;
        private readonly Action<float> _apply;

        internal Tweener(object target, float duration, Action begin, Action<float> apply) : base(target)
        {
            _duration = duration;
            _begin = begin;
            _apply = apply;
        }

        protected override void Begin() => _begin?.Invoke();

        protected override bool Run(float elapsed)
        {
            float p = _duration > 0 ? elapsed / _duration : 1f;
            if (p > 0.9999f) p = 1f; // summed frame times fall a rounding short of the duration
            _apply?.Invoke(_ease == Ease.Linear ? p : p * (2f - p));
            return p >= 1f;
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<Tween> _tweens = new List<Tween>();
        private float _last;

        internal Sequence() : base(null) { }

        public Sequence Join(Tween t)
        {
            t._parent = this;
            _tweens.Add(t);
            return this;
        }

        protected override bool Run(float elapsed)
        {
            float deltaTime = elapsed - _last;
            _last = elapsed;
            bool done = true;
            foreach (Tween t in _tweens) done &= !t.Step(deltaTime);
            return done;
        }
    }
}
