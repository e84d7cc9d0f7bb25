/*
 * Lets the player pick, equip and remove an emblem for one unit. Initialize builds the list from
 * the player's emblems minus composing-only ones; tapping an entry opens an EmblemDetailWindow
 * whose equip button calls back into OnClickEquipButton. Equip and unequip requests go through the
 * emblem proxy, and the screen state, detail module, buttons, list and the caller's callback are
 * updated only inside the proxy's success callback. _equipEmblemVO is the shared state every
 * handler reads for the remove button, the not-equipped text and the role bonus flag. Awake and
 * OnDestroy switch the key ring modal and overlay state as a pair.
 */
using System;
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using Scenes.UnitMenu;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

namespace Jalriren.SceneController
{
    public class EmblemEquipScreen : ScreenBase
    {
        [SerializeField]
        /** 記章詳細のcomponent */
        private Scenes.Shared.EmblemDetailModule _emblemDetailModule = null;

        [SerializeField]
        /** 記章が無い時に非表示にするもの */
        private List<GameObject> _whenNothingInActiveList = null;

        [SerializeField]
        /** 記章が無い時に表示するもの */
        private List<GameObject> _whenNothingActiveList = null;

        [SerializeField]
        /** 記章一覧のスクロールビュー */
        private EmblemListScrollView _emblemListScrollView = null;

        [SerializeField]
        /** EmblemDetailWindowのprefab */
        private GameObject _emblemDetailWindowPrefab = null;

        [SerializeField]
        /** 記章を外すボタン */
        private GameObject _emblemRemoveButton = null;

        [SerializeField]
        /** 記章未装備時のテキスト */
        private GameObject _noEquipTextGO = null;

        /** ユニットVO */
        private UnitVO _unitVO;
        /** 現在装備している記章 */
        private EmblemVO _equipEmblemVO;
        /** 装備変更後に呼ばれるコールバック */
        private Action<UnitVO> _callback = null;

        /** オーバーレイ */
        private MainOverlayController _mainOverlayController;
        /** キーリング装備画面のモーダル */
        private Transform _keyRingEquipScreenModal = null;

        /// <summary>
        /// Looks up the key ring screen modal by scene object name and shows its "Image" child
        /// while this screen exists; OnDestroy hides it again and restores the overlay's key ring
        /// flag, so the two must stay paired.
        /// </summary>
        void Awake()
        {
            var go = GameObject.Find("KeyRingEquipScreenModal");
            if (go != null)
            {
                _keyRingEquipScreenModal = go.transform.Find("Image");
            }
            if (_keyRingEquipScreenModal != null)
            {
                _keyRingEquipScreenModal.gameObject.SetActive(true);
            }

            _mainOverlayController = SceneLoader.Instance.mainOverlay;
            _mainOverlayController.InKeyRingScreen(false);
        }

        //--------------------------------------------------
        // 初期化
        //--------------------------------------------------
        public void Initialize(UnitVO unitVO
                             , EmblemVO emblemVO
                             , Action<UnitVO> callback
                             )
        {
            // A null callback leaves any previously stored callback in place.
            if (callback != null)
            {
                this._callback = callback;
            }
            var allPosession = App.core.playerVO
                                  .emblems
                                  .Where(vo => !vo.master.isComposingOnly)
                                  .ToList();

            this._unitVO = unitVO;
            this._equipEmblemVO = emblemVO;
            this._emblemListScrollView.SetUnitVO(unitVO);

            // With no listable emblems the scroll view is not initialized; the detail module still
            // receives the equipped emblem, possibly null, with the role bonus off.
            if (allPosession.Count == 0)
            {
                // 記章が無い時の表示にする
                Nothing(unitVO);
                this._emblemDetailModule.SetData(this._equipEmblemVO, false);
                this._emblemRemoveButton.SetActiveEx(false);
                this._noEquipTextGO.SetActiveEx(true);
                return;
            }

            // チェック初期値設定。何も装備していないなら最初の項目にする
            var initIndexs = new List<int>();
            // The initial selection holds emblem ids: the equipped one, or otherwise the first
            // listed emblem.
            if (this._equipEmblemVO != null)
            {
                initIndexs.Add(this._equipEmblemVO.id);
            }
            else
            {
                initIndexs.Add(allPosession[0].id);
            }

            this._emblemListScrollView.Initialize(allPosession
                                                 , OnClickEmblemItemList
                                                 , true
                                                 , initIndexs
                                                 , EmblemListScrollView.ShadowState.set
                                                 , false
                                                 );

            // The bonus flag is false whenever nothing is equipped, so IsApplyRoleBonus is only
            // called on a non-null emblem.
            var isApply = this._equipEmblemVO != null && this._equipEmblemVO.IsApplyRoleBonus();
            this._emblemDetailModule.SetData(this._equipEmblemVO, isApply);
            this._emblemRemoveButton.SetActiveEx(emblemVO != null);
            this._noEquipTextGO.SetActiveEx(emblemVO == null);
        }

        /// <summary>
        /// 記章一覧を選んだ時
        /// </summary>
        public void OnClickEmblemItemList(EmblemListItem emblemListItem)
        {
            // Selection is single: the list is emptied before the tapped id is added, then the
            // cursors are redrawn.
            this._emblemListScrollView._selectedList.Clear();
            this._emblemListScrollView._selectedList.Add(emblemListItem.emblemVO.id);
            this._emblemListScrollView.SetCursors(EmblemListScrollView.ShadowState.set);

            var window = Instantiate(_emblemDetailWindowPrefab).GetComponent<EmblemDetailWindow>();
            // The detail window gets OnClickEquipButton as its equip callback, so equipping from
            // that window runs the proxy request below.
            window.Initialize(emblemListItem.emblemVO, this._unitVO, OnClickEquipButton);
            WindowManager.OpenWithModal(window);
        }

        /// <summary>
        /// 記章のリストを更新する
        /// </summary>
        private void UpdateEmblemList()
        {
            var allPosession = App.core.playerVO
                                  .emblems
                                  .Where(vo => !vo.master.isComposingOnly)
                                  .ToList();

            this._emblemListScrollView.Initialize(allPosession, null, true, null, EmblemListScrollView.ShadowState.set);
        }

        /// <summary>
        /// Nothing
        /// </summary>
        /// <param name="unitVO">Unit vo.</param>
        private void Nothing(UnitVO unitVO)
        {
            foreach (var go in this._whenNothingInActiveList)
            {
                go.SetActive(false);
            }
            foreach (var go in this._whenNothingActiveList)
            {
                go.SetActive(true);
            }
        }

        /// <summary>
        /// 記章を情報を元に一覧の状態を変更する
        /// </summary>
        private void UpdateListWithoutScroll()
        {
            var allPosession = App.core.playerVO
                                  .emblems
                                  .Where(vo => !vo.master.isComposingOnly)
                                  .ToList();
            // Passes only the emblem list to UpdateTable, so the click callback and selection
            // given to Initialize are not supplied again.
            this._emblemListScrollView.UpdateTable(allPosession);
        }

        /// <summary>
        /// 記章を装備する
        /// </summary>
        /// <param name="emblemVO">Emblem vo.</param>
        public void OnClickEquipButton(EmblemVO emblemVO)
        {
            // Nothing changes locally until the proxy reports success; then the state, detail
            // module, buttons and list are refreshed before the confirmation window opens and the
            // caller's callback runs with the current unit.
            App.proxy.emblemProxy.EquipEmblem(this._unitVO.id, emblemVO.id,
                () =>
                {
                    this._equipEmblemVO = emblemVO;

                    var isApply = this._equipEmblemVO != null && this._equipEmblemVO.IsApplyRoleBonus();
                    this._emblemDetailModule.SetData(this._equipEmblemVO, isApply);

                    this._emblemRemoveButton.SetActiveEx(this._equipEmblemVO != null);
                    this._noEquipTextGO.SetActiveEx(this._equipEmblemVO == null);

                    this.UpdateListWithoutScroll();

                    var window = ConfirmWindow.Build("確認", this._equipEmblemVO.master.name + "を装備しました。", null, "閉じる");
                    WindowManager.OpenWithModal(window);

                    if (this._callback != null)
                    {
                        this._callback(this._unitVO);
                    }
                }
            );
        }

        /// <summary>
        /// 記章を外す
        /// </summary>
        public void OnClickUnEquipButton()
        {
            // Without an equipped emblem no request is sent; a notice window opens instead.
            if (this._equipEmblemVO == null)
            {
                var errorWindow = ConfirmWindow.Build("注意", "記章を装備していません。", null, "閉じる");
                WindowManager.OpenWithModal(errorWindow);
                return;
            }

            App.proxy.emblemProxy.UnEquipEmblem(this._unitVO.id, this._equipEmblemVO.id,
                () =>
                {
                    // Clearing the field first makes the following lines pass a false bonus flag,
                    // hide the remove button and show the not-equipped text.
                    this._equipEmblemVO = null;
                    var isApply = this._equipEmblemVO != null && this._equipEmblemVO.IsApplyRoleBonus();
                    this._emblemDetailModule.SetData(this._equipEmblemVO, isApply);
                    this._emblemRemoveButton.SetActiveEx(this._equipEmblemVO != null);
                    this._noEquipTextGO.SetActiveEx(this._equipEmblemVO == null);
                    this.UpdateListWithoutScroll();

                    var window = ConfirmWindow.Build("確認", "記章を外しました。", null, "閉じる");
                    WindowManager.OpenWithModal(window);

                    if (this._callback != null)
                    {
                        this._callback(this._unitVO);
                    }
                }
            );
        }

        /// <summary>
        /// 記章を製造するを選択する
        /// </summary>
        public void OnClickProduce()
        {
            // The screen is closed before the production menu scene is loaded.
            this.Close();
            ProduceMenuSceneController.Load();
        }

        /// <summary>
        /// ユニット一覧から別のユニットを選んだ時の処理
        /// </summary>
        /// <param name="unitVO">Unit vo.</param>
        public void OnClickUnitsListItem(UnitVO unitVO)
        {
            this._unitVO = unitVO;
            // 今選択したユニットが装備している記章
            _equipEmblemVO = App.core
                                .playerVO
                                .emblems
                                .FirstOrDefault(vo => vo.unit_id == _unitVO.id);
            var isApply = this._equipEmblemVO != null && this._equipEmblemVO.IsApplyRoleBonus();
            this._emblemDetailModule.SetData(this._equipEmblemVO, isApply);
            this._emblemRemoveButton.SetActiveEx(this._equipEmblemVO != null);
            this._noEquipTextGO.SetActiveEx(this._equipEmblemVO == null);
        }

        //--------------------------------------------------
        // Dispose
        //--------------------------------------------------
        protected override void Dispose()
        {
            // The base cleanup runs before the GameObject is destroyed.
            base.Dispose();
            Destroy(this.gameObject);
        }

        void OnDestroy()
        {
            if (_mainOverlayController != null)
            {
                _mainOverlayController.InKeyRingScreen(true);
            }
            // The modal reference stays null when Awake found no such scene object.
            if (_keyRingEquipScreenModal != null)
            {
                _keyRingEquipScreenModal.gameObject.SetActive(false);
            }
        }
    }
}
