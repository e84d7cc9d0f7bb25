/*
 * Screen for choosing which owned key ring to upgrade. Ordering and the favorite filter come from
 * static members of KeyRingSortWindow, which every list refresh here reads. Initialize resets the
 * filter, sorts the player's rings, shows the owned count against capacity, and single-selects
 * either the given ids or the first ring. Item clicks replace the selection and refresh the detail
 * module. The decide button checks the ring can be upgraded, then opens the material screen with
 * this screen passed along. The class also handles sorting, favorites, the capacity purchase and
 * particle spawning.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.SceneController;
using Scenes.UnitMenu;
using Scenes.Shared;
using Scenes.UnitMenu.KeyRingsList;

namespace Scenes.Produce
{
    public class ProduceSelectKeyRingScreen : ScreenBase
    {
        [SerializeField]
        private GameObject _keyRingSortWindowPrefab;

        [SerializeField]
        private KeyRingDetailModule _keyRingDetailModule;

        [SerializeField]
        private GameObject _materialScreenPrefab;

        [SerializeField]
        private List<GameObject> _whenNothingInActiveList;

        [SerializeField]
        private List<GameObject> _whenNothingActiveList;

        [SerializeField]
        private KeyRingsListScrollView _keyRingsListScrollView;

        [SerializeField]
        private Text _sortText;

        [SerializeField]
        private Text _ascendingText;

        [SerializeField]
        private Text _haveNumText;

        private Mask _prevMask;

        public void Initialize(Mask prevMask = null, List<int> selectedList = null)
        {
            // A null mask keeps any mask stored by an earlier call, and OnDisable turns off
            // whichever mask is held.
            if (prevMask != null)
                _prevMask = prevMask;

            // The favorite filter is switched off on every Initialize, and the button sprite is
            // synced to match.
            KeyRingSortWindow.isFavorited = false;
            _favoriteFilterButtonImage.sprite = KeyRingSortWindow.isFavorited ? _favoriteFilterOnSprite : _favoriteFilterOffSprite;

            var keyRingVOs = App.core.playerVO.keyRings;

            keyRingVOs = KeyRingSortWindow.GetSortedList(keyRingVOs);
            KeyRingSortWindow.SetSortText(_sortText, _ascendingText);

            _haveNumText.text = keyRingVOs.Count + "／" + App.core.playerVO.max_key_ring_count;

            // With no rings, the empty state is shown and the list is not initialized, but the
            // count text is already set.
            if (keyRingVOs.Count == 0)
            {
                Nothing();
                return;
            }

            var _selectedList = new List<int>();

            // A caller-supplied list is used directly as the selection; otherwise the first ring
            // in sorted order is picked.
            if (selectedList != null)
            {
                _selectedList = selectedList;
            }
            else
            {
                _selectedList.Add(keyRingVOs[0].id);
            }

            _keyRingsListScrollView.Init(keyRingVOs, OnClickKeyRingItem, true, _selectedList, KeyRingsListScrollView.ShadowState.set);
            // The detail shows the first ring in sorted order whose id is selected. If no id
            // matches, it falls back to the first ring.
            _keyRingDetailModule.SetData(keyRingVOs.FirstOrDefault(vo => _selectedList.Contains(vo.id)) ?? keyRingVOs[0]);
        }

        public void OnClickKeyRingItem(KeyRingsListItem keyRingsListItem)
        {
            // Selection is single: the list is cleared before the clicked id is added.
            _keyRingsListScrollView._selectedList.Clear();
            _keyRingsListScrollView._selectedList.Add(keyRingsListItem._keyRingVO.id);

            _keyRingsListScrollView.SetCursors(KeyRingsListScrollView.ShadowState.set);

            _keyRingDetailModule.SetData(_keyRingsListScrollView.FindSelectedKeyRing());
        }

        public void OnClickSortButton()
        {
            var keyRingSortWindow = Instantiate(_keyRingSortWindowPrefab).GetComponent<KeyRingSortWindow>();

            keyRingSortWindow.Initialize(() =>
            {
                UpdateKeyRingList();

            });

            WindowManager.OpenWithModal(keyRingSortWindow);
        }

        public void OnClickDecideButton()
        {
            // Three checks run in order: material-only rings, sell-only rings, then rings at or
            // above max level. Each opens a notice and stops before the material screen is built.
            if (_keyRingsListScrollView.FindSelectedKeyRing().master.required_shikihime_code == KeyRingMasterVO.MATERIAL_ONLY_REQUIRED_CODE)
            {
                var confirmWindow = ConfirmWindow.Build("確認", "素材専用の人形は強化出来ません", null, "閉じる");
                WindowManager.OpenWithModal(confirmWindow);
                return;
            }

            if (_keyRingsListScrollView.FindSelectedKeyRing().master.required_shikihime_code == KeyRingMasterVO.SELL_ONLY_REQUIRED_CODE)
            {
                var confirmWindow = ConfirmWindow.Build("確認", "売却専用の人形は強化出来ません", null, "閉じる");
                WindowManager.OpenWithModal(confirmWindow);
                return;
            }

            if (_keyRingsListScrollView.FindSelectedKeyRing().level >= _keyRingsListScrollView.FindSelectedKeyRing().master.max_level)
            {
                var confirmWindow = ConfirmWindow.Build("確認", "これ以上強化出来ません", null, "閉じる");
                WindowManager.OpenWithModal(confirmWindow);
                return;
            }

            var produceMaterialModal = Instantiate(_materialScreenPrefab).GetComponent<ProduceMaterialScreen>();

            // The favorite button is disabled while the material screen is open. The callback
            // passed here turns it back on.
            produceMaterialModal.Initialize(_keyRingsListScrollView.FindSelectedKeyRing(), GetComponent<ProduceSelectKeyRingScreen>(), () =>
            {
                _keyRingDetailModule.SetFavoriteButton(true);
            });

            _keyRingDetailModule.SetFavoriteButton(false);
            ScreenManager.Open(produceMaterialModal, false, false, true, true);

        }

        /// <summary>
        /// Refreshes without a full re-init, so the scroll position follows the current selection,
        /// then redraws the detail for that ring.
        /// </summary>
        public void SetData()
        {
            UpdateKeyRingList(false);
            _keyRingDetailModule.SetData(_keyRingsListScrollView.FindSelectedKeyRing());
        }

        /// <summary>
        /// The default full refresh rebuilds the list through Init. Passing false only repositions
        /// the existing list around the selected ring using the new sorted order.
        /// </summary>
        private void UpdateKeyRingList(bool isInit = true)
        {
            KeyRingSortWindow.SetSortText(_sortText, _ascendingText);

            var keyRingVOs = App.core.playerVO.keyRings;
            keyRingVOs = KeyRingSortWindow.GetSortedList(keyRingVOs);

            _haveNumText.text = keyRingVOs.Count + "／" + App.core.playerVO.max_key_ring_count;

            if (isInit)
            {
                // A full re-init keeps the selection and the click handler, since neither is passed to Init.
                _keyRingsListScrollView.Init(keyRingVOs, null, true, null, KeyRingsListScrollView.ShadowState.set);
            }
            else
            {
                _keyRingsListScrollView.SetScrollPos(_keyRingsListScrollView.FindSelectedKeyRing(), KeyRingsListScrollView.ShadowState.set, keyRingVOs);
            }

        }

        public void OnClickExtensionButton()
        {
            // Without enough points, only a notice is shown. Otherwise the player confirms an
            // expansion whose message shows the current cap and the cap plus the increment, for
            // example 100 to 110.
            if(App.core.playerVO.point < MasterVO.Instance.GameInfoVO.point_to_expand_key_ring_count)
            {
                var confirmWindow = ConfirmWindow.Build("確認", "神霊石が不足しています。\n人形の所持数上限拡張には" + MasterVO.Instance.GameInfoVO.point_to_expand_key_ring_count + "個の神霊石が必要です。", null, "閉じる");
                WindowManager.OpenWithModal(confirmWindow);

                return;
            }

            var yesnoWindow = YesNoWindow.Build("確認", "神霊石" + MasterVO.Instance.GameInfoVO.point_to_expand_key_ring_count + "個を使用して\n人形の所持数上限を" + App.core.playerVO.max_key_ring_count + "から" + (App.core.playerVO.max_key_ring_count + MasterVO.Instance.GameInfoVO.key_ring_count_to_be_expanded) + "に拡張します。", () =>
            {
                App.proxy.keyRingProxy.Expand(() =>
                {
                    // The new cap is read inside Expand's success callback, and closing the notice
                    // recounts owned rings against it.
                    var confirmWindow = ConfirmWindow.Build("確認", "人形の所持数上限が" + App.core.playerVO.max_key_ring_count + "になりました。", () =>
                    {
                        var keyRingVOs = App.core.playerVO.keyRings;
                        keyRingVOs = KeyRingSortWindow.GetSortedList(keyRingVOs);

                        _haveNumText.text = keyRingVOs.Count + "／" + App.core.playerVO.max_key_ring_count;
                    }, "閉じる");
                    WindowManager.OpenWithModal(confirmWindow);

                }, null);

            }, null, "はい", "いいえ", true);

            WindowManager.OpenWithModal(yesnoWindow);
        }

        public void OnClickSortAcsendingButton()
        {
            // Flips the static ascending flag, then rebuilds the whole list so the new order is
            // applied.
            KeyRingSortWindow.SortAcsendingChange();
            UpdateKeyRingList(true);
        }

        public void OnClickFavoriteButton()
        {
            var selectedKeyRingVO = _keyRingsListScrollView.FindSelectedKeyRing();

            // The same VO object is passed to the proxy and then redrawn on success; no failure
            // callback is given.
            if (selectedKeyRingVO.favorited)
            {
                App.proxy.keyRingProxy.SetUnFavorite(selectedKeyRingVO,
                () =>
                {
                    _keyRingDetailModule.SetData(selectedKeyRingVO);
                    UpdateListWithoutScroll();
                },
                null);
            }
            else
            {
                App.proxy.keyRingProxy.SetFavorite(selectedKeyRingVO,
                () =>
                {
                    _keyRingDetailModule.SetData(selectedKeyRingVO);
                    UpdateListWithoutScroll();
                },
                null);
            }
        }

        [SerializeField]
        private Image _favoriteFilterButtonImage;

        [SerializeField]
        private Sprite _favoriteFilterOnSprite;

        [SerializeField]
        private Sprite _favoriteFilterOffSprite;

        public void OnClickFavoriteFilterButton()
        {
            // The flag is static, so it carries over to any other screen using KeyRingSortWindow
            // until the next Initialize resets it.
            KeyRingSortWindow.isFavorited = !KeyRingSortWindow.isFavorited;

            _favoriteFilterButtonImage.sprite = KeyRingSortWindow.isFavorited ? _favoriteFilterOnSprite : _favoriteFilterOffSprite;

            UpdateKeyRingList();
        }

        private void UpdateListWithoutScroll()
        {
            var keyRingVOs = App.core.playerVO.keyRings;
            keyRingVOs = KeyRingSortWindow.GetSortedList(keyRingVOs);
            _haveNumText.text = keyRingVOs.Count + "／" + App.core.playerVO.max_key_ring_count;

            // Refreshes through UpdateTable rather than Init or SetScrollPos.
            _keyRingsListScrollView.UpdateTable(keyRingVOs);
        }

        void OnDisable()
        {
            if (_prevMask != null)
                _prevMask.enabled = false;
        }

        private void Nothing()
        {
            foreach (var display in _whenNothingInActiveList)
            {
                display.SetActive(false);
            }

            foreach (var display in _whenNothingActiveList)
            {
                display.SetActive(true);
            }
        }

        [SerializeField]
        private GameObject _particlePrefab;

        [SerializeField]
        private Transform _particleParent;

        private GameObject _particle;

        /// <summary>
        /// Spawns a particle under the particle parent at unit scale and centered. Only the latest
        /// instance is kept in _particle.
        /// </summary>
        public GameObject CreateParticle()
        {

            _particle = Instantiate(_particlePrefab);
            _particle.transform.SetParent(_particleParent, false);
            _particle.GetRectTransform().localScale = Vector3.one;
            _particle.GetRectTransform().anchoredPosition = Vector3.zero;

            return _particle;
        }

    }

}
