/*
 * Entry node of an action graph: running it only moves the current node to whatever its output
 * port connects to.
 */
using System;
using UnityEngine;

namespace SOLNEVO
{
    [Serializable]
    public class ActionStartNode : BaseNode, IFlowNode
    {
        [SerializeField] private string _outputPort;

        public void Execute(IActionContext context)
        {
            context.Graph.CurrentNodeGuid = context.Graph.GetConnectedNodeGuid(_outputPort);
        }
    }
}
