/*
 * Screen for choosing the player's favourite unit, shown as a filtered and sorted scrolling list
 * with a face cut-in of the selected unit. Initialize hides the main overlay, builds the list,
 * hooks the filter list's change callback and preselects the current favourite, falling back to
 * the first listed unit. The sort button, the ascending toggle and filter changes all rebuild the
 * list through UpdateUnitScrollView. Deciding sends the chosen appearance code to the server;
 * closing restores the overlay, reopens the profile window and returns from this screen.
 */
using UnityEngine;
using Jalriren.Core;
using System.Collections.Generic;
using UnityEngine.UI;
using Jalriren.UI;
using UniLinq;
using Scenes.UnitMenu.UnitsList;
using Jalriren.VO;
using System;

namespace Jalriren.SceneController
{
    public class FavoriteUnitSelectScreen : ScreenBase
    {
        [SerializeField]
        private Scenes.UnitMenu.UnitsList.UnitsListScrollView _unitsListScrollView;
        [SerializeField]
        private GameObject _sortWindowPrefab;

        [SerializeField]
        private Scenes.Shared.UnitFilterList _filterList;

        [SerializeField]
        private GameObject _profileWindowPreafab;

        [SerializeField]
        private Text _nameText;

        [SerializeField]
        private Text _sortKindText;
        [SerializeField]
        private Text _sortAcsendingText;

        [SerializeField]
        private CutInOut _faceCutIn;
        /// <summary>
        /// Filtered and sorted units currently shown; replaced on every rebuild, so indexes into it
        /// hold only until the next rebuild.
        /// </summary>
        private List<UnitVO> _unitVOs;

        // 現在選択中のユニット
        private UnitVO _unitVO;

        public override Action onReturnClick
        {
            // The return action behaves like the close button, so it also reopens the profile
            // window.
            get { return () => OnClickClose(); }
        }
        public void Initialize()
        {
            Jalriren.Core.App.sceneLoader.mainOverlayGO.SetActive(false);

            UpdateUnitScrollView(true);

            _filterList.Initialize(() => {
                UpdateUnitScrollView(true);
            });

            UpdateUnitScrollView();

            // ユニットの並び変えを行っているので、
            // もう一度再検索する必要がある
            var unitVO = _unitVOs.FirstOrDefault(a => a.appearance_code == Core.App.core.playerVO.favorite_appearance_code);
            // If the favourite is filtered out, the first unit is used; an empty filtered list
            // leaves no unit selected.
            if (unitVO != null)
            {
                OnClickUnitsListItem(unitVO);
            }else if (_unitVOs.Count > 0)
            {
                OnClickUnitsListItem(_unitVOs[0]);
            }
        }

        /// <summary>
        /// Order matters: the sort labels are refreshed first, then the full App.core unit list is
        /// filtered, then the filtered result is sorted, and each unit is finally wrapped in a list
        /// item whose click selects it.
        /// </summary>
        private void UpdateUnitScrollView(bool fixPos = true)
        {
            // ソートを取得する前にソートテキストを更新する
            Scenes.Shared.UnitSortWindow.SetSortText(_sortKindText,_sortAcsendingText);

            // 並び換え前に絞込みを行っておく
            _unitVOs = _filterList.GetFilteredList(App.core.unitVOs);

            // 絞込み結果を並び換えする
            _unitVOs = Scenes.Shared.UnitSortWindow.GetSortedList(_unitVOs);

            var itemVOs = new List<UnitsListItemVO>();
            foreach (var unitVO in _unitVOs)
            {
                var itemVO = new UnitsListItemVO();
                itemVO.unitVO = unitVO;
                itemVO.onClick = OnClickUnitsListItem;
                itemVOs.Add(itemVO);
            }
            _unitsListScrollView.Init(itemVOs,fixPos);
        }


        public void OnClickSortAcsendingButton()
        {
            // Flips the ascending flag held by UnitSortWindow, then rebuilds so both the label and
            // the order reflect it.
            Scenes.Shared.UnitSortWindow.SortAcsendingChange();
            UpdateUnitScrollView();
        }

        private void OnClickUnitsListItem(UnitVO unitVO)
        {
            _unitVO = unitVO;
            // Clears the face images of the previous selection before the new face is loaded.
            foreach (Transform image in _faceCutIn.transform)
            {
                Destroy(image.gameObject);
            }
            
            Jalriren.Core.SceneLoader.Instance.LoadAssetBundleAsync(unitVO.face_scene_image_path, (asset) =>
            {
                GameObject prefab = Instantiate((GameObject)asset);
                prefab.transform.SetParent(_faceCutIn.transform, false);
                // The cut-in is placed 700 units left and 82 down, then fades in over 0.3 seconds
                // toward a point 700 units to the right, so the face slides in from the left.
                _faceCutIn.transform.GetRectTransform().anchoredPosition = (Vector2.up * (-82)) + (Vector2.left * 700f);
                _faceCutIn.StartFadeIn(0.3f, _faceCutIn.transform.localPosition + (Vector3.right * 700f),true);
            });
            // The name is set at once, while the face appears only after the asset bundle finishes
            // loading.
            _nameText.text = unitVO.name;
        }

        public void OnClickSortButton()
        {
            // The sort window calls back into this screen to rebuild the list with the chosen
            // sort.
            var win = Instantiate(_sortWindowPrefab).GetComponent<Scenes.Shared.UnitSortWindow>();
            win.Initialize(() =>{
                UpdateUnitScrollView();
            });
            win.SetCenter();
            WindowManager.OpenWithModal(win);
        }

        public void OnClickDecide()
        {
            // Nothing is sent when no unit is selected, for example when the filtered list was
            // empty at initialization and no item has been clicked since.
            if (_unitVO == null) return;
            Core.App.proxy.playerProxy.UpdateFavoriteUnit(_unitVO.appearance_code, () =>
                {
                    // Runs only after the server accepts the change, so the overlay icon is
                    // updated before the profile window is reopened.
                    Core.SceneLoader.Instance.SetSupportUnitFaceIconInOverlay();
                    OnClickClose();
                });
        }

        public void OnClickClose()
        {
            Core.App.sceneLoader.mainOverlayGO.SetActive(true);
            // プロファイルのアイコンが変わったのを
            // ウィンドウを開き直して反映
            ProfileWindow window = Instantiate(_profileWindowPreafab).GetComponent<ProfileWindow>();
            window.Initialize();
            WindowManager.OpenWithModal(window);
            ScreenManager.Return();
        }
    }
}
