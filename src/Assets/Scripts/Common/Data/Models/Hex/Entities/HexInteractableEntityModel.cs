/*
 * Base for entities a hero can interact with; the interaction is held unserialized, and
 * IsInteractable is true only while one is set.
 */
using System;

namespace SOLNEVO
{
    [Serializable]
    public abstract class HexInteractableEntityModel : HexEntityModel
    {
        private BaseInteraction _interaction;

        public BaseInteraction Interaction
        {
            get => _interaction;
            set => _interaction = value;
        }

        public bool IsInteractable => _interaction != null;
    }
}
