/*
 * Serializable struct for one edge of BaseGraph, joining an input port and an output port, each
 * named by node guid and port guid. BaseGraph matches a port guid against either end to find the
 * other node, so an edge is read in both directions.
 */
using System;
using UnityEngine;


namespace SOLNEVO
{
    [Serializable]
    public struct NodeConnection
    {
        [SerializeField]
        private NodeConnectionPort _inputPort;
        [SerializeField]
        private NodeConnectionPort _outputPort;

        public NodeConnectionPort InputPort => _inputPort;
        public NodeConnectionPort OutputPort => _outputPort;

        /// <summary>
        /// The struct holds copies of both ports, and they cannot change after construction.
        /// </summary>
        public NodeConnection(NodeConnectionPort inputPort, NodeConnectionPort outputPort)
        {
            _inputPort = inputPort;
            _outputPort = outputPort;
        }

        /// <summary>
        /// Builds both ports from four guids, in the order input node, input port, output node,
        /// output port.
        /// </summary>
        public NodeConnection(string inputNodeGuid, string inputPortGuid, string outputNodeGuid, string outputPortGuid)
        {
            _inputPort = new NodeConnectionPort(inputNodeGuid, inputPortGuid);
            _outputPort = new NodeConnectionPort(outputNodeGuid, outputPortGuid);
        }
    }
}
