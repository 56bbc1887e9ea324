/*
 * Graph branch node that compares one global map variable, looked up by id, with a stored value
 * and moves the graph's current node along the true or false port.
 */
using System;
using UnityEngine;

namespace SOLNEVO
{
    [Serializable]
    public class ActionCheckVariableNode : BaseNode, IConditionNode, IFlowNode
    {
        [SerializeField] private ulong _id;
        [SerializeField] private string _name;
        [SerializeField] private VariableType _type;
        [SerializeField] private bool _boolValue;
        [SerializeField] private int _intValue;
        [SerializeField] private string _truePort;
        [SerializeField] private string _falsePort;

        public ulong Id
        {
            get => _id;
            set => _id = value;
        }

        public string Name => _name;
        public VariableType Type => _type;

        public bool Evaluate(IActionContext context)
        {
            var variables = context.Map.GlobalVariables;
            // Only the field matching the type is compared: an Int node with value 3 takes the
            // true branch when the variable holds 3, and any non-Bool type is compared as Int.
            return _type == VariableType.Bool ? variables.GetBool(_id) == _boolValue : variables.GetInt(_id) == _intValue;
        }

        public void Execute(IActionContext context)
        {
            context.Graph.CurrentNodeGuid = context.Graph.GetConnectedNodeGuid(Evaluate(context) ? _truePort : _falsePort);
        }
    }
}
