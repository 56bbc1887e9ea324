/*
 * Strategic-layer events: game start, day and turn boundaries, fog-of-war and obstacle mask
 * refreshes, hero walk and interaction steps, hero squad changes and battle start.
 */
using UnityEngine.Localization;

namespace SOLNEVO.Strategic
{
	public interface IStrategicEvents
	{
		event OnStartGameEvent OnStartGame;

		event OnStartDayEvent OnStartDay;
		/// <summary>
		/// OnEndDay uses the same signature as OnStartDay.
		/// </summary>
		event OnStartDayEvent OnEndDay;

		event OnStartTurnEvent OnStartTurn;
		event OnEndTurnEvent OnEndTurn;

		event OnUpdateFogOfWarEvent OnUpdateFogOfWar;
		event OnRefreshObstacleMaskEvent OnRefreshObstacleMask;

		event OnHeroStartWalkEvent OnHeroStartWalk;
		event OnHeroWalkEvent OnHeroWalk;
		event OnHeroEndWalkEvent OnHeroEndWalk;
		event OnHeroInteractEvent OnHeroInteract;
		event OnHeroModifyCreatureSquadsEvent OnHeroModifyCreatureSquads;

		event OnStartBattleEvent OnStartBattle;
    }
}
