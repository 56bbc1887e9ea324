/*
 * Holds a battle's winner and the self side's squads, the shape delivered to the battle-start
 * callback.
 */
using System.Collections.Generic;

namespace SOLNEVO
{
	public class BattleData
	{
		public Player Winner;
		public List<HexCreatureSquadModel> SelfSquads;

		public BattleData(Player winner, List<HexCreatureSquadModel> selfSquads)
		{
			Winner = winner;
			SelfSquads = selfSquads;
		}
	}
}
