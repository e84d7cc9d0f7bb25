/*
 * Drives the screen where the player picks which emblem to enhance. Initialize takes the player's
 * emblems without the composing-only ones, seeds the list's selection and fills the detail panel,
 * or shows the empty-state objects when no emblem is left. Clicking a list item replaces the
 * selection with that single emblem and redraws the cursors and the detail. The decide button
 * checks the selected emblem and either shows a modal message or instantiates and opens the
 * material-selection screen, handing it this screen instance. SetData reloads the list from the
 * player's current emblems while keeping the selection, and OnDisable turns off the mask passed to
 * Initialize.
 */
using System.Collections.Generic;
using UniLinq;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.VO;
using Scenes.Shared;


namespace Jalriren.SceneController
{
    public class ComposeEmblemSelectScreen : ScreenBase
    {
        [SerializeField]
        private EmblemListScrollView _emblemListScrollView;
        [SerializeField]
        private EmblemDetailModule _emblemDetailModule;
        [SerializeField]
        private GameObject _composeEmblemSelectMaterialScreenPrefab;

        [SerializeField]
        private GameObject _nothingTextGO;
        [SerializeField]
        private GameObject _mainComponentsGO;

        // 合成パーティクルエフェクトのプレハブ
        [SerializeField]
        private GameObject _particlePrefab;

        // 生成したパーティクルエフェクト
        private GameObject _particle;

        // パーティクルエフェクトの親オブジェクト
        [SerializeField]
        private Transform _particleParent;

        // 記章リストのマスク
        private Mask _prevMask;

        /// <summary>
        /// prevMask is only stored here; it is acted on in OnDisable. When selectedList is given,
        /// it becomes the scroll view's selection as the same list object, so later selection
        /// changes also show up in the caller's list.
        /// </summary>
        public void Initialize(Mask prevMask = null, List<int> selectedList = null)
        {
            //画面遷移に合わせ、記章リストのMaskをenableにする
            _prevMask = prevMask;

            // 合成素材の記章はリストに表示しない
            List<EmblemVO> emblemVOs = App.core.playerVO.emblems.Where(vo => !vo.master.isComposingOnly).ToList();

            //一つも記章が所持していない場合の表示
            if (emblemVOs.Count == 0)
            {
                // Hides the list and detail parts and shows the empty-state object; the return
                // skips list setup, so the scroll view is not initialized at all.
                Nothing();
                return;
            }

            List<int> emblemIds = new List<int>();
            if (selectedList != null)
            {
                // The caller's list is used directly rather than copied.
                emblemIds = selectedList;
            }
            else
            {
                // With no prior selection, the first emblem of the filtered list is selected.
                emblemIds.Add(emblemVOs[0].id);
            }
            // The detail shows the first filtered emblem whose id is in the selection, and falls
            // back to emblemVOs[0] when none matches. For example, with selectedList [42], where
            // 42 is composing-only or not owned, the panel shows the first listed emblem.
            _emblemListScrollView.Initialize(emblemVOs, OnClickEmblemItem, selected: emblemIds, shadowState: EmblemListScrollView.ShadowState.set);

            // 詳細画面を更新する
            _emblemDetailModule.SetData(emblemVOs.FirstOrDefault(vo => emblemIds.Contains(vo.id)) ?? emblemVOs[0]);
        }

        public void OnClickEmblemItem(EmblemListItem emblemListItem)
        {
            // Selection on this screen is single, so the list is cleared before the one id is
            // added; the cursor number then reads 1.
            _emblemListScrollView._selectedList.Clear();
            _emblemListScrollView._selectedList.Add(emblemListItem.emblemVO.id);
            _emblemListScrollView.SetCursors(EmblemListScrollView.ShadowState.set);

            // 詳細画面を更新する
            _emblemDetailModule.SetData(emblemListItem.emblemVO);
        }

        public void OnClickDecideButton()
        {
            // The checks run in a fixed order: first composing-only emblems are refused, then
            // emblems at max rank, and only then does the material screen open.
            EmblemVO emblemVO = _emblemListScrollView.FindSelectedEmblem();

            if (emblemVO.master.isComposingOnly)
            {
                var og = ConfirmWindow.Build("確認", "強化用の記章は強化出来ません", closeButtonText: "閉じる");
                WindowManager.OpenWithModal(og);
            }
            else if (emblemVO.rank >= emblemVO.master.maxRank)
            {
                // Uses >=, so an emblem at rank 5 with maxRank 5 is refused, while rank 4 goes on
                // to the material screen.
                var og = ConfirmWindow.Build("確認", "これ以上強化出来ません", closeButtonText: "閉じる");
                WindowManager.OpenWithModal(og);
            }
            else
            {
                var emblemSelectStatusScreen = Instantiate(_composeEmblemSelectMaterialScreenPrefab).GetComponent<ComposeEmblemSelectMaterialScreen>();
                // The callback hides this screen's favorite button; the material screen decides
                // when to invoke it.
                emblemSelectStatusScreen.Initialize(emblemVO, GetComponent<ComposeEmblemSelectScreen>(), () =>
                {
                    _emblemDetailModule.SetFavoriteButton(false);
                });
                ScreenManager.Open(emblemSelectStatusScreen);
            }
        }

        public void SetData()
        {
            // Passes false so the list keeps its selection and scrolls to the selected emblem
            // instead of being rebuilt.
            UpdateEmblemList(false);

            // 詳細画面を更新する
            _emblemDetailModule.SetData(_emblemListScrollView.FindSelectedEmblem());
        }

        // 記章リストを更新する
        private void UpdateEmblemList(bool isInit = true)
        {
            // Uses the same filter as Initialize, so composing-only emblems never appear in this
            // list.
            var playerEmblemVOs = App.core.playerVO.emblems.Where(vo => !vo.master.isComposingOnly).ToList();

            // 画面がはじめて表示された時（isInit = true)は並び順が変更されるので、クリックされた記章の場所にスクロールバーの位置をそろえる必要はない
            if (isInit)
            {
                _emblemListScrollView.Initialize(playerEmblemVOs, shadowState: EmblemListScrollView.ShadowState.set);
            }
            else
            {
                // Swaps in the fresh data and scrolls back to the still-selected emblem, so the
                // position survives changes to the player's emblems.
                _emblemListScrollView.SetScrollPos(_emblemListScrollView.FindSelectedEmblem(), EmblemListScrollView.ShadowState.set, playerEmblemVOs);
            }
        }

        // 強化記章を一つも所持していない場合の表示
        private void Nothing()
        {
            // All three objects are toggled so the empty-state text replaces the whole main view.
            _emblemDetailModule.gameObject.SetActiveEx(false);
            _mainComponentsGO.SetActiveEx(false);
            _nothingTextGO.SetActiveEx(true);
        }

        private void OnDisable()
        {
            // ポップアップが消えて強化記章の記章リストに遷移した時にそれぞれの記章リストをdisableにする
            if (_prevMask != null)
            {
                // The mask passed to Initialize is disabled whenever this screen is disabled; with
                // no mask passed, nothing happens.
                _prevMask.enabled = false;
            }
        }

        // 合成パーティクルエフェクト生成
        public GameObject CreateParticle()
        {
            // _particle holds only the most recent instance; each call overwrites it.
            _particle = Instantiate(_particlePrefab);
            // SetParent with worldPositionStays false keeps the local transform; the scale and
            // anchored position are then reset so the effect is centred at unit size under the
            // parent.
            _particle.transform.SetParent(_particleParent, false);
            _particle.GetRectTransform().localScale = Vector3.one;
            _particle.GetRectTransform().anchoredPosition = Vector3.zero;

            return _particle;
        }
    }
}
