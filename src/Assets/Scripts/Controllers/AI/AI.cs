/*
 * Provides the abstract base for AI controllers, which bind to one Player and keep a serialized
 * dictionary of tasks keyed by ulong. Subclasses build their queue in PrepareTaskQueue and hand
 * tasks out through GetNextTask.
 */
using System;
using UnityEngine;

namespace SOLNEVO
{
    [Serializable]
    public abstract class AIController
    {
        [SerializeField] private Player _player;
        [SerializeField] private SerializableDictionary<ulong, AITask> _tasks = new SerializableDictionary<ulong, AITask>();


        public abstract void PrepareTaskQueue();

        public abstract AITask GetNextTask();

        public Player Player => _player;
        
        public AIController(Player player)
        {
            _player = player;
        }
    }

    [Serializable]
    public abstract class AITask
    {
        protected AITask()
        {
        }
    }
}
