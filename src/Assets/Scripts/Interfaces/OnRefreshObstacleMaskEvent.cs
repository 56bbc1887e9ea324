/*
 * Parameterless handler signature for an obstacle mask refresh.
 */
namespace SOLNEVO
{
    public delegate void OnRefreshObstacleMaskEvent();
}
