/*
 * Stores a node graph as a list of nodes and a list of connections that refer to nodes by guid,
 * and answers lookups over them. Each connection joins an input port and an output port, and each
 * port names a node guid and a port guid. The queries scan the connection list in order and turn
 * guids back into nodes through GetNode. A connection that names a guid not in the node list
 * therefore resolves to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace SOLNEVO
{
    [Serializable]
    public class BaseGraph
    {
        /// <summary>
        /// SerializeReference lets this list keep BaseNode subclasses, such as StickyNoteNode, as
        /// their own types when serialized.
        /// </summary>
        [SerializeReference]
        private List<BaseNode> _nodes = new List<BaseNode>();
        [SerializeField]
        private List<NodeConnection> _connections = new List<NodeConnection>();
        public List<BaseNode> Nodes => _nodes;
        public List<NodeConnection> Connections => _connections;

        public BaseNode GetNode(string guid) => _nodes.FirstOrDefault(n => n.Guid == guid);

        /// <summary>
        /// An empty opposite node guid counts as not connected, the same as no match.
        /// </summary>
        public bool IsConnected(string portGuid) => !string.IsNullOrEmpty(GetConnectedNodeGuid(portGuid));

        public BaseNode GetConnectedNode(string portGuid)
        {
            string connectedNodeGuid = GetConnectedNodeGuid(portGuid);

            if (connectedNodeGuid != null)
                return GetNode(connectedNodeGuid);

            return null;
        }

        /// <summary>
        /// Returns the opposite node guid of the first connection whose input or output port guid
        /// matches, so a port with several connections reports only one. Returns null when nothing
        /// matches.
        /// </summary>
        public string GetConnectedNodeGuid(string portGuid)
        {
            foreach (NodeConnection connection in _connections)
            {
                if (connection.InputPort.PortGuid == portGuid)
                    return connection.OutputPort.NodeGuid;

                if (connection.OutputPort.PortGuid == portGuid)
                    return connection.InputPort.NodeGuid;
            }

            return null;
        }

        /// <summary>
        /// Gathers the node at the other end of every connection touching this node, in either
        /// direction. The hash set drops duplicates, and a guid with no matching node adds null.
        /// </summary>
        public HashSet<BaseNode> GetChildren(BaseNode node)
        {
            HashSet<BaseNode> children = new HashSet<BaseNode>();

            string guid = node.Guid;

            foreach (NodeConnection connection in _connections)
            {
                if (connection.InputPort.NodeGuid == guid)
                    children.Add(GetNode(connection.OutputPort.NodeGuid));
                else if (connection.OutputPort.NodeGuid == guid)
                    children.Add(GetNode(connection.InputPort.NodeGuid));
            }

            return children;
        }

        /// <summary>
        /// Returns the first node in list order that is assignable to T, or default(T) when there
        /// is none.
        /// </summary>
        public T GetAnyNodeOfType<T>() => _nodes.OfType<T>().FirstOrDefault();
    }
}
