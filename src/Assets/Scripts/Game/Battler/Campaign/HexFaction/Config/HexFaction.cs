/*
 * Groups one castle with arrays of heroes and creatures into a faction asset that is edited in the
 * inspector.
 */
using UnityEngine;

namespace SOLNEVO
{
    [CreateAssetMenu(menuName = "Hex/Faction")]
    public class HexFaction : ScriptableObject
    {
        // --- General
        
        [SerializeField] private HexCastle _castle;
        [SerializeField] private HexHero[] _heroes;
        [SerializeField] private HexCreature[] _creatures;
    }
}
