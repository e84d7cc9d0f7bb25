using System.Collections.Generic;
using System.Linq;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using Scenes.UnitMenu.UnitsList;
using UnityEngine;

namespace Scenes.Guild
{
	/// <summary>
	/// Picks which of the player's units already sent into the hunt are made ready again, either
	/// free once the recovery time has passed or with a recovery item.
	/// </summary>
	public class SelectRecoverUnitWindow : WindowBase
	{
		[SerializeField] private UnitsListScrollView _unitsListScrollView;
		[SerializeField] private GameObject _noUnitTextGO;

		private bool _useItem;
		private List<HuntingUnitVO> _huntingUnitVOs;
		private List<int> _selectedIds = new List<int>();

		/// <param name="useItem">true to pay with the recovery item rather than wait</param>
		public void Initialize(HuntingVO huntingVO, bool useItem)
		{
			_useItem = useItem;
			_huntingUnitVOs = huntingVO.units.Where(a => a.player_id == App.core.playerVO.id).ToList();
			_selectedIds.Clear();
			_noUnitTextGO.SetActive(_huntingUnitVOs.Count == 0);
			UpdateUnitsList(true);
		}

		/// <summary>
		/// Selected units show plainly; the others are grayed.
		/// </summary>
		private void UpdateUnitsList(bool fixPos)
		{
			var itemVOs = new List<UnitsListItemVO>();
			foreach (var huntingUnitVO in _huntingUnitVOs) {
				var unitVO = App.core.unitVOs.FirstOrDefault(a => a.id == huntingUnitVO.unit_id);
				if (unitVO == null) {
					continue;
				}
				var itemVO = new UnitsListItemVO();
				itemVO.unitVO = unitVO;
				itemVO.onClick = OnClickUnitsListItem;
				bool isSelected = _selectedIds.Contains(huntingUnitVO.id);
				itemVO.color = isSelected ? Color.white : Color.gray;
				itemVO.overlayText = isSelected ? "選択中" : string.Empty;
				itemVOs.Add(itemVO);
			}
			if (fixPos) {
				_unitsListScrollView.Init(itemVOs, true);
			} else {
				_unitsListScrollView.UpdateTable(itemVOs);
			}
		}

		private void OnClickUnitsListItem(UnitVO unitVO)
		{
			var huntingUnitVO = _huntingUnitVOs.First(a => a.unit_id == unitVO.id);
			if (_selectedIds.Contains(huntingUnitVO.id)) {
				_selectedIds.Remove(huntingUnitVO.id);
			} else {
				_selectedIds.Add(huntingUnitVO.id);
			}
			UpdateUnitsList(false);
		}

		public void OnClickDecideButton()
		{
			if (_selectedIds.Count == 0) {
				WindowManager.OpenWithModal(ConfirmWindow.Build("確認", "回復する式姫を選んでください", null, "閉じる"), true);
				return;
			}

			var ids = new List<int>(_selectedIds);
			if (_useItem) {
				App.proxy.huntingProxy.RecoverUnitWithItem(ids, HuntingMasterVO.RECOVER_ITEM_CODE, () => {
					App.proxy.inventoryProxy.LoadInventory(OnRecovered);
				});
			} else {
				App.proxy.huntingProxy.RecoverUnit(ids, OnRecovered);
			}
		}

		/// <summary>
		/// The hunt is loaded again so the screen shows the units and the recovery time as the
		/// server now has them.
		/// </summary>
		private void OnRecovered()
		{
			if (App.core.currentGuildHuntScreen != null) {
				App.core.currentGuildHuntScreen.RefreshScreen();
			}
			AnimationClose(null);
			WindowManager.OpenWithModal(ConfirmWindow.Build("確認", "式姫を回復しました", null, "閉じる"), true);
		}

		public void OnClickCloseButton()
		{
			AnimationClose(null);
		}

		protected override void Dispose()
		{
			base.Dispose();
			Destroy(gameObject);
		}
	}
}
