/*
 * An empty asset type created from the Hex/Castle menu and referenced by factions.
 */
using UnityEngine;

namespace SOLNEVO
{
    [CreateAssetMenu(menuName = "Hex/Castle")]
    public class HexCastle : ScriptableObject
    {
    }
}
