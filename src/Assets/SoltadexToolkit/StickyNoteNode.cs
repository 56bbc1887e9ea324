/*
 * Graph node that adds a serialized text string with no public accessor.
 */
using UnityEngine;


namespace SOLNEVO
{
    public class StickyNoteNode : BaseNode
    {
        [SerializeField]
        private string _text;
    }
}
