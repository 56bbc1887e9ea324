/*
 * A ScriptableObject base class that gives derived assets a serialized 64-bit id, readable but not
 * settable in code.
 */
using UnityEngine;

namespace SOLNEVO
{
    public class HexUniqueScriptableObject : ScriptableObject
    {
        [SerializeField] private ulong _uid;

        public ulong Uid => _uid;
    }
}
