// Stand-in for DOTween's update loop (headless): a hidden GameObject whose Update advances every live tween.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    internal sealed class TweenRunner : MonoBehaviour
    {
        private static TweenRunner _instance;
        private readonly List<Tween> _tweens = new List<Tween>();

        internal static void Add(Tween t)
        {
            if (_instance == null)
            {
                _instance = new GameObject("[DOTween]") { hideFlags = HideFlags.HideInHierarchy }.AddComponent<TweenRunner>();
            }
            _instance._tweens.Add(t);
        }

        internal static void Kill(object target, bool complete)
        {
            if (_instance == null) return;
            foreach (Tween t in _instance._tweens.ToArray())
            {
                if (t._target == target) t.Kill(complete);
            }
        }

        private void Update()
        {
            for (int i = 0, count = _tweens.Count; i < count; i++)
            {
                Tween t = _tweens[i];
                if (t._parent == null) t.Step(Time.deltaTime);
            }
            _tweens.RemoveAll(t => t._parent != null || !t.IsActive());
        }
    }
}
