/*
 * Map-wide trigger: while Enabled, its action graph runs for the red player on every turn switch.
 */
using System;
using UnityEngine;

namespace SOLNEVO
{
    [Serializable]
    public class HexGlobalTriggerModel
    {
        [SerializeField] private ActionGraph _graph = new();
        [SerializeField] private bool _enabled = true;

        public ActionGraph Graph => _graph;
        public bool Enabled => _enabled;
    }
}
