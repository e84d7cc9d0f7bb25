/*
 * Lets the player pick which raid bosses and difficulties to filter on, then either commits the
 * choice or refuses to close. Initialize splits the raid master list by kind into up to three boss
 * lists, plus one difficulty list. The select-all and clear-all buttons fan out to every list.
 * Closing through the save button checks the selection first; ScreenClose then commits each list,
 * runs the caller's callback, refreshes the matching-list flag and closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Matching
{
	public class RaidFilterScreen : WindowBase
	{
		[SerializeField]
		private GameObject _raidKindBossList;

		[SerializeField]
		private Transform _raidBossListParent;

		[SerializeField]
		private DifficultyList _difficultyList;

		private List<RaidKindBossFilterList> _filterModule;
		private Action _callBack;

		/// <summary>
		/// Tapping the modal background closes the window directly without DecideStatus, so pending
		/// toggles are not committed.
		/// </summary>
		public override Action onClickModal
		{
			get { return () => Close(); }
		}


		/// <summary>
		/// Must run before any button handler, since they all iterate _filterModule. A kind with no
		/// entries gets no list at all, so the list count can be 0 to 3, in the order kind 1, 2, 3.
		/// </summary>
		public void Initialize(List<RaidMasterVO> raidMasterVOs, Action callBack)
		{
			_callBack = callBack;
			_filterModule = new List<RaidKindBossFilterList>();
			List<RaidMasterVO> todayRaidMasterVOs = raidMasterVOs.Where(vo => vo.kind == 1)
				.ToList();
			if (todayRaidMasterVOs.Count > 0)
			{
				RaidKindBossFilterList todayBossList = Instantiate(_raidKindBossList, _raidBossListParent)
					.GetComponent<RaidKindBossFilterList>();
				todayBossList.Initialize(todayRaidMasterVOs, "本日の協力戦");
				_filterModule.Add(todayBossList);
			}


			List<RaidMasterVO> normalRaidMasterVOs = raidMasterVOs.Where(vo => vo.kind == 2)
				.ToList();
			if (normalRaidMasterVOs.Count > 0)
			{
				RaidKindBossFilterList normalBossList = Instantiate(_raidKindBossList, _raidBossListParent)
					.GetComponent<RaidKindBossFilterList>();
				normalBossList.Initialize(normalRaidMasterVOs, "強敵討伐協力戦");
				_filterModule.Add(normalBossList);
			}

			List<RaidMasterVO> eventRaidMasterVOs = raidMasterVOs.Where(vo => vo.kind == 3)
				.ToList();
			if (eventRaidMasterVOs.Count > 0)
			{
				RaidKindBossFilterList eventBossList = Instantiate(_raidKindBossList, _raidBossListParent)
					.GetComponent<RaidKindBossFilterList>();
				eventBossList.Initialize(eventRaidMasterVOs, "イベント協力戦");
				_filterModule.Add(eventBossList);
			}
			_difficultyList.Initialize();
		}

		/// <summary>
		/// 全選択ボタンを押した時の制御
		/// </summary>
		public void OnClickAllSelectButton()
		{
			foreach (RaidKindBossFilterList list in _filterModule)
			{
				list.SetAllState(true);
			}
			_difficultyList.SetAllState(true);
		}

		/// <summary>
		/// 全解除ボタンを押した時の制御
		/// </summary>
		public void OnClickAllReleaseButton()
		{
			foreach (RaidKindBossFilterList list in _filterModule)
			{
				list.SetAllState(false);
			}
			_difficultyList.SetAllState(false);
		}

		/// <summary>
		/// 保存して閉じるボタンの押した時の制御
		/// </summary>
		public void OnClose()
		{
			// Each unselected category appends one line; an empty message means both checks
			// passed.
			string tmpMessage = string.Empty;
			// Stays true when _filterModule is empty, so having no boss lists also counts as
			// nothing selected.
			bool isAllNoneBossSelected = true;
			foreach (RaidKindBossFilterList list in _filterModule)
			{
				if (!list.IsAllNotSelected())
				{
					isAllNoneBossSelected = false;
					break;
				}
			}
			if (isAllNoneBossSelected)
			{
				tmpMessage += "\t\t\t・対象ボス\n";
			}

			if (_difficultyList.IsAllNotSelected())
			{
				tmpMessage += "\t\t\t・難易度\n";
			}
			
			// With a warning pending the window stays open and nothing is committed; the player
			// must fix the selection and press again.
			if (!string.IsNullOrEmpty(tmpMessage))
			{
				tmpMessage = "以下のものが選択されていません\n\n" + tmpMessage;
				ConfirmWindow window = ConfirmWindow.Build("注意", tmpMessage, null, "閉じる");
				WindowManager.OpenWithModal(window, true);
			}
			else
			{
				ScreenClose();
			}
		}

		/// <summary>
		/// The commit happens before the callback, so the caller's room-list rebuild reads the
		/// saved filter state.
		/// </summary>
		private void ScreenClose()
		{
			foreach (RaidKindBossFilterList list in _filterModule)
				list.DecideStatus();
			_difficultyList.DecideStatus();
			if (_callBack != null)
			{
				_callBack();
			}
			App.core.UpdateExistenceMatchingList();
			this.Close();
		}

		protected override void Dispose()
		{
			base.Dispose();
			UnityEngine.Object.Destroy(this.gameObject);
		}
	}
}
