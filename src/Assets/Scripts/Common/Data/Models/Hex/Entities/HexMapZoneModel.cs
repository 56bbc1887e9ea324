/*
 * Stores a zone as an anchor position plus a list of relative points, and maps each point to a
 * grid cell by converting the anchor to axial coordinates, adding the point, then converting back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;

namespace SOLNEVO
{
    [MovedFrom(false, null, null, "HexMapZoneModel")]
    public class HexMapZoneModel : HexEntityModel
    {
        [SerializeField, HideInInspector] private List<Vector2Int> _points = new();

        public override EntityType Type => EntityType.MapZone;

        public List<Vector2Int> Points => _points;

        public HexMapZoneModel()
        {
        }

        public HexMapZoneModel(ulong id, Vector2Int position)
        {
            _id = id;
            _position = position;
        }

        /// <summary>
        /// Points are axial offsets from the anchor, and an index outside the list throws.
        /// </summary>
        public Vector2Int GetPosition(int index) => HexHelper.AxialToOdd(HexHelper.OddToAxial(_position) + _points[index]);
    }
}
