using System;
using System.Collections.Generic;
using System.Linq;
using Jalriren.Core;
using Jalriren.VO;
using UnityEngine.UI;

namespace Scenes.Shared
{
	/// <summary>
	/// Sort window of the key ring lists. Type and direction are stored in SortStatus and saved;
	/// the favourites filter (isFavorited) lasts only while the app runs.
	/// </summary>
	public class KeyRingSortWindow : SortBase
	{
		public enum TYPE
		{
			ID,
			RARITY,
			LEVEL
		}

		/// <summary>
		/// The order must match TYPE, since labels are indexed by the stored sort type.
		/// </summary>
		public static readonly string[] LABEL = {
			"入手順",
			"レアリティ",
			"レベル"
		};

		/// <summary>
		/// true lists only favourite key rings.
		/// </summary>
		public static bool isFavorited;

		public override void Initialize(Action onDecide)
		{
			_label = LABEL;

			base.Initialize(onDecide);
			SetChoiceButton(SavableSingleton<SortStatus>.Instance.keyRing_sort_type);
		}

		public override void OnClickDecideButton()
		{
			SavableSingleton<SortStatus>.Instance.keyRing_sort_type = _sortType;
			base.OnClickDecideButton();
		}

		public static void SetSortText(Text sortText, Text ascendingText)
		{
			sortText.text = LABEL[SavableSingleton<SortStatus>.Instance.keyRing_sort_type];
			ascendingText.text = SavableSingleton<SortStatus>.Instance.keyRing_sort_is_ascending ? "▲" : "▼";
		}

		/// <summary>
		/// Flips the direction and saves it at once, without the window.
		/// </summary>
		public static void SortAcsendingChange()
		{
			SavableSingleton<SortStatus>.Instance.keyRing_sort_is_ascending = !SavableSingleton<SortStatus>.Instance.keyRing_sort_is_ascending;
			SavableSingleton<SortStatus>.Instance.Save();
		}

		/// <summary>
		/// Leaves out non-favourites while isFavorited is set, then orders by the saved type and
		/// direction. OrderBy is stable, so rings with the same value keep the input order; an
		/// unknown type keeps the input order.
		/// </summary>
		public static List<KeyRingVO> GetSortedList(List<KeyRingVO> keyRingVOs)
		{
			var list = keyRingVOs.Where(a => !isFavorited || a.favorited);

			Func<KeyRingVO, int> key;
			switch ((TYPE)SavableSingleton<SortStatus>.Instance.keyRing_sort_type)
			{
				case TYPE.ID:
					key = a => a.id;
					break;
				case TYPE.RARITY:
					key = a => a.master.rarity;
					break;
				case TYPE.LEVEL:
					key = a => a.level;
					break;
				default:
					return list.ToList();
			}
			if (SavableSingleton<SortStatus>.Instance.keyRing_sort_is_ascending)
			{
				return list.OrderBy(key).ToList();
			}
			return list.OrderByDescending(key).ToList();
		}
	}
}
