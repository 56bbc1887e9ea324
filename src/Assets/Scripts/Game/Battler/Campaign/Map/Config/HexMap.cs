/*
 * Wraps a map model in an asset that is flagged as either strategic or tactical.
 */
using UnityEngine;


namespace SOLNEVO
{
    [CreateAssetMenu(menuName = "Hex/Map")]
    public class HexMap : ScriptableObject
    {
        [SerializeField] private HexMapModel _model = new HexMapModel();
        [SerializeField] private bool _isStrategic = true;

        public HexMapModel Model => _model;
        public bool IsStrategic => _isStrategic;
        /// <summary>
        /// Built fresh from the model on each read. For example, a model 12 wide and 8 high gives
        /// (12, 8).
        /// </summary>
        public Vector2Int Size => new Vector2Int(_model.Width, _model.Height);

        public void Initialize(HexMapModel model)
        {
            // Replaces the model reference outright.
            _model = model;
        }

        public static HexMap[] GetAll()
        {
            // Loads every HexMap asset under a Resources/Maps folder.
            return Resources.LoadAll<HexMap>("Maps");
        }
    }
}
