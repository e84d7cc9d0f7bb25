/*
 * One party slot, linking a unit ID to a position.
 */
using UniLinq;
using Jalriren.Core;

namespace Jalriren.VO
{
	/// <summary>
	/// パーティの1枠。unit_indexは枠の位置（0から）。
	/// </summary>
	public class PartyUnitVO
	{
		/// <summary>
		/// unitVO searches App.core.unitVOs linearly on each read, so it reflects later changes to
		/// that list.
		/// </summary>
		public int unit_id;
		public int unit_index;

		/// <summary>自分のユニットから毎回引く。持っていなければ null</summary>
		public UnitVO unitVO { get { return App.core.unitVOs.FirstOrDefault(vo => vo.id == unit_id); } }
	}
}
