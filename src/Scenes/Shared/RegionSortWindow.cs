/*
 * Provides a sort window for region lists, plus static helpers that read the shared SortStatus
 * singleton. region_sort_type selects a TYPE, which is also an index into LABEL, and
 * region_sort_is_ascending sets the direction. Initialize preselects the stored type, and deciding
 * writes the chosen _sortType back before the base handling runs. GetSortedList applies the stored
 * settings, and SetSortText shows them as a label with a ▲ or ▼ arrow.
 */
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.VO;
using UnityEngine.UI;
using System.Linq;

namespace Scenes.Shared
{
	public class RegionSortWindow : SortBase
	{
        public enum TYPE
        {
            LEVEL,
            RARITY,							
            KATAGAMI_NUM
        }
        /// <summary>
        /// Entries must stay in TYPE order, because SetSortText indexes this array with the stored
        /// type as an int.
        /// </summary>
        public static readonly string[] LABEL = { 
        	"レベル", 
        	"レアリティ", 
        	"所持型紙数"
        };


		public override void Initialize(System.Action onDecide)
		{
			// ラベルをセット
			_label	= LABEL;

			base.Initialize(onDecide);
            SetChoiceButton((int)SavableSingleton<SortStatus>.Instance.region_sort_type);
		}


		public override void OnClickDecideButton ()
		{
			SavableSingleton<SortStatus>.Instance.region_sort_type	= _sortType;
			base.OnClickDecideButton();
		}

		public static void SetSortText(Text sortText, Text ascendingText)
		{
			sortText.text	= LABEL[(int)SavableSingleton<SortStatus>.Instance.region_sort_type];

			if (SavableSingleton<SortStatus>.Instance.region_sort_is_ascending)
			{
				ascendingText.text	= "▲";
			}
			else
			{
				ascendingText.text	= "▼";
			}
		}

		public static void SortAcsendingChange()
		{
			// Flips the direction and saves it at once, so callers only need to rebuild their
			// list.
			bool boolean	= !SavableSingleton<SortStatus>.Instance.region_sort_is_ascending;
			
			SavableSingleton<SortStatus>.Instance.region_sort_is_ascending	= boolean;
			SavableSingleton<SortStatus>.Instance.Save();

		}



		public static List<RegionVO> GetSortedList(List<RegionVO> regionVOs)
		{
			// If the stored type matches no case, the input list instance is returned as it is,
			// unsorted.
			List<RegionVO> list = regionVOs;			

			var isAscending = SavableSingleton<SortStatus>.Instance.region_sort_is_ascending;
			switch ((TYPE)SavableSingleton<SortStatus>.Instance.region_sort_type)
			{
				// Every branch first orders by rarity == 5, with false before true. Rarity-5
				// regions therefore always come last, whatever the direction. For example, by
				// rarity, 5,3,4 becomes 3,4,5 ascending and 4,3,5 descending.
				case TYPE.LEVEL : 
					// レアリティ⇒レアリティ内のレベル⇒レアリティ＆終了レベル内の型紙
					if (isAscending)
						list = regionVOs.OrderBy(a => a.unitVO.rarity == 5)
								.ThenBy(a => a.unitVO.job_level)
								.ThenByDescending( a => a.katagami_num)
								.ToList();	
					else
						list = regionVOs.OrderBy(a => a.unitVO.rarity == 5)
								.ThenByDescending(a => a.unitVO.job_level)
								.ThenByDescending( a => a.katagami_num)
								.ToList();	
						break;
				case TYPE.RARITY : 
					// レアリティ⇒レアリティ内のレベル⇒レアリティ＆終了レベル内の型紙
					if (isAscending)
						list = regionVOs.OrderBy(a => a.unitVO.rarity == 5)					// 1.ブロック化された上で
								.ThenBy( a => a.unitVO.rarity)								// 2.レアリティ順
								.ThenByDescending( a => a.katagami_num)							// 3.型紙数の多い順
								.ToList();

						
					else
						list = regionVOs.OrderBy(a => a.unitVO.rarity == 5)					// 1.ブロック化された上で
								.ThenByDescending( a => a.unitVO.rarity)						// 2.レアリティ順
								.ThenByDescending( a => a.katagami_num)							// 3.型紙数の多い順
								.ToList();
					break;
				// OrderBy is a stable sort, so regions with equal katagami counts keep their input
				// order within each block.
				case TYPE.KATAGAMI_NUM : 
					if (isAscending)
						list = regionVOs.OrderBy(a => a.unitVO.rarity == 5)
								.ThenBy( a => a.katagami_num)
								.ToList();
					else
						list = regionVOs.OrderBy(a => a.unitVO.rarity == 5)
								.ThenByDescending( a => a.katagami_num)
								.ToList();
					break;
			}
			return list;
		}
	}
}
