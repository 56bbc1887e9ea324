/*
 * Creature view whose bounds are those of its assigned sprite renderer.
 */
using UnityEngine;

namespace SOLNEVO
{
    public class HexCreatureView : HexEntityView
    {
        [SerializeField] private SpriteRenderer _renderer;

        public override Bounds Bounds => SpriteHelper.GetBounds(_renderer);
    }
}
