/*
 * An interaction carrying an ActionGraph, which starts empty for each instance.
 */
using UnityEngine;

namespace SOLNEVO
{
    public class ActionInteraction : BaseInteraction
    {
        [SerializeField] private ActionGraph _graph = new();

        public ActionGraph Graph => _graph;
    }
}
