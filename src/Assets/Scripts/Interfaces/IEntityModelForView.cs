/*
 * Read-only entity data that views need (uid, id, hex position, kind and enabled flag); EntityType
 * lists the kinds, with Unknown as the default value.
 */
using UnityEngine;

namespace SOLNEVO
{
	public interface IEntityModelForView
	{
		ulong Uid { get; }
		ulong Id { get; }
		Vector2Int Position { get; }
		EntityType Type { get; }
		bool Enabled { get; }
	}

	public enum EntityType
	{
		Unknown,
		Entity,
		Object,
		Creature,
		CreatureSquad,
		Hero,
		ProximityTrigger,
		SpawnPoint,
		MapZone,
	}
}
