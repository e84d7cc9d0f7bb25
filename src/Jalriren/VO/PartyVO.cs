/*
 * A formed party whose slots are PartyUnitVO entries held in no fixed list order. Readers sort by
 * unit_index, AddUnitVO fills the lowest free index, and RemoveUnitVO leaves a gap. Clone goes
 * through UpdatePartyUnitVOs, which rebuilds every entry, so a clone shares no slot objects with
 * its source.
 */
using System.Collections.Generic;
using UniLinq;

namespace Jalriren.VO
{
	/// <summary>
	/// 編成済みのパーティ。kindとindexで区別する（レイドはkindがレイドのgroup_code）。
	/// </summary>
	public class PartyVO
	{
		/// <summary>kindの値</summary>
		public enum KINDS
		{
			MAIN = 0,
			TOWER = 1,
			SPEED_RUN = 2,
			HUNTING = 3,
		}

		public int id;
		public int index;
		public int kind;
		public List<PartyUnitVO> partyUnitVOs = new List<PartyUnitVO>();

		/// <summary>枠の順のユニットID</summary>
		public List<int> unitIds { get { return partyUnitVOs.OrderBy(a => a.unit_index).Select(a => a.unit_id).ToList(); } }

		/// <summary>枠の順のユニット</summary>
		public List<UnitVO> unitVOs { get { return partyUnitVOs.OrderBy(a => a.unit_index).Select(a => a.unitVO).ToList(); } }

		/// <summary>空いている一番前の枠に入れる</summary>
		public void AddUnitVO(UnitVO unitVO)
		{
			var partyUnitVO = new PartyUnitVO();
			partyUnitVO.unit_id = unitVO.id;
			// For example, with slots at indexes 0, 1 and 3 the loop stops at 2, so the new unit
			// fills the gap left by an earlier removal.
			int unit_index = 0;
			while (partyUnitVOs.Exists(a => a.unit_index == unit_index))
			{
				unit_index++;
			}
			partyUnitVO.unit_index = unit_index;
			partyUnitVOs.Add(partyUnitVO);
		}

		/// <summary>外した枠は空いたままになる</summary>
		public void RemoveUnitVO(UnitVO unitVO)
		{
			// Removes every slot with this unit ID, so duplicate entries for the same unit all go
			// in one call.
			partyUnitVOs.RemoveAll(a => a.unit_id == unitVO.id);
		}

		/// <summary>枠をまるごと差し替える。渡したリストとは共有しない</summary>
		public void UpdatePartyUnitVOs(List<PartyUnitVO> newPartyUnitVOs)
		{
			// Each entry is rebuilt from unit_id and unit_index only, so later edits to either
			// list do not affect the other.
			partyUnitVOs = newPartyUnitVOs.Select(a => new PartyUnitVO { unit_id = a.unit_id, unit_index = a.unit_index }).ToList();
		}

		/// <summary>枠もコピーするので、コピーを編集しても元は変わらない</summary>
		public PartyVO Clone()
		{
			var partyVO = new PartyVO { id = id, index = index, kind = kind };
			// Goes through UpdatePartyUnitVOs so that the clone gets fresh slot objects rather
			// than references to these ones.
			partyVO.UpdatePartyUnitVOs(partyUnitVOs);
			return partyVO;
		}
	}
}
