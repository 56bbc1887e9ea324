/*
 * Hero view that tweens between two tiles in 0.3 seconds at linear speed, flipping the sprite when
 * moving left.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace SOLNEVO
{
    public class HexHeroView : HexEntityView
    {
        private const float WALKING_TIME = 0.3f;

        [SerializeField] private SpriteRenderer _renderer;

        public override Bounds Bounds => SpriteHelper.GetBounds(_renderer);

        /// <summary>
        /// Killing tweens on destroy stops a walk mid-way, so its callback does not fire for a
        /// destroyed view.
        /// </summary>
        private void OnDestroy() {
            transform.DOKill();
        }

        public void Walk(Vector2Int from, Vector2Int to, Action callback) {
            Vector3 startPosition = HexHelper.GetTilePosition(from);
            Vector3 endPosition = HexHelper.GetTilePosition(to);
            _renderer.flipX = endPosition.x < startPosition.x;
            transform.position = startPosition;
            transform.DOMove(endPosition, WALKING_TIME).SetEase(Ease.Linear).OnComplete(() => callback?.Invoke());
        }
    }
}
