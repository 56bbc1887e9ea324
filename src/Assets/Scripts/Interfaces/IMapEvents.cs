/*
 * Map change notifications for views: entity creation, movement, destruction, change and
 * activation, terrain changes, and bool or int variable changes by name.
 */
using UnityEngine;

namespace SOLNEVO
{
	public interface IMapEvents
	{
		event OnEntityCreateEvent OnEntityCreate;
		event OnEntityMoveEvent OnEntityMove;
		event OnEntityDestroyEvent OnEntityDestroy;
		event OnEntityChangeEvent OnEntityChange;
		event OnEntitySetActiveEvent OnEntitySetActive;
		event OnHexTerrainChangedEvent OnHexTerrainChanged;

		event OnBoolVariableChangeEvent OnBoolVariableChange;
		event OnIntVariableChangeEvent OnIntVariableChange;
	}
}
