/*
 * Handler signature carrying the newly created entity's view model.
 */
namespace SOLNEVO
{
	public delegate void OnEntityCreateEvent(IEntityModelForView modelForView);
}
