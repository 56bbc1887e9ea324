/*
 * Read-only squad data for views: owning player, parent squad id, unit list, current and maximum
 * health, living unit count and a HasAction flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SOLNEVO
{
	public interface ICreatureSquadModelForView : IEntityModelForView
	{
		ulong ParentSquadId { get; }
		Player Player { get; }
		List<HexCreatureSquadModel.UnitData> Units { get; }
		float Health { get; }
		float MaxHealth { get; }
		int AliveUnitCount { get; }
		bool HasAction { get; }
	}
}
