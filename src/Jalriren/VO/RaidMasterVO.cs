/*
 * Master row for a cooperative raid, with enemy group codes and required ranks stored as six flat
 * fields, one per difficulty. enemyGroupCodeDic gathers the group fields into a new dictionary on
 * each read, and the lookup methods go from difficulty to group code to the first enemy unit in
 * App.core's enemy data. Empty start or end strings become open bounds.
 */
using System;
using System.Collections.Generic;
using UniLinq;
using Jalriren.Core;

namespace Jalriren.VO
{
	/// <summary>
	/// レイド（協力戦）のマスター。難易度ごとに敵グループと必要ランクを持つ。マスターのキーは "rails_masters"。
	/// </summary>
	[Serializable]
	public class RaidMasterVO
	{
		/// <summary>難易度。1から6（難易度ボタンの並び順）</summary>
		public enum Difficulty
		{
			EASY = 1,
			NORMAL = 2,
			HARD = 3,
			VERY_HARD = 4,
			SUPER_HARD = 5,
			EXTREME_HARD = 6,
		}

		/// <summary>
		/// Labels for the difficulty buttons, keyed by the Difficulty enum rather than the raw int.
		/// </summary>
		public static readonly Dictionary<Difficulty, string> diffcultyLabel = new Dictionary<Difficulty, string> {
			{ Difficulty.EASY, "初級" },
			{ Difficulty.NORMAL, "中級" },
			{ Difficulty.HARD, "上級" },
			{ Difficulty.VERY_HARD, "最上級" },
			{ Difficulty.SUPER_HARD, "超級" },
			{ Difficulty.EXTREME_HARD, "極級" },
		};

		public int code;
		public int kind;				//1:本日のボス 2:通常ボス 3:イベントボス
		public int group_code;			//編成するパーティの種別
		public int job_kind;
		public bool playable;
		public bool is_event;
		public string description;
		public bool able_to_use_item;	//APの代わりにアイテムで挑める
		public int required_ap;
		public int required_item_code;
		public int required_item_num;
		public string beginning_at_str;
		public string end_at_str;

		// 難易度ごとの敵グループ。0なら設定なし
		public int easy_enemy_group_code;
		public int normal_enemy_group_code;
		public int hard_enemy_group_code;
		public int very_hard_enemy_group_code;
		public int super_hard_enemy_group_code;
		public int extreme_hard_enemy_group_code;

		// 難易度ごとの必要ランク。0以下なら制限なし
		public int easy_required_rank;
		public int normal_required_rank;
		public int hard_required_rank;
		public int very_hard_required_rank;
		public int super_hard_required_rank;
		public int extreme_hard_required_rank;

		public DateTime beginning_at
		{
			// An empty start string means DateTime.MinValue, so there is no lower bound.
			get { return !string.IsNullOrEmpty(beginning_at_str) ? DateTime.Parse(beginning_at_str) : DateTime.MinValue; }
		}
		public DateTime end_at
		{
			// An empty end string means DateTime.MaxValue, so there is no upper bound.
			get { return !string.IsNullOrEmpty(end_at_str) ? DateTime.Parse(end_at_str) : DateTime.MaxValue; }
		}

		public Dictionary<Difficulty, int> enemyGroupCodeDic
		{
			get
			{
				// Builds a new dictionary on every read, so callers may change it freely, but
				// loops that call it repeatedly rebuild it each time.
				return new Dictionary<Difficulty, int> {
					{ Difficulty.EASY, easy_enemy_group_code },
					{ Difficulty.NORMAL, normal_enemy_group_code },
					{ Difficulty.HARD, hard_enemy_group_code },
					{ Difficulty.VERY_HARD, very_hard_enemy_group_code },
					{ Difficulty.SUPER_HARD, super_hard_enemy_group_code },
					{ Difficulty.EXTREME_HARD, extreme_hard_enemy_group_code },
				};
			}
		}

		/// <summary>ボス。設定のある最初の難易度の敵グループの先頭</summary>
		public EnemyUnitMasterVO enemyUnitMaster
		{
			// Takes the first entry with a positive group code, so at least one difficulty must
			// have a group for First to return a value.
			get { return EnemyUnitMasterFromDifficulty(enemyGroupCodeDic.First(a => a.Value > 0).Key); }
		}

		public int GetDifficultyEnemyGroupCode(int difficulty)
		{
			int code;
			// A difficulty outside the enum, such as 7, misses the dictionary and TryGetValue
			// leaves code at 0.
			enemyGroupCodeDic.TryGetValue((Difficulty)difficulty, out code);
			return code;
		}

		public int GetDifficultyRequiredRank(int difficulty)
		{
			// Uses the same difficulty mapping as the group fields, and values outside 1 to 6
			// return 0.
			switch ((Difficulty)difficulty)
			{
				case Difficulty.EASY: return easy_required_rank;
				case Difficulty.NORMAL: return normal_required_rank;
				case Difficulty.HARD: return hard_required_rank;
				case Difficulty.VERY_HARD: return very_hard_required_rank;
				case Difficulty.SUPER_HARD: return super_hard_required_rank;
				case Difficulty.EXTREME_HARD: return extreme_hard_required_rank;
			}
			return 0;
		}

		public bool IsEnoughRank(Difficulty difficulty)
		{
			// An unmapped difficulty requires rank 0, so any player with a rank of 0 or more
			// passes.
			return App.core.playerVO.rank >= GetDifficultyRequiredRank((int)difficulty);
		}

		/// <summary>その難易度の敵グループの先頭の敵</summary>
		public EnemyUnitMasterVO EnemyUnitMasterFromDifficulty(Difficulty difficulty)
		{
			// A difficulty with no group looks up enemy group 0 here.
			var enemyGroup = App.core.enemyGroupMasterVOs[GetDifficultyEnemyGroupCode((int)difficulty)];
			// The boss is the first code in enemy_unit_codes, so the group must list at least one
			// unit.
			return App.core.enemyUnitMasterDic[enemyGroup.enemy_unit_codes.First()];
		}

		/// <summary>どれかの難易度でその敵グループが出るレイド</summary>
		public static List<RaidMasterVO> GetMasterFromEnemyGroupCode(int enemyGroupCode)
		{
			// Because 0 marks an unset difficulty, passing 0 matches every raid that has any
			// difficulty unset.
			return MasterVO.Instance.RaidMasterVOs.Where(vo => vo.enemyGroupCodeDic.ContainsValue(enemyGroupCode)).ToList();
		}
	}
}
