/*
 * Extends the creature asset with charge settings: a minimum step count (default 3) and a charge
 * damage value (default 2).
 */
using UnityEngine;

namespace SOLNEVO
{
    [CreateAssetMenu(menuName = "Hex/Creatures/Cavalry Creature")]
    public class HexCavalryCreature : HexCreature
    {
        // --- Charge
        
        [Space]
        [SerializeField] private int _minChargeSteps = 3;
        [SerializeField] private float _chargeDamage = 2f;
        
        public int MinChargeSteps => _minChargeSteps;
        public float ChargeDamage => _chargeDamage;
    }
}
