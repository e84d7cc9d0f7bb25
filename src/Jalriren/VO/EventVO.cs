/*
 * Player's progress in one event: event code and current area code.
 */
namespace Jalriren.VO
{
	public class EventVO
	{
		
		public int event_code;

		public int current_area_code;
	}

}
