using System;
using UnityEngine;

namespace SOLNEVO
{
    public class HexHeroView : HexEntityView
    {
        public override Bounds Bounds => throw new NotImplementedException();

        public void Walk(Vector2Int from, Vector2Int to, Action callback) {
            throw new NotImplementedException();
        }
    }
}
