/*
 * Graph node that writes a stored bool or int into a global map variable by id, raises the
 * matching change event by name, then advances to the connected node.
 */
using System;
using UnityEngine;

namespace SOLNEVO
{
    [Serializable]
    public class ActionModifyVariableNode : BaseNode, IFlowNode
    {
        [SerializeField] private ulong _id;
        [SerializeField] private string _name;
        [SerializeField] private VariableType _type;
        [SerializeField] private bool _boolValue;
        [SerializeField] private int _intValue;
        [SerializeField] private string _outputPort;

        public ulong Id
        {
            get => _id;
            set => _id = value;
        }

        public string Name => _name;
        public VariableType Type => _type;

        public void Execute(IActionContext context)
        {
            var variables = context.Map.GlobalVariables;
            var events = context.EventManager.Get<MapEvents>();
            // Any non-Bool type is written as Int; events carry the node's name rather than its
            // id.
            if (_type == VariableType.Bool)
            {
                variables.SetBool(_id, _boolValue);
                events.CallOnBoolVariableChange(_name, _boolValue);
            }
            else
            {
                variables.SetInt(_id, _intValue);
                events.CallOnIntVariableChange(_name, _intValue);
            }

            context.Graph.CurrentNodeGuid = context.Graph.GetConnectedNodeGuid(_outputPort);
        }
    }
}
