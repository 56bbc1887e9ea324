/*
 * Interaction that holds one inspector-set text, read-only through Text.
 */
using UnityEngine;


namespace SOLNEVO
{
    public class MessageInteraction : BaseInteraction, IMessageInteractionForView
    {
        [SerializeField] private string _text;

        public string Text => _text;
    }
}
