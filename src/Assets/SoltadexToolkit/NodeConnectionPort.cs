/*
 * Value-type end of a connection, pairing a node guid with the guid of one port on that node.
 * Fields are set only through the constructor, and a default instance holds null guids.
 */
using System;
using UnityEngine;


namespace SOLNEVO
{
    [Serializable]
    public struct NodeConnectionPort
    {
        [SerializeField]
        private string _nodeGuid;
        [SerializeField]
        private string _portGuid;

        public string NodeGuid => _nodeGuid;
        public string PortGuid => _portGuid;

        public NodeConnectionPort(string nodeGuid, string portGuid)
        {
            _nodeGuid = nodeGuid;
            _portGuid = portGuid;
        }
    }
}
