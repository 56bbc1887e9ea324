/*
 * Inspector-set data for an interaction that starts a battle: the HexMap to fight on and a list of
 * enemy entries. Each entry pairs a HexCreature with a count. Nothing here checks for nulls or for
 * counts of zero or less.
 */
using System;
using UnityEngine;


namespace SOLNEVO
{
    public class StartBattleInteraction : BaseInteraction
    {
        [Serializable]
        public class EnemyData
        {
            [SerializeField] private HexCreature _creature;
            [SerializeField] private int _count;

            public HexCreature Creature => _creature;
            public int Count => _count;
        }

        [SerializeField] private HexMap _map;
        [SerializeField] private EnemyData[] _enemies;

        public HexMap Map => _map;
        public EnemyData[] Enemies => _enemies;
    }
}
