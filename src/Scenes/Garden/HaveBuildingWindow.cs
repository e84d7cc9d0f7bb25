/*
 * Slide-in panel that lists the garden objects the player owns, filtered by tab. Initialize stores
 * the owned item list and the caller's click handler, then selects the ALL tab. Each refresh
 * filters _itemVOs by the current tab and wraps each item in a HaveBuildingIconVO. Its setNum
 * counts the matching objects already placed in App.core.gardenObjectVOs, and the list is then
 * handed to the scroll view. Icon clicks go through OnClickBuildingIcon, which may slide the panel
 * out before forwarding the click. The open button reloads the list when needed and then toggles
 * between OpenTween and CloseTween.
 */
using System;
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.Sound;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UniRx;
using Scenes.Garden;
using Jalriren.SceneController;

using Scenes.Shared;

using UniLinq;

namespace Scenes.Garden {
	public class HaveBuildingWindow : MonoBehaviour {
		[SerializeField] HaveBuildingScrollView _scrollView;
		[SerializeField] GameObject _tabGroupGO;
		/// <summary>
		/// Set only in the tween completion handlers, so it keeps its old value while a slide is
		/// still running.
		/// </summary>
		bool _isOpen;
		List<ItemVO> _itemVOs;
		Action<HaveBuildingIconVO, PointerEventData> _onclickIcon;

		[SerializeField] Texture2D _selectedTabBg;
		[SerializeField] Texture2D _notSelectedTabBg;

		[SerializeField] Text _notHaveObjectText;

		enum TAB
		{
			ALL,
			ITEM,
			OBJECT,
			CARPET
		}
		/// <summary>
		/// Holds a TAB value as an int and persists between calls, so UpdateScrollView(-1) reuses
		/// the last chosen tab.
		/// </summary>
		int _currentTab;

		public void Initialize(List<ItemVO> itemVOs, Action<HaveBuildingIconVO, PointerEventData> onclickIcon)
		{
			_onclickIcon = onclickIcon;
			_itemVOs = itemVOs;
			OnClickTab((int)TAB.ALL);
		}

		/// <summary>
		/// A tabType other than -1 switches tabs and rebuilds the scroll view with Init. A value of
		/// -1 keeps the current tab and only refreshes the cells through UpdateCells.
		/// </summary>
		public void UpdateScrollView(int tabType = -1) {
			if (tabType != -1) {
				_currentTab = tabType;
			}

			// The type used for filtering comes from a GardenObjectVO built from each item's
			// master. The ALL tab matches no case, so it keeps the whole list.
			Func<ItemVO, GardenObjectVO> gardenObjectVOBuilder = (itemVO) => {return new GardenObjectVO(itemVO.master);};

			List<ItemVO> itemVOs = _itemVOs;
			List<HaveBuildingIconVO> iconVOs;

			switch (_currentTab) {
				case (int)TAB.ITEM:
					itemVOs = itemVOs.Where(a =>
					{
						var data = gardenObjectVOBuilder(a);
						if(data.type == GardenObjectVO.TYPE.ITEM)
							return true;
						else
							return false;
					}).ToList();
					break;
				case (int)TAB.OBJECT:
					itemVOs = itemVOs.Where(a =>
					{
						var data = gardenObjectVOBuilder(a);
						if(data.type == GardenObjectVO.TYPE.OBJECT)
							return true;
						else
							return false;
					}).ToList();
					break;
				case (int)TAB.CARPET:
					itemVOs = itemVOs.Where(a =>
					{
						var data = gardenObjectVOBuilder(a);
						if(data.type == GardenObjectVO.TYPE.CARPET)
							return true;
						else
							return false;
					}).ToList();
					break;
			}

			iconVOs = ConvertVOListToIconVOList(itemVOs);

			if (tabType != -1) {
				_scrollView.Init(iconVOs, true);
			} else {
				_scrollView.UpdateCells(iconVOs);
			}

			SetNotHaveObjectText(iconVOs.Count == 0, (TAB)_currentTab);
		}

		void OnClickBuildingIcon(HaveBuildingIconVO haveBuildingIconVO, PointerEventData pointerEventData) {
			// The panel slides out only when not every owned copy is already placed. For example,
			// totalHaveNum 3 with setNum 2 closes it, while 3 with 3 leaves it open. The handler
			// is called in both cases.
			if (haveBuildingIconVO.setNum != haveBuildingIconVO.totalHaveNum) {
				CloseTween();
			}
			_onclickIcon(haveBuildingIconVO, pointerEventData);
		}

		private List<HaveBuildingIconVO> ConvertVOListToIconVOList(List<ItemVO> itemVOs) {
			var iconVOs = new List<HaveBuildingIconVO>();

			foreach (var itemVO in itemVOs) {
				HaveBuildingIconVO vo = new HaveBuildingIconVO();
				vo.haveObjectCode = itemVO.item_code;
				vo.itemVO = itemVO;
				vo.totalHaveNum = itemVO.num;
				iconVOs.Add(vo);
				vo.onClick = OnClickBuildingIcon;
			}

			// Each placed garden object adds one to the first icon with the same item code. Placed
			// objects that have no matching owned icon are skipped.
			foreach (var gardenVO in App.core.gardenObjectVOs) {
				var ret = iconVOs.FirstOrDefault(item => item.haveObjectCode == gardenVO.item_code);
				if (ret != null) {
					ret.setNum++;
				}
			}

			return iconVOs;
		}

		void OpenTween()
		{
			var tween = (this.transform as RectTransform)
				.anchoredPositionTo(
					.2f, new Vector2(0f, 0f), GoEaseType.CubicIn);
			tween.setOnCompleteHandler((t) => {t.destroy();
				_isOpen = true;
			});
		}

		public void CloseTween() {
			var tween = (this.transform as RectTransform)
				.anchoredPositionTo(
					.2f, new Vector2(820f, 0f), GoEaseType.CubicIn);
			tween.setOnCompleteHandler((t) => {t.destroy();
				_isOpen = false;
			});
		}

		public void OnClickTab(int tabType)
		{
			UpdateScrollView(tabType);

			// Children of _tabGroupGO are matched to tabType by their order, so their sibling
			// order must follow the TAB enum.
			var tabIndex = 0;
			foreach (Transform tab in _tabGroupGO.transform)
			{
				if (tabIndex == tabType) {
					tab.GetComponent<RawImage>().texture = _selectedTabBg;
				} else {
					tab.GetComponent<RawImage>().texture = _notSelectedTabBg;
				}
				tabIndex++;
			}
		}

		void SetNotHaveObjectText(bool active, TAB tabType) {
			if (_notHaveObjectText.gameObject.activeSelf != active) {
				_notHaveObjectText.gameObject.SetActive(active);
			}

			if (!active) {
				return;
			}

			switch (tabType) {
				case TAB.ALL:
					_notHaveObjectText.text = "置物を所持していません";
					break;
				case TAB.ITEM:
					_notHaveObjectText.text = "置物小を所持していません";
					break;
				case TAB.OBJECT:
					_notHaveObjectText.text = "置物大を所持していません";
					break;
				case TAB.CARPET:
					_notHaveObjectText.text = "敷物を所持していません";
					break;
			}
		}

		public void OnClickOpenButton()
		{
			// When the held list has fewer entries than the app's full item list, it is reloaded
			// from App.core.items, keeping only garden-object kinds. The view is then refreshed
			// without changing the tab.
			if (_itemVOs.Count < App.core.items.Count) {
				_itemVOs = App.core.items.FindAll(vo => vo.master.kind == (int)ItemMasterVO.ITEM_KIND.GARDEN_OBJECT);
				UpdateScrollView(-1);
			}

			if (_isOpen) {
				CloseTween();
			} else {
				OpenTween();
			}
		}
	}
}
