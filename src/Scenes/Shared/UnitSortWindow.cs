using System;
using System.Collections.Generic;
using System.Linq;
using Jalriren.Core;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shared
{
	/// <summary>
	/// Sort window of the unit lists. The type is a SortType and, with the direction, is stored
	/// in SortStatus and saved, so every unit list shares it.
	/// </summary>
	public class UnitSortWindow : SortBase
	{
		/// <summary>
		/// Indexed by SortType. CivLevel has no label, so the window offers no button for it.
		/// </summary>
		public static readonly string[] LABEL = {
			"レベル",
			"戦力",
			"所持枚数",
			"ランク",
			"HP",
			"MP",
			"物理攻撃",
			"魔法攻撃",
			"物理防御",
			"魔法防御",
			"精神",
			"素早さ"
		};

		public override void Initialize(Action onDecide)
		{
			_label = LABEL;

			base.Initialize(onDecide);
			// The saved type is chosen at first; it is stored only when Decide is pressed.
			SetChoiceButton(SavableSingleton<SortStatus>.Instance.unit_sort_type);
		}

		public override void OnClickDecideButton()
		{
			SavableSingleton<SortStatus>.Instance.unit_sort_type = _sortType;
			base.OnClickDecideButton();
		}

		/// <summary>
		/// Puts the window in the middle of the screen instead of where its prefab places it.
		/// </summary>
		public void SetCenter()
		{
			this.GetRectTransform().anchoredPosition = Vector2.zero;
		}

		/// <summary>
		/// isMenu false (party editing) writes the direction as words instead of arrows.
		/// </summary>
		public static void SetSortText(Text sortText, Text ascendingText, bool isMenu = true)
		{
			var sortType = SavableSingleton<SortStatus>.Instance.unit_sort_type;
			sortText.text = sortType < LABEL.Length ? LABEL[sortType] : string.Empty;

			var isAscending = SavableSingleton<SortStatus>.Instance.unit_sort_is_ascending;
			if (isMenu)
			{
				ascendingText.text = isAscending ? "▲" : "▼";
			}
			else
			{
				ascendingText.text = isAscending ? "昇順" : "降順";
			}
		}

		/// <summary>
		/// Flips the direction and saves it at once, without the window.
		/// </summary>
		public static void SortAcsendingChange()
		{
			SavableSingleton<SortStatus>.Instance.unit_sort_is_ascending = !SavableSingleton<SortStatus>.Instance.unit_sort_is_ascending;
			SavableSingleton<SortStatus>.Instance.Save();
		}

		/// <summary>
		/// Orders by the saved type and direction. OrderBy is stable, so units with the same value
		/// keep the input order; a type with no key (CivLevel) returns the input list.
		/// </summary>
		public static List<UnitVO> GetSortedList(List<UnitVO> unitVOs)
		{
			Func<UnitVO, int> key = GetSortKey((SortType)SavableSingleton<SortStatus>.Instance.unit_sort_type);
			if (key == null)
			{
				return unitVOs;
			}
			if (SavableSingleton<SortStatus>.Instance.unit_sort_is_ascending)
			{
				return unitVOs.OrderBy(key).ToList();
			}
			return unitVOs.OrderByDescending(key).ToList();
		}

		/// <summary>
		/// The value UnitFaceIcon shows for each type.
		/// </summary>
		private static Func<UnitVO, int> GetSortKey(SortType sortType)
		{
			switch (sortType)
			{
				case SortType.Level:
					return a => a.job_level;
				case SortType.Power:
					return a => a.power;
				case SortType.Shikihime:
					return a => GetShikihimeNum(a);
				case SortType.Rank:
					return a => a.enhancement_level;
				case SortType.Hp:
					return a => a.max_hp;
				case SortType.Mp:
					return a => a.max_mp;
				case SortType.Attack:
					return a => a.physical_offence;
				case SortType.MAttack:
					return a => a.magical_offence;
				case SortType.Defense:
					return a => a.physical_defence;
				case SortType.MDefense:
					return a => a.magical_defence;
				case SortType.Mind:
					return a => a.total_mind;
				case SortType.Agility:
					return a => a.total_agility;
				default:
					return null;
			}
		}

		/// <summary>
		/// Held items of the unit's shikihime, 0 when none.
		/// </summary>
		private static int GetShikihimeNum(UnitVO unitVO)
		{
			var item = App.core.items.FirstOrDefault(vo => vo.master.kind_code == unitVO.shikihime_code);
			return item == null ? 0 : item.num;
		}
	}
}
