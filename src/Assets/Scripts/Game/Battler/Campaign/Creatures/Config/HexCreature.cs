/*
 * Holds configuration for one creature type: icons, prefabs for the strategic and tactical maps,
 * banner prefabs for own and enemy sides, combat and movement stats, and audio presets for its
 * actions. Values are set in the inspector and exposed read-only. HexDatabase loads every such
 * asset from Resources and indexes it by Uid.
 */
using UnityEngine;

namespace SOLNEVO
{
    [CreateAssetMenu(menuName = "Hex/Creatures/Creature")]
    public class HexCreature : HexUniqueScriptableObject
    {
        // --- Icons
        
        [SerializeField] private Sprite _icon;
        [SerializeField] private Sprite _roundIcon;

        public Sprite Icon => _icon;
        public Sprite RoundIcon => _roundIcon;
        
        /// <summary>
        /// Fallback sprite: uses the SpriteRenderer on the root of the strategic prefab, then on
        /// the root of the tactical prefab, and returns null when neither root has one.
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
        
        // --- Methods

        public HexEntityView GetView(Transform parent, bool isStrategic)
        {            
            // The cast to Object only lets the two prefab types share the conditional. The
            // explicit cast to HexEntityView then requires the chosen prefab to be one, and the
            // unit prefab is not used here. Passing false to SetParent keeps the prefab's local
            // position, rotation and scale under the new parent.
            HexEntityView view = (HexEntityView) Instantiate(isStrategic ? (Object) _strategicMapPrefab : _tacticalMapPrefab);
            view.transform.SetParent(parent, false);
            
            return view;
        }
        
        // --- Strategic view
        
        [SerializeField] private HexCreatureView _strategicMapPrefab;
        [SerializeField] private HexCreatureSquadView _tacticalMapPrefab;
        [SerializeField] private HexCreatureSquadUnitView _tacticalMapUnitPrefab;
        
        public HexCreatureView StrategicMapPrefab => _strategicMapPrefab;
        public HexCreatureSquadView TacticalMapPrefab => _tacticalMapPrefab;
        public HexCreatureSquadUnitView TacticalMapUnitPrefab => _tacticalMapUnitPrefab;

        // --- Banner
        
        [Space]
        [SerializeField] private HexBanerView _selfTacticalBanerPrefab;
        [SerializeField] private HexBanerView _enemyTacticalBanerPrefab;

        public HexBanerView SelfTacticalBanerPrefab => _selfTacticalBanerPrefab;
        public HexBanerView EnemyTacticalBanerPrefab => _enemyTacticalBanerPrefab;

        // --- Stats

        [Space]
        [SerializeField] private float _health = 1f;
        [SerializeField] private float _damage = 1f;
        [SerializeField] private int _visionRange = 5;
        
        [Space]
        [SerializeField] private int _minSoldiersPerHex = 5;
        [SerializeField] private int _maxSoldiersPerHex = 5;
        
        [SerializeField] private int _soldiersPerUnit = 15;
        [SerializeField] private int _stepsPerTurn = 5;
        
        public float Health => _health;
        public float Damage => _damage;
        public int VisionRange => _visionRange;
        
        public int MinSoldiersPerHex => _minSoldiersPerHex;
        public int MaxSoldiersPerHex => _maxSoldiersPerHex;
        
        public int SoldiersPerUnit => _soldiersPerUnit;
        public int StepsPerTurn => _stepsPerTurn;
        
        // --- Audio

        [Space]
        [SerializeField] private AudioPreset _selectSfx;
        /// <summary>
        /// Any of these may be left empty, because AudioHandler.PlaySfx returns without playing
        /// anything for a null preset.
        /// </summary>
        [SerializeField] private AudioPreset _moveSfx;
        [SerializeField] private AudioPreset _meleeAttackSfx;
        [SerializeField] private AudioPreset _hitSfx;
        [SerializeField] private AudioPreset _surrenderSfx;
        [SerializeField] private AudioPreset _deathSfx;
        
        public AudioPreset SelectSfx => _selectSfx;
        public AudioPreset MoveSfx => _moveSfx;
        public AudioPreset MeleeAttackSfx => _meleeAttackSfx;
        public AudioPreset HitSfx => _hitSfx;
        public AudioPreset SurrenderSfx => _surrenderSfx;
        public AudioPreset DeathSfx => _deathSfx;
    }
}
