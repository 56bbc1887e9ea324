/*
 * Extends HexCreature with ranged attack data: the range values (1 and 2 by default), the ranged
 * damage, an attack sound and a projectile sprite. It only stores these values, and any use of
 * them lies with its callers.
 */
using UnityEngine;

namespace SOLNEVO
{
    [CreateAssetMenu(menuName = "Hex/Creatures/Ranged Creature")]
    public class HexRangedCreature : HexCreature
    {
        [Space]
        [SerializeField] private int _range = 1;
        [SerializeField] private int _maxRange = 2;
        [SerializeField] private float _rangedDamage = 1;
        [SerializeField] private AudioPreset _rangedAttackSfx;
        [SerializeField] private Sprite _projectile;

        public AudioPreset RangedAttackSfx => _rangedAttackSfx;
        public int Range => _range;
        public int MaxRange => _maxRange;
        public float RangedDamage => _rangedDamage;
        public Sprite Projectile => _projectile;
    }
}
