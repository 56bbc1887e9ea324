/*
 * A single tile asset with a unique id and a sprite, whose Terrain is filled in at runtime by its
 * owning HexTerrain.
 */
using UnityEngine;

namespace SOLNEVO
{
    [CreateAssetMenu(menuName = "Hex/Tile")]
    public class HexTile : HexUniqueScriptableObject
    {
        [SerializeField] private Sprite _sprite;

        public Sprite Sprite => _sprite;

        public HexTerrain Terrain { get; set; }
    }
}
