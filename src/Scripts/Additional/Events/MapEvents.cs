/*
 * Event hub for map changes. Handlers subscribe to the events, and code raises them through the
 * Call methods, each of which does nothing when no handler is subscribed.
 */
namespace SOLNEVO
{
    public class MapEvents : IMapEvents
    {
	    public event OnEntityCreateEvent OnEntityCreate;
	    public event OnEntityMoveEvent OnEntityMove;
	    public event OnEntityDestroyEvent OnEntityDestroy;
	    public event OnEntityChangeEvent OnEntityChange;
	    public event OnEntitySetActiveEvent OnEntitySetActive;
	    public event OnHexTerrainChangedEvent OnHexTerrainChanged;
	    public event OnBoolVariableChangeEvent OnBoolVariableChange;
	    public event OnIntVariableChangeEvent OnIntVariableChange;

	    public void CallOnEntityCreate(IEntityModelForView modelForView) => OnEntityCreate?.Invoke(modelForView);
	    public void CallOnEntityChange(IEntityModelForView modelForView) => OnEntityChange?.Invoke(modelForView);
	    public void CallOnEntitySetActive(ulong id, bool active) => OnEntitySetActive?.Invoke(id, active);
	    /// <summary>
	    /// Variable changes carry the variable's name with its new value, so one handler can serve
	    /// every bool or int variable.
	    /// </summary>
	    public void CallOnBoolVariableChange(string name, bool newValue) => OnBoolVariableChange?.Invoke(name, newValue);
	    public void CallOnIntVariableChange(string name, int newValue) => OnIntVariableChange?.Invoke(name, newValue);
    }
}
