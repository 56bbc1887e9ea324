/*
 * Raises OnRefreshObstacleMask, a parameterless signal about the obstacle mask.
 */
namespace SOLNEVO
{
    public interface IMapDataEvents
    {
        event OnRefreshObstacleMaskEvent OnRefreshObstacleMask;
	}
}
