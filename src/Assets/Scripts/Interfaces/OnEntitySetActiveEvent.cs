/*
 * Handler signature that sets an entity's active state by id.
 */
namespace SOLNEVO
{
	public delegate void OnEntitySetActiveEvent(ulong id, bool active);
}
