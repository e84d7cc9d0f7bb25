/*
 * Shows one titled group of boss toggles for a single raid kind. It also answers the parent filter
 * screen's bulk select, clear, empty-check and commit calls. Each toggle reports clicks back
 * through OnClickListItem.
 */
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Matching
{
	// 種別ボスの一覧を表示するフィルター
	public class RaidKindBossFilterList : MonoBehaviour
	{
		[SerializeField]
		private Text _titleText;

		[SerializeField]
		private RectTransform _title;

		[SerializeField]
		private Transform _enemyListParent;

		[SerializeField]
		private GameObject _bossFilterListItem;

		private const int TITLE_FRAME_HEIFGT = 37;
		private const int TITLE_FRAME_WIDTH_PADDING = 40;

		private List<BossFilterListItem> _filterIconList;

		/// <summary>
		/// Only the first entry per enemy name gets a toggle, so several raids of one boss share a
		/// single item.
		/// </summary>
		public void Initialize(List<RaidMasterVO> raidMasterVOs, string listName)
		{
			_filterIconList = new List<BossFilterListItem>();

			_titleText.text = listName;
			// The title frame grows with the text, for example a preferred width of 120 gives a
			// 160 by 37 frame.
			_title.sizeDelta = new Vector2(_titleText.preferredWidth + TITLE_FRAME_WIDTH_PADDING, TITLE_FRAME_HEIFGT);
			List<string> tmpEnemyNameList = new List<string>();
			foreach (RaidMasterVO raidMasterVO in raidMasterVOs)
			{
				if (!tmpEnemyNameList.Contains(raidMasterVO.enemyUnitMaster.name))
				{
					BossFilterListItem filterList = Instantiate(_bossFilterListItem, _enemyListParent)
						.GetComponent<BossFilterListItem>();
					filterList.Initialize(raidMasterVO, this.OnClickListItem);
					_filterIconList.Add(filterList);
					tmpEnemyNameList.Add(raidMasterVO.enemyUnitMaster.name);
				}
			}

		}

		/// <summary>
		/// Once the last unselected item is turned on, every item flips off. With an empty list the
		/// count is 0 and SetAllState does nothing.
		/// </summary>
		private void OnClickListItem()
		{
			//全て選択で全て選択を解除
			int tmp = 0;
			foreach (BossFilterListItem filterList in _filterIconList)
			{
				if (filterList.isSelect)
				{
					tmp++;
				}
			}
			if (tmp == _filterIconList.Count)
			{
				SetAllState(false);
			}
		}

		/// <summary>
		/// 全選択 or 全て解除ボタンで一括で処理するための
		/// </summary>
		public void SetAllState(bool state)
		{
			foreach (BossFilterListItem filterList in _filterIconList)
				filterList.SetState(state);
		}

		/// <summary>
		/// Returns true for an empty list.
		/// </summary>
		public bool IsAllNotSelected()
		{
			bool isAllNotSelected = true;
			foreach (BossFilterListItem bossFilterList in _filterIconList)
			{
				if (bossFilterList.isSelect)
				{
					isAllNotSelected = false;
					break;
				}
			}
			return isAllNotSelected;
		}
		
		/// <summary>
		/// 保存して閉じるボタンで一括で処理するための
		/// </summary>
		public void DecideStatus()
		{
			foreach (BossFilterListItem filterList in _filterIconList)
				filterList.DecideState();
			
			// Save runs once per list, so a filter screen with three lists saves three times.
			FilterStatus.Instance.Save();
		}
	}
}
