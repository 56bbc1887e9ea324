/*
 * Configures a hero asset with an icon, a daily step budget on the strategic map, and two view
 * prefabs, one for the strategic map and one for the tactical map. AnySprite and GetView both
 * choose between those two prefabs. AnySprite reads a sprite from a prefab, and GetView spawns a
 * new instance of one.
 */
using UnityEngine;

namespace SOLNEVO
{
    [CreateAssetMenu(menuName = "Hex/Hero")]
    public class HexHero : HexUniqueScriptableObject
    {
        // --- Icon

        [SerializeField] private Sprite _icon;
        
        // --- Moving properties
        
        [Header("Properties")]
        [SerializeField] private int _strategicMapStepsPerDay = 5;
        
        // --- Views

        [SerializeField] private HexHeroView _strategicMapPrefab;
        [SerializeField] private HexHeroView _tacticalMapPrefab;
        
        /// <summary>
        /// Tries the strategic prefab first and then the tactical one. It returns the sprite of the
        /// first prefab with a SpriteRenderer on its root object, or null if both are unset or
        /// neither has one.
        /// </summary>
        public Sprite AnySprite
        {
            get
            {
                SpriteRenderer sr;
                
                if (_strategicMapPrefab != null && _strategicMapPrefab.TryGetComponent(out sr))
                {
                    return sr.sprite;
                }
                
                if (_tacticalMapPrefab != null && _tacticalMapPrefab.TryGetComponent(out sr))
                {
                    return sr.sprite;
                }

                return null;
            }
        }

        public HexHeroView GetView(Transform parent, bool isStrategic)
        {
            // Creates a new copy on every call. The flag chooses which prefab is copied.
            HexHeroView heroView = Instantiate(isStrategic ? _strategicMapPrefab : _tacticalMapPrefab);
            // Passing false keeps the prefab's local position, rotation and scale under the new
            // parent, rather than preserving its world pose.
            heroView.transform.SetParent(parent, false);
            
            return heroView;
        }
        
        public HexHeroView StrategicMapPrefab => _strategicMapPrefab;
        public HexHeroView TacticalMapPrefab => _tacticalMapPrefab;
        
        // --- Moving Getters

        public int StrategicMapStepsPerDay => _strategicMapStepsPerDay;
    }
}
