/*
 * Holds an AI order naming a squad and the squad it should move towards and attack, with both IDs
 * set only through the constructor.
 */
using UnityEngine;

namespace SOLNEVO.Tactical
{
	public class AIMoveTowardsAndAttackTask : AITask
	{
		[SerializeField] private ulong _squadId;
		[SerializeField] private ulong _targetSquadId; // Target to attack and move towards
		public ulong SquadId => _squadId;
		public ulong TargetSquadId => _targetSquadId;

		public AIMoveTowardsAndAttackTask() { } // Parameterless constructor

		public AIMoveTowardsAndAttackTask(ulong squadId, ulong targetSquadId)
		{
			_squadId = squadId;
			_targetSquadId = targetSquadId;
		}
	}
}
