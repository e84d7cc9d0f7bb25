/*
 * Screen for picking and selling KeyRingVO entries from the player's list. Initialize fills the
 * scroll view with the list sorted by KeyRingSortWindow's static sort settings, shows the held/max
 * count, and switches to the empty layout when there is nothing to show. The scroll view's
 * _selectedList of ids is the selection state that the click, remove and sell handlers all read or
 * change. Selling checks the selection, may warn first, then opens ProduceSellConfirmWindow. That
 * window calls Initialize and OnClickRemoveButton on this screen after the sale. The extension
 * button spends points through keyRingProxy to raise max_key_ring_count.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniLinq;
using Jalriren.VO;
using Jalriren.Core;
using Scenes.Shared;
using Scenes.UnitMenu.KeyRingsList;
using Scenes.Produce;

namespace Jalriren.SceneController{
	public class ProduceSellScreen : ScreenBase {

		[SerializeField]
		GameObject _keyRingSortWindowPrefab;

		[SerializeField]
		GameObject _produceSellConfirmWindowPrefab;

		[SerializeField]
		ProduceSellModule _sellModule;

		[SerializeField]
		List<GameObject> _whenNothingInActiveList;

		[SerializeField]
		List<GameObject> _whenNothingActiveList;

		[SerializeField]
		KeyRingsListScrollView _keyRingsListScrollView;

		[SerializeField]
		Text _sortText;

		[SerializeField]
		Text _ascendingText;

		[SerializeField]
		Text _haveNumText;

		/// <summary>
		/// Kept from the last Initialize call that passed a mask, because a call with null keeps
		/// the old value. OnDisable turns it off.
		/// </summary>
		Mask _prevMask;

		public void Initialize(Mask prevMask = null) {
			if (prevMask != null) _prevMask = prevMask;
			// Clears the static favorite setting of KeyRingSortWindow before the list is sorted.
			KeyRingSortWindow.isFavorited = false;

			var keyRingList = App.core.playerVO.keyRings;
			keyRingList = KeyRingSortWindow.GetSortedList(keyRingList);
			KeyRingSortWindow.SetSortText(_sortText, _ascendingText);
			// The item click handler is wired only when a mask is passed. The confirm window's
			// call to Initialize() with no arguments rebuilds the list without
			// OnClickKeyRingsListItem.
			if (prevMask != null) _keyRingsListScrollView.Init(keyRingList, OnClickKeyRingsListItem);
			else _keyRingsListScrollView.Init(keyRingList);
			_sellModule.SetSoulNum ();

			// Held versus cap, for example "12／50" for 12 key rings and max_key_ring_count 50.
			_haveNumText.text = keyRingList.Count.ToString() + "／" + App.core.playerVO.max_key_ring_count.ToString();

			// The empty layout is applied only here, when the sorted list has no entries.
			if (keyRingList.Count == 0) {
				Nothing();
			}
		}

		/// <summary>
		/// Toggles the clicked item's id in the selection, then recomputes both totals from the
		/// player's full list. For example, selecting two rings with selling_item_num 5 and 3
		/// passes (2, 8) to the sell module.
		/// </summary>
		public void OnClickKeyRingsListItem(KeyRingsListItem keyRingsListItem) {

			if(_keyRingsListScrollView._selectedList.Contains(keyRingsListItem._keyRingVO.id)) {
				_keyRingsListScrollView._selectedList.Remove(keyRingsListItem._keyRingVO.id);
			}
			else {
				_keyRingsListScrollView._selectedList.Add(keyRingsListItem._keyRingVO.id);
			}
			_keyRingsListScrollView.SetCursors(KeyRingsListScrollView.ShadowState.none);

			var soulNum = App.core.playerVO.keyRings.Where(x => _keyRingsListScrollView._selectedList.Contains(x.id)).Select(x => x.master.selling_item_num).Sum();
			var selectNum = _keyRingsListScrollView._selectedList.Count();
			_sellModule.SetData(selectNum, soulNum);
			_keyRingsListScrollView.SetCursors(KeyRingsListScrollView.ShadowState.none);
		}

		public void OnClickSortButton() {
			var sortWindow = Instantiate(_keyRingSortWindowPrefab).GetComponent<KeyRingSortWindow>();
			// The sort window calls back once a sort is chosen, and the list is rebuilt in the new
			// order.
			sortWindow.Initialize(() => {
				UpdateKeyRingList();
			});
			WindowManager.OpenWithModal(sortWindow, true);
		}

        /// <summary>
        /// Empties the selection and zeroes the sell figures. The confirm window also calls this
        /// after a sale.
        /// </summary>
        public void OnClickRemoveButton() {
            this._keyRingsListScrollView._selectedList.Clear();
            _sellModule.SetData (0, 0);
            _keyRingsListScrollView.SetCursors(KeyRingsListScrollView.ShadowState.none);
        }

		/// <summary>
		/// Reapplies the sort label, order and count text. It does not clear _selectedList itself,
		/// unlike SetData.
		/// </summary>
		void UpdateKeyRingList() {
			KeyRingSortWindow.SetSortText(_sortText, _ascendingText);
			var keyRingList = App.core.playerVO.keyRings;
			keyRingList = KeyRingSortWindow.GetSortedList(keyRingList);
			_haveNumText.text = keyRingList.Count.ToString() + "／" + App.core.playerVO.max_key_ring_count.ToString();
			_keyRingsListScrollView.Init(keyRingList);
		}
        
		/// <summary>
		/// Flips the shared ascending setting, then rebuilds the list so the new order and label
		/// show.
		/// </summary>
		public void OnClickSortAcsendingButton() {
			KeyRingSortWindow.SortAcsendingChange();
			UpdateKeyRingList();
		}

		public void OnClickSellButton() {
			// Ids are matched against the player's current list, so a selected id with no matching
			// key ring drops out.
			var selectedKeyRingList = App.core.playerVO.keyRings.FindAll(x => _keyRingsListScrollView._selectedList.Contains(x.id));

            // With nothing selected, only a notice window opens.
            if(_keyRingsListScrollView._selectedList.Count == 0) {
               	var message = "売却人形を選択してください";
                WindowManager.OpenWithModal(ConfirmWindow.Build("確認", message, null, "閉じる"), true);
            }

            else {
                // The rarity check runs first. If both rarity 3+ rings and equipped rings (unit_id
                // not 0) are selected, only the rarity warning appears, and Yes on either warning
                // opens the same confirm window.
                var confirmStarThree = selectedKeyRingList.FindAll(x => x.master.rarity >= 3);
                var confirmPossible = selectedKeyRingList.FindAll(x => x.unit_id != 0);

                if(confirmStarThree.Count != 0) {
                    WindowBase window = YesNoWindow.Build(
                        "確認",
                        "☆3の人形を選択しています。\n売却してよろしいですか？",
                        () => OpenProduceSellConfirmWindow(selectedKeyRingList),
                        null,
                        "はい",
                        "いいえ",
                        true);
                    WindowManager.OpenWithModal(window, true);
                }
                else if(confirmPossible.Count != 0) {
                    WindowBase window = YesNoWindow.Build(
                        "確認",
                        "式姫が装備中の人形を選択しています。\n売却してよろしいですか？",
                        () => OpenProduceSellConfirmWindow(selectedKeyRingList),
                        null,
                        "はい",
                        "いいえ",
                        true);
                    WindowManager.OpenWithModal(window, true);
                }
                else {
                    OpenProduceSellConfirmWindow(selectedKeyRingList);
                }
            }
        }

        /// <summary>
        /// The confirm window receives this screen so it can reload it after the sale.
        /// </summary>
        void OpenProduceSellConfirmWindow(List<KeyRingVO> selectedKeyRingList) {
            var produceSellConfirmWindow = Instantiate(_produceSellConfirmWindowPrefab).GetComponent<ProduceSellConfirmWindow>();
            produceSellConfirmWindow.Initialize(selectedKeyRingList, this);
            WindowManager.OpenWithModal(produceSellConfirmWindow, true);
        }

        /// <summary>
        /// Resets the selection, list, held soul count and sell figures in one step.
        /// </summary>
        void SetData () {
			_keyRingsListScrollView._selectedList.Clear();
			UpdateKeyRingList();
			_sellModule.SetSoulNum();
			_sellModule.SetData (0,0);
		}

        void OnDisable () {
            if(_prevMask != null) _prevMask.enabled = false;
        }

		public void OnClickExtensionButton() {

			var point = App.core.playerVO.point;
			var pointUseValue = MasterVO.Instance.GameInfoVO.point_to_expand_key_ring_count;
			var keyRingAddValue = MasterVO.Instance.GameInfoVO.key_ring_count_to_be_expanded;

			// Points are checked before any request is made. When the player has fewer than
			// pointUseValue, only a notice opens.
			if (point < pointUseValue) {
				var window = ConfirmWindow.Build("確認", "神霊石が不足しています。\n人形の所持数上限拡張には" + pointUseValue.ToString() + "個の神霊石が必要です。", null, "閉じる");
				WindowManager.OpenWithModal(window);
			}
			else {
				// The message shows the current cap and the cap after adding
				// key_ring_count_to_be_expanded, for example 50 to 60 with an increase of 10.
				var window = YesNoWindow.Build("確認", "神霊石" + pointUseValue.ToString() + "個を使用して\n"
					+ "人形の所持数上限を" + App.core.playerVO.max_key_ring_count + "から"
					+ (App.core.playerVO.max_key_ring_count + keyRingAddValue).ToString() + "に拡張します。",
					() => {
						App.proxy.keyRingProxy.Expand(() => {
							var confirmWindow = ConfirmWindow.Build("確認", "人形の所持数上限が" + App.core.playerVO.max_key_ring_count + "になりました。", () => {
								// After expanding, the held count counts only key rings with
								// favorited false.
								var keyRingList = App.core.playerVO.keyRings.Where(a => a.favorited == false).ToList();
								_haveNumText.text = keyRingList.Count.ToString() + "／" + App.core.playerVO.max_key_ring_count.ToString();
							}, "閉じる");
							WindowManager.OpenWithModal(confirmWindow);
						});
					},
					null,
					"はい",
					"いいえ",
					true
				);
				WindowManager.OpenWithModal(window);
			}
		}

		/// <summary>
		/// Switches to the empty-list layout by hiding the objects in one list and showing the
		/// objects in the other.
		/// </summary>
		void Nothing() {
			foreach(var gameObject in _whenNothingInActiveList) {
				gameObject.SetActive(false);
			}

			foreach(var gameObject in _whenNothingActiveList) {
				gameObject.SetActive(true);
			}
		}
	}

}
