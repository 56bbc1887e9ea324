/*
 * Describes a terrain type: its strategic and tactical movement costs, its selection tint, its
 * draw priority and the tiles that belong to it. When loaded, it stamps itself as the Terrain of
 * each of its tiles, which is how a tile finds its terrain.
 */
using UnityEngine;

namespace SOLNEVO
{
    [CreateAssetMenu(menuName = "Hex/Terrain")]
    public class HexTerrain : ScriptableObject
    {
        [SerializeField] private byte _strategicMovementCost = 5;
        [SerializeField] private byte _tacticalMovementCost = 5;
        [SerializeField] private Color _selectionTint = new Color(1, 1, 1, 0.25f);
        [SerializeField] private HexTile[] _tiles;
        [SerializeField] private int _priority;

        public HexTile[] Tiles => _tiles;
        public int Priority => _priority;

        public byte StrategicMovementCost => _strategicMovementCost;
        public byte TacticalMovementCost => _tacticalMovementCost;
        public Color SelectionTint => _selectionTint;

        private void OnEnable()
        {
            // HexTile.Terrain is not serialized, so this back-reference exists only after the
            // terrain asset is enabled. A tile listed by two terrains keeps whichever one was
            // enabled last.
            foreach (var tile in _tiles)
                tile.Terrain = this;
        }
    }
}
