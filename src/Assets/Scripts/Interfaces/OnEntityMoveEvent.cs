/*
 * Handler signature for a move: entity id, hex position and offset.
 */
namespace SOLNEVO
{
	public delegate void OnEntityMoveEvent(ulong id, UnityEngine.Vector2Int position, UnityEngine.Vector2 offset);
}
