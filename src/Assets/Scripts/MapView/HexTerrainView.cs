using System;
using UnityEngine;

namespace SOLNEVO
{
    public class HexTerrainView : MonoBehaviour
    {
        public Bounds Bounds => throw new NotImplementedException();

        public void Initialize(HexMap map) {
            throw new NotImplementedException();
        }

        public void UpdateTiles() {
            throw new NotImplementedException();
        }

        public HexTerrain GetTerrain(Vector2Int position) {
            throw new NotImplementedException();
        }

        public void Clear() {
            throw new NotImplementedException();
        }
    }
}
