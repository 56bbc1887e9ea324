/*
 * Action graph that also tracks the node being run; that guid is not serialized.
 */
using System;

namespace SOLNEVO
{
    [Serializable]
    public class ActionGraph : BaseGraph
    {
        private string _currentNodeGuid;

        public string CurrentNodeGuid
        {
            get => _currentNodeGuid;
            set => _currentNodeGuid = value;
        }
    }
}
