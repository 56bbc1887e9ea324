using System;
using UnityEngine;

namespace SOLNEVO
{
    public class HexCreatureView : HexEntityView
    {
        public override Bounds Bounds => throw new NotImplementedException();
    }
}
