/*
 * Remaining HP and MP of a unit during a tower run, with a factory for units that start fresh.
 */
namespace Jalriren.VO
{
	/// <summary>
	/// 塔攻略中のユニットの残りHP・SP。
	/// </summary>
	public class TowerUnitVO
	{
		public int id;
		public int unit_id;
		public int hp;
		public int mp;

		/// <summary>
		/// 塔の記録がまだないユニット用。最大HP・SPのまま。id stays 0.
		/// </summary>
		public static TowerUnitVO ConvertFromUnitVO(UnitVO vo)
		{
			TowerUnitVO tvo = new TowerUnitVO();
			tvo.unit_id = vo.id;
			// Copies the unit's maximums, so a new entry starts at full HP and MP.
			tvo.hp = vo.max_hp;
			tvo.mp = vo.max_mp;
			return tvo;
		}
	}
}
