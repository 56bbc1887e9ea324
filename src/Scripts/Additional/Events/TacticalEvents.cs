/*
 * Event hub for a tactical battle, covering start, turns, end of battle, fog of war, and squad
 * creation, movement, regrouping, attacks, surrender, hits and per-squad updates. Every event has
 * a matching Call method that forwards its arguments unchanged and does nothing without
 * subscribers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SOLNEVO.Tactical
{
    public class TacticalEvents : ITacticalEvents
    {
	    public event Action<Vector2Int> OnStartGame;
	    public event OnStartTurnEvent OnStartTurn;
	    public event Action<Player> OnEndTurn;
	    public event Action<Player> OnEndBattle;
	    public event OnUpdateFogOfWarEvent OnUpdateFogOfWar;
	    public event Action<List<ICreatureSquadModelForView>> OnCreatureSquadsCreate;
	    /// <summary>
	    /// Move entries are named tuples of squad, old position and new position.
	    /// CallOnCreatureSquadsMove takes the unnamed form, which converts because tuple names
	    /// don't change the type.
	    /// </summary>
	    public event Action<List<(ICreatureSquadModelForView squad, Vector2Int oldPosition, Vector2Int position)>> OnCreatureSquadsMove;
	    /// <summary>
	    /// Regroup entries are unnamed tuples of two ulongs and two ints, so their order is the
	    /// only contract between raiser and handler.
	    /// </summary>
	    public event Action<List<(ulong, ulong, int, int)>> OnCreatureSquadsRegroup;
	    public event Action<List<ulong>> OnCreatureSquadsStartAttack;
	    public event Action<List<ulong>, List<ulong>> OnCreatureSquadsAttackMelee;
	    /// <summary>
	    /// Ranged attacks give target hex positions instead of squad ids.
	    /// </summary>
	    public event Action<List<ulong>, List<Vector2Int>> OnCreatureSquadsAttackRanged;
	    public event Action<List<(ICreatureSquadModelForView, Vector2Int)>> OnCreatureSquadsSurrender;
	    /// <summary>
	    /// Hit events carry two squad lists, which CallOnCreatureSquadsHit receives as targets and
	    /// allTargets.
	    /// </summary>
	    public event Action<List<ICreatureSquadModelForView>, List<ICreatureSquadModelForView>> OnCreatureSquadsHit;
	    /// <summary>
	    /// The bool is a has-action flag, the same kind of value HexBanerView.UpdateAction takes to
	    /// show or hide its icon.
	    /// </summary>
	    public event Action<ulong, bool> OnCreatureSquadUpdate;

	    public void CallOnStartGame(Vector2Int spawnAreaPosition) => OnStartGame?.Invoke(spawnAreaPosition);
	    public void CallOnStartTurn(Player player) => OnStartTurn?.Invoke(player);
	    public void CallOnEndTurn(Player player) => OnEndTurn?.Invoke(player);
	    public void CallOnEndBattle(Player winner) => OnEndBattle?.Invoke(winner);
	    public void CallOnUpdateFogOfWar(bool[] mask, Vector2Int size) => OnUpdateFogOfWar?.Invoke(mask, size);
	    public void CallOnCreatureSquadsCreate(List<ICreatureSquadModelForView> squads) => OnCreatureSquadsCreate?.Invoke(squads);
	    public void CallOnCreatureSquadsMove(List<(ICreatureSquadModelForView, Vector2Int, Vector2Int)> data) => OnCreatureSquadsMove?.Invoke(data);
	    public void CallOnCreatureSquadsRegroup(List<(ulong, ulong, int, int)> data) => OnCreatureSquadsRegroup?.Invoke(data);
	    public void CallOnCreatureSquadsStartAttack(List<ulong> targetIds) => OnCreatureSquadsStartAttack?.Invoke(targetIds);
	    public void CallOnCreatureSquadsAttackMelee(List<ulong> ids, List<ulong> targetIds) => OnCreatureSquadsAttackMelee?.Invoke(ids, targetIds);
	    public void CallOnCreatureSquadsAttackRanged(List<ulong> ids, List<Vector2Int> targets) => OnCreatureSquadsAttackRanged?.Invoke(ids, targets);
	    public void CallOnCreatureSquadsSurrender(List<(ICreatureSquadModelForView, Vector2Int)> data) => OnCreatureSquadsSurrender?.Invoke(data);
	    public void CallOnCreatureSquadsHit(List<ICreatureSquadModelForView> targets, List<ICreatureSquadModelForView> allTargets) => OnCreatureSquadsHit?.Invoke(targets, allTargets);
	    public void CallOnCreatureSquadUpdate(ulong id, bool hasAction) => OnCreatureSquadUpdate?.Invoke(id, hasAction);
    }
}
