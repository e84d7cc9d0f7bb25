/*
 * Marks a player's unit as used in a hunt; ConvertFromUnitVO copies the unit's id and owner and
 * leaves id at 0.
 */
namespace Jalriren.VO
{
	public class HuntingUnitVO
	{
		public int id;
		public int unit_id;
		public int player_id;
		
		public static HuntingUnitVO ConvertFromUnitVO(UnitVO vo)
		{
			HuntingUnitVO hvo = new HuntingUnitVO();
			hvo.unit_id = vo.id;
			hvo.player_id = vo.player_id;
			return hvo;
		}
	}
}
