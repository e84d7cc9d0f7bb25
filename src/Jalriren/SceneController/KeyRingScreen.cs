/*
 * Runs a key ring selection screen for one unit and slot. Initialize reads the player's key rings,
 * sorts and filters them through KeyRingSortWindow's shared static state, fills the scroll list
 * and shows the first or given ring in a detail panel and a status panel. Clicks on list cells,
 * sort, filter and favourite buttons rebuild or refresh the list from App.core.playerVO.keyRings.
 * Equipping and capacity expansion go through App.proxy.keyRingProxy and update the screen in
 * their callbacks. Awake and OnDestroy switch the main overlay's key ring mode off and back on
 * around the screen's lifetime.
 */
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.VO;

using UnityEngine;
using UnityEngine.UI;

using Scenes.Shared;
using Scenes.UnitMenu;

using Scenes.UnitMenu.KeyRingsList;

namespace Jalriren.SceneController
{
    public class KeyRingScreen : ScreenBase
    {
        [SerializeField] private KeyRingDetailModule _keyRingDetailModule;
        [SerializeField] private KeyRingStatusModule _statusModule;
        [SerializeField] private GameObject _keyRingSortWindowPrefab;

        /// <summary>
        /// Screen to re-initialise after a successful equip; set by Initialize.
        /// </summary>
        private KeyRingEquipScreen _keyRingEquipScreen;

        /// <summary>
        /// Objects that Nothing hides when the player owns no key rings.
        /// </summary>
        [SerializeField] private List<GameObject> _whenNothingInActiveList;
        /// <summary>
        /// Objects that Nothing shows when the player owns no key rings.
        /// </summary>
        [SerializeField] private List<GameObject> _whenNothingActiveList;

        [SerializeField] private KeyRingsListScrollView _keyRingsListScrollView;

        [SerializeField] private Text _sortText;
        [SerializeField] private Text _ascendingText;

        [SerializeField] private Text _haveNumText;

        [SerializeField] private Image _favoriteFilterButtonImage;
        [SerializeField] private Sprite _favoriteFilterOnSprite;
        [SerializeField] private Sprite _favoriteFilterOffSprite;

        /// <summary>
        /// Equip slot index, passed unchanged to EquipKeyRing.
        /// </summary>
        private int _position;
        private UnitVO _unitVO;

        private MainOverlayController _mainOverlayController;

        void Awake()
        {
            _mainOverlayController = SceneLoader.Instance.mainOverlay;
            // Paired with OnDestroy, which passes true; destroying the object through Dispose
            // restores the overlay.
            _mainOverlayController.InKeyRingScreen(false);
        }

        public void Initialize(UnitVO unitVO, int position, KeyRingEquipScreen keyRingEquipScreen, KeyRingVO keyRingVO = null)
        {
            KeyRingSortWindow.SetSortText(_sortText, _ascendingText);
            // The favourite filter is static on KeyRingSortWindow, so it is cleared here to make
            // every opening of the screen start unfiltered.
            KeyRingSortWindow.isFavorited = false;
            _favoriteFilterButtonImage.sprite = !KeyRingSortWindow.isFavorited ? _favoriteFilterOffSprite : _favoriteFilterOnSprite;
            var keyRings = App.core.playerVO.keyRings;

            _unitVO = unitVO;
            _keyRingsListScrollView.SetUnitVO(unitVO);
            _position = position;
            _keyRingEquipScreen = keyRingEquipScreen;

            //keyRingsのリストをソートして出す
            keyRings = KeyRingSortWindow.GetSortedList(keyRings);

            // Shows owned count over capacity, for example 12 rings with a cap of 50 gives
            // "12／50"; the count is taken after sorting, so with the filter on it reflects the
            // filtered list.
            _haveNumText.text = keyRings.Count + "／" + App.core.playerVO.max_key_ring_count;
            
            // With no rings the list is never initialised; Nothing shows the empty-state objects
            // and fills the status panel with a blank KeyRingVO.
            if(keyRings.Count == 0)
            {
                Nothing(unitVO);
                return;
            }

            var selectedkeyId = new List<int>();
            if (keyRingVO != null)
            {
                selectedkeyId.Add(keyRingVO.id); 
            }
            else 
            { 

                // Without a requested ring the first entry of the sorted list starts selected.
                selectedkeyId.Add(keyRings[0].id);
            }
            _keyRingsListScrollView.Init(keyRings, OnClickKeyRingsItemList, selected: selectedkeyId , shadowState: KeyRingsListScrollView.ShadowState.set);
            // Flips whichever of the status and detail panels is active in the prefab, so the
            // visible panel on opening depends on that initial state.
            OnClickSwitchButton();
            _keyRingDetailModule.SetData(keyRingVO ?? keyRings[0]);
            _statusModule.SetData(unitVO, keyRingVO ?? keyRings[0]);
        }

        public void OnClickKeyRingsItemList(KeyRingsListItem keyRingsListItem)
        {
            // Selection here is single: the list is cleared before adding, so FindSelectedKeyRing
            // always returns the clicked ring.
            _keyRingsListScrollView._selectedList.Clear();
            _keyRingsListScrollView._selectedList.Add(keyRingsListItem._keyRingVO.id);
            // Re-evaluates cursors and shadows on every registered cell, not only the clicked one.
            _keyRingsListScrollView.SetCursors(KeyRingsListScrollView.ShadowState.set);
            _keyRingDetailModule.SetData(_keyRingsListScrollView.FindSelectedKeyRing());
            _statusModule.SetData(_unitVO, _keyRingsListScrollView.FindSelectedKeyRing());
        }

        public void OnClickSwitchButton()
        {
            if(_statusModule.gameObject.activeSelf)
            {
                _statusModule.gameObject.SetActive(false);
                _keyRingDetailModule.gameObject.SetActive(true);
            }
            else
            {
                _statusModule.gameObject.SetActive(true);
                _keyRingDetailModule.gameObject.SetActive(false);
            }
        }

        protected override void Dispose()
        {
            base.Dispose();
            // Destroy later triggers OnDestroy, which hands key ring mode back to the overlay.
            Destroy(gameObject);
        }

        public void OnClickSortButton()
        {
            var keyRingSortWindow = Instantiate(_keyRingSortWindowPrefab).GetComponent<KeyRingSortWindow>();
            // The sort window calls back after its settings change; the list is rebuilt with the
            // new order.
            keyRingSortWindow.Initialize(()=>
            {
                //人形リストのlistを更新する
                UpdateKeyRingList();
            });

            WindowManager.OpenWithModal(keyRingSortWindow);
        }

        public void OnClickEquipButton()
        {
            var selectedKeyRingID = _keyRingsListScrollView.FindSelectedKeyRing().id;
            // After the server call succeeds, onReturnClick runs first, then the equip screen is
            // rebuilt from the refreshed player key rings with the newly equipped id.
            App.proxy.keyRingProxy.EquipKeyRing(_position, _unitVO.id, selectedKeyRingID, ()=> 
            {
                onReturnClick();
                _keyRingEquipScreen.Initialize(_unitVO, App.core.playerVO.keyRings, selectedKeyRingID);
            });

        }
        private void UpdateKeyRingList()
        {
            KeyRingSortWindow.SetSortText(_sortText, _ascendingText);
            var keyRings = App.core.playerVO.keyRings;

            //keyRingsのリストをソートして出す
            keyRings = KeyRingSortWindow.GetSortedList(keyRings);

            _haveNumText.text = keyRings.Count + "／" + App.core.playerVO.max_key_ring_count;

            // No click handler or selection is passed, so Init keeps the ones stored by Initialize
            // and the current selection survives a re-sort.
            _keyRingsListScrollView.Init(keyRings, shadowState: KeyRingsListScrollView.ShadowState.set);
        }

        public void OnClickSortAcsendingButton()
        {
            KeyRingSortWindow.SortAcsendingChange();
            UpdateKeyRingList();
        }

        private void Nothing(UnitVO unitVO)
        {
            _statusModule.SetData(unitVO, new KeyRingVO());
            
            foreach(var g in _whenNothingInActiveList)
            {
                g.SetActive(false);
            }

            foreach (var g in _whenNothingActiveList)
            {
                g.SetActive(true);
            }
        }
        public void OnClickExtensionButton()
        {
            // Too few points: only an informational window with a close button is shown.
            if (App.core.playerVO.point < MasterVO.Instance.GameInfoVO.point_to_expand_key_ring_count)
            {
                var confirmWindow = ConfirmWindow.Build(
                    "確認",
                    "神霊石が不足しています。\n人形の所持数上限拡張には" +
                    MasterVO.Instance.GameInfoVO.point_to_expand_key_ring_count + "個の神霊石が必要です。",
                    null, "閉じる"
                    );
                WindowManager.OpenWithModal(confirmWindow);
            }
            else
            {
                // For example with a cap of 100 and an increment of 10, the message reads from 100
                // to 110; both values are read before Expand runs.
                var yesNoWindow = YesNoWindow.Build(
                    "確認",
                    "神霊石" +
                    MasterVO.Instance.GameInfoVO.point_to_expand_key_ring_count + "個を使用して" +
                    "\n人形の所持数上限を" +
                    App.core.playerVO.max_key_ring_count +"から" +
                    (App.core.playerVO.max_key_ring_count + MasterVO.Instance.GameInfoVO.key_ring_count_to_be_expanded) +"に拡張します。",
                    () =>
                    {
                        App.proxy.keyRingProxy.Expand(
                            () =>
                            {
                                var confirmWindow = ConfirmWindow.Build(
                                    "確認",
                                    "人形の所持数上限が" +
                                    App.core.playerVO.max_key_ring_count +
                                    "になりました。",
                                    () =>
                                    {
                                        // On closing the result window only the count text is
                                        // refreshed, using the capacity read after Expand.
                                        var keyRings = App.core.playerVO.keyRings;

                                        //keyRingsのリストをソートして出す
                                        keyRings = KeyRingSortWindow.GetSortedList(keyRings);

                                        _haveNumText.text = keyRings.Count + "／" + App.core.playerVO.max_key_ring_count;
                                    },
                                    "閉じる"
                                );
                                WindowManager.OpenWithModal(confirmWindow);
                            }
                        );
                    },
                    null, "はい", "いいえ"
                    );
                    WindowManager.OpenWithModal(yesNoWindow);
            }
        }

        public void OnClickFavoriteButton()
        {
            var selectedKeyRingVO = _keyRingsListScrollView.FindSelectedKeyRing();
            // The current favorited flag picks which call to make, so the button toggles; both
            // callbacks redraw the detail panel and refresh the list in place.
            if (selectedKeyRingVO.favorited)
            {
                App.proxy.keyRingProxy.SetUnFavorite(selectedKeyRingVO, ()=> 
                {
                    _keyRingDetailModule.SetData(selectedKeyRingVO);
                    UpdateListWithoutScroll();
                });
            }
            else
            {
                App.proxy.keyRingProxy.SetFavorite(selectedKeyRingVO, () =>
                {
                    _keyRingDetailModule.SetData(selectedKeyRingVO);
                    UpdateListWithoutScroll();
                });
            }
        }


        public void OnClickFavoriteFilterButton()
        {
            // Flips the shared filter flag, swaps the button sprite to match, then rebuilds the
            // list through the sort window's filtered list.
            KeyRingSortWindow.isFavorited = !KeyRingSortWindow.isFavorited;
            _favoriteFilterButtonImage.sprite = !KeyRingSortWindow.isFavorited ? _favoriteFilterOffSprite : _favoriteFilterOnSprite;
            UpdateKeyRingList();
        }

        private void UpdateListWithoutScroll()
        {
            var keyRings = App.core.playerVO.keyRings;
            //keyRingsのリストをソートして出す
            keyRings = KeyRingSortWindow.GetSortedList(keyRings);

            _haveNumText.text = keyRings.Count + "／" + App.core.playerVO.max_key_ring_count;

            // UpdateTable only replaces the data and refreshes cells, unlike Init, which also
            // re-runs the contents pass and the cursor pass.
            _keyRingsListScrollView.UpdateTable(keyRings);
        }

         void OnDestroy()
        {
            // Guards the case where Awake never assigned the overlay.
            if (_mainOverlayController != null)
            {
                _mainOverlayController.InKeyRingScreen(true);
            }
        }
    }

}
