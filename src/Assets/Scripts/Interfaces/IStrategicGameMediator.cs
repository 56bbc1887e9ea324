/*
 * Facade that strategic controllers call into. It exposes the local and current player, the event
 * manager, the locker and the variables. It answers hex queries, plans and performs hero moves,
 * and ends the player's turn. The delegates after the interface give the signatures for hero walk,
 * interaction, squad, day-end and turn-end events.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SOLNEVO.Strategic
{
    public interface IStrategicGameMediator
    {
        Player SelfPlayer { get; }
        Player CurrentPlayer { get; }
        IEventManager EventManager { get; }
        IControllerLocker Locker { get; }
        HexVariablesModel Variables { get; }

        bool IsEmpty(Vector2Int position);
        HexContent GetContent(Vector2Int position);
        /// <summary>
        /// Writes the squads for id into resultSquads, a list the caller owns and can reuse between
        /// calls.
        /// </summary>
        void GetAllSquads(ulong id, List<ICreatureSquadModelForView> resultSquads);

        (IReadOnlyList<(Vector2Int position, int cost)> path, int cost) GetHeroPath(ulong id, Vector2Int target);
        /// <summary>
        /// Fills resultPositions, a caller-owned list, with the hexes that hero id can reach.
        /// </summary>
        void GetReachableByHeroArea(ulong id, List<Vector2Int> resultPositions);
        IHeroModelForView GetAnyHero();
        IHeroModelForView TrySelectHero(Vector2Int position);
        void MoveHero(ulong id, Vector2Int target);
        void EndPlayerTurn();
	}
	
	public delegate void OnHeroStartWalkEvent(ulong id, Player player);
	public delegate void OnHeroWalkEvent(ulong id, Vector2Int start, Vector2Int end);
    public delegate void OnHeroEndWalkEvent(ulong id, Player player);
    /// <summary>
    /// heroId names the hero; id names the other entity in the interaction.
    /// </summary>
    public delegate void OnHeroInteractEvent(ulong heroId , ulong id);
    public delegate void OnHeroModifyCreatureSquadsEvent(ulong id);
    public delegate void OnEndDayEvent(int day);
    public delegate void OnEndTurnEvent(Player player);
}
