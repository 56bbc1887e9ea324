/*
 * Handler signature carrying only the destroyed entity's id.
 */
namespace SOLNEVO
{
	public delegate void OnEntityDestroyEvent(ulong id);
}
