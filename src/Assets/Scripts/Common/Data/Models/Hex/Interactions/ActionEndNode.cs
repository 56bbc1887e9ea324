/*
 * Marker node with no behaviour; reaching it ends a graph run.
 */
using System;

namespace SOLNEVO
{
    [Serializable]
    public class ActionEndNode : BaseNode
    {
    }
}
