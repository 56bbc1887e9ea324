/*
 * Events a tactical battle raises: game start with a position, turn and battle ends per player,
 * fog-of-war updates, and squad changes. Squad events carry either view models or ids, and each
 * move entry also carries the squad's old and new position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SOLNEVO.Tactical
{
	public interface ITacticalEvents
	{
		event Action<Vector2Int> OnStartGame;
		event OnStartTurnEvent OnStartTurn;
		event Action<Player> OnEndTurn;
		event Action<Player> OnEndBattle;
		event OnUpdateFogOfWarEvent OnUpdateFogOfWar;

		event Action<List<ICreatureSquadModelForView>> OnCreatureSquadsCreate;
		event Action<List<(ICreatureSquadModelForView squad, Vector2Int oldPosition, Vector2Int position)>> OnCreatureSquadsMove;
		event Action<List<(ulong, ulong, int, int)>> OnCreatureSquadsRegroup;
		event Action<List<ulong>> OnCreatureSquadsStartAttack;
		event Action<List<ulong>, List<ulong>> OnCreatureSquadsAttackMelee;
		event Action<List<ulong>, List<Vector2Int>> OnCreatureSquadsAttackRanged;
		event Action<List<(ICreatureSquadModelForView, Vector2Int)>> OnCreatureSquadsSurrender;
		event Action<List<ICreatureSquadModelForView>, List<ICreatureSquadModelForView>> OnCreatureSquadsHit;
		event Action<ulong, bool> OnCreatureSquadUpdate;
	}
}
