/*
 * Event hub for the strategic layer, covering game, day and turn boundaries, fog-of-war updates,
 * hero walks and interactions, squad changes and battle starts. Each Call method skips the invoke
 * when no one is subscribed.
 */
using UnityEngine;

namespace SOLNEVO.Strategic
{
    public class StrategicEvents : IStrategicEvents
    {
	    public event OnStartGameEvent OnStartGame;
	    public event OnStartDayEvent OnStartDay;
	    /// <summary>
	    /// OnEndDay reuses the OnStartDayEvent delegate type, so handlers of both take the same day
	    /// argument.
	    /// </summary>
	    public event OnStartDayEvent OnEndDay;
	    public event OnStartTurnEvent OnStartTurn;
	    public event OnEndTurnEvent OnEndTurn;
	    public event OnUpdateFogOfWarEvent OnUpdateFogOfWar;
	    public event OnRefreshObstacleMaskEvent OnRefreshObstacleMask;
	    public event OnHeroStartWalkEvent OnHeroStartWalk;
	    public event OnHeroWalkEvent OnHeroWalk;
	    public event OnHeroEndWalkEvent OnHeroEndWalk;
	    public event OnHeroInteractEvent OnHeroInteract;
	    public event OnHeroModifyCreatureSquadsEvent OnHeroModifyCreatureSquads;
	    public event OnStartBattleEvent OnStartBattle;

	    public void CallOnStartGame() => OnStartGame?.Invoke();
	    public void CallOnStartDay(int day) => OnStartDay?.Invoke(day);
	    public void CallOnEndDay(int day) => OnEndDay?.Invoke(day);
	    public void CallOnStartTurn(Player player) => OnStartTurn?.Invoke(player);
	    public void CallOnEndTurn(Player player) => OnEndTurn?.Invoke(player);
	    /// <summary>
	    /// The mask is a flat bool array, passed with a Vector2Int size for reading it as a grid.
	    /// </summary>
	    public void CallOnUpdateFogOfWar(bool[] mask, Vector2Int size) => OnUpdateFogOfWar?.Invoke(mask, size);
	    public void CallOnHeroStartWalk(ulong id, Player player) => OnHeroStartWalk?.Invoke(id, player);
	    public void CallOnHeroWalk(ulong id, Vector2Int start, Vector2Int end) => OnHeroWalk?.Invoke(id, start, end);
	    public void CallOnHeroEndWalk(ulong id, Player player) => OnHeroEndWalk?.Invoke(id, player);
	    public void CallOnHeroInteract(ulong heroId, ulong id) => OnHeroInteract?.Invoke(heroId, id);
	    public void CallOnHeroModifyCreatureSquads(ulong id) => OnHeroModifyCreatureSquads?.Invoke(id);

	    /// <summary>
	    /// The callback travels with the event so the handler can report a BattleData outcome back
	    /// to the raiser; with no subscriber, the callback is never called.
	    /// </summary>
	    public void CallOnStartBattle(HexMap map, ulong heroId, ulong enemyId, HexCreatureSquadModel[] enemySquads, bool canRetry, Player beginer, System.Action<BattleData> callback)
		    => OnStartBattle?.Invoke(map, heroId, enemyId, enemySquads, canRetry, beginer, callback);
    }
}
