/*
 * Inspector-set data for a capturable building: the owning player and a list of named resource
 * amounts. The player starts as Player.Unknown and is the only value code can change at runtime.
 */
using System;
using UnityEngine;


namespace SOLNEVO
{
    public class CapturableBuildingInteraction : BaseInteraction
    {
        [Serializable]
        public class ResourceGenerationData
        {
            [SerializeField] private string _name;
            [SerializeField] private int _amount;

            public string Name => _name;
            public int Amount => _amount;
        }

        /// <summary>
        /// Names and amounts are read-only from code, and nothing here checks for duplicate names.
        /// </summary>
        [SerializeField] private ResourceGenerationData[] _resourcesGeneration;
        [SerializeField] private Player _player = Player.Unknown;

        public Player Player { get => _player; set => _player = value; }
        public ResourceGenerationData[] ResourcesGeneration => _resourcesGeneration;
    }
}
