/*
 * Handler signature carrying the changed entity's view model.
 */
namespace SOLNEVO
{
	public delegate void OnEntityChangeEvent(IEntityModelForView modelForView);
}
