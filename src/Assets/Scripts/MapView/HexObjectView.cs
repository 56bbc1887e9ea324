using System;
using UnityEngine;

namespace SOLNEVO
{
    public class HexObjectView : HexEntityView
    {
        public override Bounds Bounds => throw new NotImplementedException();

        public override void Refresh(HexMapView mapView) {
            throw new NotImplementedException();
        }

        public void SetSelectionState(ObjectSelectionState state) {
            throw new NotImplementedException();
        }
    }
}
