/*
 * Battle start signature; the callback receives the battle's BattleData result.
 */
namespace SOLNEVO
{
	public delegate void OnStartBattleEvent(HexMap map, ulong heroId, ulong enemyId, HexCreatureSquadModel[] enemySquads, bool canRetry, Player beginer, System.Action<BattleData> callback);
}
