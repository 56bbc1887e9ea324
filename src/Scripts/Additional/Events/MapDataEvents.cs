/*
 * Holds the obstacle-mask refresh event and raises it for subscribers.
 */
namespace SOLNEVO
{
    public class MapDataEvents : IMapDataEvents
    {
	    public event OnRefreshObstacleMaskEvent OnRefreshObstacleMask;

	    public void CallOnRefreshObstacleMask() => OnRefreshObstacleMask?.Invoke();
    }
}
