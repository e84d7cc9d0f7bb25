/*
 * Lists the lower-rank emblems so one can be picked for production, with the first entry
 * preselected and shown in the detail module. Choosing an entry replaces the single selection,
 * refreshes the detail panel and enables the decide button only for emblems with a shikihime.
 * Deciding opens ProduceEmblemDetailScreen for the selection.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.UI;
using Scenes.Shared;
using Scenes.Produce;

namespace Jalriren.SceneController {
	public class ProduceEmblemSelectScreen : ScreenBase {
		[SerializeField]
		private EmblemListScrollView _emblemListScrollView = null;
		[SerializeField]
		private EmblemDetailModule _emblemDetailModule = null;
		[SerializeField]
		private GameObject _produceEmblemDetailScreenPrefab = null;
		[SerializeField]
		private ShadingButton _decideButton = null;

		private List<EmblemVO> _emblemVOs = new List<EmblemVO>();
		/// <summary>
		/// Mask supplied by the caller; OnDisable switches it off when this screen is disabled.
		/// </summary>
		private Mask _prevMask = null;

		public void Initialize(Mask prevMask = null) {
			if (prevMask != null) {
				_prevMask = prevMask;
			}

			CreateEmblemList();
			// Precondition: at least one emblem master must be lower rank, since index 0 here and
			// First() below throw on an empty list.
			_emblemDetailModule.SetData(_emblemVOs[0]);
			//nowブルーストーン強化できない事象対策
			_emblemDetailModule.SetFavoriteButton(false);
		}

		// 対象の愛用武器リストをセットして表示
		private void CreateEmblemList() {
			var emblemMasterVOs = MasterVO.Instance.EmblemMasterVOs.Where(vo => vo.isLowerRankEmblem)
				.OrderByDescending(vo => vo.isComposingOnly)
				.OrderByDescending(vo => vo.hasShikihime).ToList();

			_emblemVOs.Clear();
			foreach (EmblemMasterVO masterVO in emblemMasterVOs) {
				var vo = new EmblemVO();
				vo.CreateFrom(masterVO);
				_emblemVOs.Add(vo);
			}

			// The scroll view's initial selection holds only the first emblem's code.
			var list = new List<int>();
			list.Add(_emblemVOs.First().emblem_code);
			_emblemListScrollView.Initialize(_emblemVOs, this.OnClickEmblemItem, true, list, EmblemListScrollView.ShadowState.none, true);

			bool set = _emblemListScrollView.FindSelectedEmblem().master.hasShikihime;
			_decideButton.interactable = set;
		}

		public void OnClickEmblemItem(EmblemListItem emblemListItem) {
			_emblemListScrollView._selectedList.Clear();
			_emblemListScrollView._selectedList.Add(emblemListItem.emblemVO.emblem_code);
			_emblemListScrollView.SetCursors();

			_emblemDetailModule.SetData(emblemListItem.emblemVO);
			bool set = emblemListItem.emblemVO.master.hasShikihime;
			_decideButton.interactable = set;
		}

		public void OnClickDecideButton() {
			var produceEmblemDetailScreen = Instantiate(_produceEmblemDetailScreenPrefab).GetComponent<ProduceEmblemDetailScreen>();
			produceEmblemDetailScreen.Initialize(_emblemListScrollView.FindSelectedEmblem());

			ScreenManager.Open(produceEmblemDetailScreen, false, false, true,true);
		}

		private void OnDisable() {
			if (_prevMask != null) {
				_prevMask.enabled = false;	//logのPadding ErrorでEnableにはできない
			}
		}
	}
}
