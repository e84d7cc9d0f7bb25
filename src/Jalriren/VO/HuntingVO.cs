/*
 * Tracks a player's progress on one hunting entry: its stage, delivered item count, remaining
 * enemy HP and barrier, messages and units already used. The master row is fetched through
 * hunting_code on every read. CreateFinishedHuntingVO builds a snapshot whose counts are filled
 * from that master according to the stage.
 */
using System.Collections.Generic;
using System;
using UniLinq;

namespace Jalriren.VO
{
	public class HuntingVO
	{
		/// <summary>プレイヤーが挑戦できるハンティング種別</summary>
		public enum STATUS
		{
			/// <summary>納品</summary>
			SUPPLYING = 1,
			/// <summary>討伐</summary>
			HUNTING = 2,
			/// <summary>達成</summary>
			HUNTED = 3,
		}

		public int hunting_code;
		public int hunting_group_code;
		public int status;
		public int item_num;
		public int enemy_hp;
		public int enemy_barrier_hp;
		public List<HuntingMessageVO> messages = new List<HuntingMessageVO>();
		public List<HuntingUnitVO> units = new List<HuntingUnitVO>();
		public DateTime next_huntable_at = DateTime.MinValue;	//クールタイム終了時刻
		public DateTime last_recovered_at = DateTime.MinValue;	//前回回復時刻
		
		public HuntingMasterVO masterVO
		{
			get
			{
				return MasterVO.Instance.HuntingMasterDic[hunting_code];
			}
		}
		public bool inCoolTime
		{
			get
			{
				// True whenever next_huntable_at holds anything other than MinValue; the current
				// time is not compared here.
				if(next_huntable_at.CompareTo(DateTime.MinValue) == 0)
					return false;
				else
					return true;
			}
		}
		
		public bool isIncludeUsedUnit(List<int> ids)
		{
			// True when any used unit's unit_id appears in ids; an empty ids list gives false.
			var linq = from a in units where ids.Contains(a.unit_id) select a;
			return linq.Count() > 0;
		}
		public bool isUsedUnit(int unit_id)
		{
			var linq = from a in units where a.unit_id == unit_id select a;
			return linq.FirstOrDefault() != null;
		}

		
		public static HuntingVO CreateFinishedHuntingVO(int code, int status, List<HuntingMessageVO> messages)
		{
			HuntingVO vo = new HuntingVO();
			vo.hunting_code = code;
			vo.status = status;
			// hunting_code is assigned before this switch because every case reads masterVO
			// through it. A status outside the three values leaves item_num and both HP fields at
			// 0.
			switch(status)
			{
			// Supplying stage: the required item count in full and the first enemy unit at full HP
			// and barrier.
			case (int)HuntingVO.STATUS.SUPPLYING:
				vo.item_num = vo.masterVO.required_item_num;
				vo.enemy_hp = vo.masterVO.enemy_unit_master.max_hp;
				vo.enemy_barrier_hp = vo.masterVO.enemy_unit_master.attribute_barrier_hp;
				break;
			case (int)HuntingVO.STATUS.HUNTING:
				vo.item_num = vo.masterVO.required_item_num;
				vo.enemy_hp = 0;
				vo.enemy_barrier_hp = 0;
				break;
			case (int)HuntingVO.STATUS.HUNTED:
				vo.item_num = 0;
				vo.enemy_hp = 0;
				vo.enemy_barrier_hp = 0;
				break;
			}
			// Messages go into the new object's own list, so later changes to the passed list do
			// not reach it.
			foreach(var message in messages)
			{
				vo.messages.Add(message);
			}
			return vo;
		}

	}
}
