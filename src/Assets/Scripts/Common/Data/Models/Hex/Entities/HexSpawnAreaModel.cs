/*
 * Stores a spawn area for one Player as an anchor position plus relative points, and resolves each
 * point to a grid cell through axial coordinates as the map zone model does.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;

namespace SOLNEVO
{
    [MovedFrom(false, null, null, "HexSpawnPointModel")]
    public class HexSpawnAreaModel : HexEntityModel
    {
        [SerializeField, HideInInspector] private List<Vector2Int> _points = new();
        [SerializeField] private Player _player;

        /// <summary>
        /// Reports SpawnPoint even though the class describes an area.
        /// </summary>
        public override EntityType Type => EntityType.SpawnPoint;

        public Player Player => _player;
        public List<Vector2Int> Points => _points;

        public HexSpawnAreaModel()
        {
        }

        public HexSpawnAreaModel(ulong id, Vector2Int position)
        {
            _id = id;
            _position = position;
        }

        /// <summary>
        /// Example: an anchor whose axial form is (2,3) and a point (1,-1) give axial (3,2), which
        /// is converted back to offset form.
        /// </summary>
        public Vector2Int GetPosition(int index) => HexHelper.AxialToOdd(HexHelper.OddToAxial(_position) + _points[index]);
    }
}
