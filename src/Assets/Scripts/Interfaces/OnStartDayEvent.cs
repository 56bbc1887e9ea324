/*
 * Day start signature carrying the day number.
 */
namespace SOLNEVO
{
	public delegate void OnStartDayEvent(int day);
}
