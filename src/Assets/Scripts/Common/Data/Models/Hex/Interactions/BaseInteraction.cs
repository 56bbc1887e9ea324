/*
 * An empty serializable abstract base for interactions that implements IBaseInteractionForView.
 */
using System;

namespace SOLNEVO
{
    [Serializable]
    public abstract class BaseInteraction : IBaseInteractionForView
    {
    }
}
