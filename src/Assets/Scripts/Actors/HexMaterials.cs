/*
 * Gives one shared material set for tiles, tile masks, objects in their reachable, hovered and
 * invisible states, and creatures. The asset is loaded lazily through a static Instance property,
 * and the getters just expose the inspector-assigned fields.
 */
using UnityEngine;

namespace SOLNEVO
{
    [CreateAssetMenu(menuName = "Hex/Materials")]
    public class HexMaterials : ScriptableObject
    {
        [SerializeField] private Material _tileMaterial;
        [SerializeField] private Material _tileMaskMaterial;
        [SerializeField] private Material _objectMaterial;
        [SerializeField] private Material _objectReachableMaterial;
        [SerializeField] private Material _objectHoveredMaterial;
        [SerializeField] private Material _objectInvisibleMaterial;
        [SerializeField] private Material _creatureMaterial;
        
        
        private static HexMaterials _instance;
        public static HexMaterials Instance
        {
            get
            {
                // On first access this loads every HexMaterials asset under any Resources folder
                // and caches the first one. If none exists, indexing the empty array throws, and
                // with several assets the one picked depends on load order.
                if(_instance == null)
                    _instance = Resources.LoadAll<HexMaterials>("")[0];
                return _instance;
            }
        }
        
        public Material TileMaterial => _tileMaterial;
        public Material TileMaskMaterial => _tileMaskMaterial;
        public Material ObjectMaterial => _objectMaterial;
        public Material ObjectReachableMaterial => _objectReachableMaterial;
        public Material ObjectHoveredMaterial => _objectHoveredMaterial;
        public Material ObjectInvisibleMaterial => _objectInvisibleMaterial;
        public Material CreatureMaterial => _creatureMaterial;
    }
}
