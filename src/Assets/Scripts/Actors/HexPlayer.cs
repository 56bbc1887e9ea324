/*
 * Holds a player's starting variables model as an asset and exposes it read-only.
 */
using UnityEngine;

namespace SOLNEVO
{
    [CreateAssetMenu(menuName = "Hex/Player")]
    public class HexPlayer : ScriptableObject
    {
        [SerializeField] private HexVariablesModel _variables;

        public HexVariablesModel Variables => _variables;
    }
}
