using System;
using System.Collections.Generic;
using System.Linq;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.UI;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.WorldMap
{
    /// <summary>
    /// マップ機能の処理
    /// The map of one region of the world, a character, an event or a sub story: its areas joined
    /// in order, the player's mark on the last area open to them, and the step to the region before
    /// or after it, which opens once one of its areas can be entered.
    /// </summary>
    public class MapModule : MonoBehaviour
    {
        [SerializeField]
        private GameObject _charMapSelectScreenPrefab = null;
        [SerializeField]
        private GameObject _areaInfoScreenPrefab = null;
        [SerializeField]
        private GameObject _areaPointPrefab = null;
        [SerializeField]
        private GameObject _areaPointLinePrefab = null;
        [SerializeField]
        private Transform _areaPointParent = null;
        [SerializeField]
        private ScrollRect _mapScrollRect = null;
        [SerializeField]
        private Text _regionNameText = null;
        [SerializeField]
        private GameObject _mapInfo = null;
        [SerializeField]
        private RawImage _mapBG = null;
        [SerializeField]
        private GameObject _prevRegionButtonGO = null;
        [SerializeField]
        private GameObject _nextRegionButtonGO = null;
        [SerializeField]
        private GameObject _charaIconPrefab = null;
        [SerializeField]
        private Transform _rewardIconParent = null;
        [SerializeField]
        private GameObject _areaSelectMarkGO = null;

        private List<RegionMasterVO> _allRegionMasterList = null;
        private List<AreaMasterVO> _areaMasterVOList = new List<AreaMasterVO>();
        private RegionMasterVO _regionMasterVO = null;

        /// <summary>
        /// Set while the character map list was left to a character map, so that coming back to
        /// the world map opens the list again.
        /// </summary>
        [HideInInspector]
        public bool _charMapScreenOn = false;

        public RegionMasterVO regionMaster
        {
            get
            {
                return _regionMasterVO;
            }
        }

        public void Initialize(List<RegionMasterVO> allRegionMasterList, RegionMasterVO currentRegionMasterVO, Texture2D mapBg, bool mapInfoActive = true)
        {
            _allRegionMasterList = allRegionMasterList;
            _regionMasterVO = currentRegionMasterVO;
            _areaMasterVOList = App.core.areaMasterDic.Values.Where(vo => vo.region_code == currentRegionMasterVO.code).OrderBy(vo => vo.code).ToList();
            _mapBG.texture = mapBg;
            _mapInfo.SetActive(mapInfoActive);
            _areaSelectMarkGO.SetActive(false);

            _regionNameText.text = _regionMasterVO.name;
            CreateAreaPoints();
            UpdateRegionButtons();
        }

        /// <summary>
        /// A region opens once any of its areas can be entered.
        /// </summary>
        public static bool IsOpenRegion(RegionMasterVO regionMasterVO)
        {
            return App.core.areaMasterDic.Values.Any(vo => vo.region_code == regionMasterVO.code && vo.ableToEnter);
        }

        /// <summary>
        /// The neighbour of the shown region in the region list, step -1 or 1; null past either
        /// end or while it is not open.
        /// </summary>
        public RegionMasterVO GetOpenNeighbourRegion(int step)
        {
            int index = _allRegionMasterList.IndexOf(_regionMasterVO) + step;
            if (index < 0 || index >= _allRegionMasterList.Count)
            {
                return null;
            }
            var regionMasterVO = _allRegionMasterList[index];
            return IsOpenRegion(regionMasterVO) ? regionMasterVO : null;
        }

        private void UpdateRegionButtons()
        {
            _prevRegionButtonGO.SetActive(GetOpenNeighbourRegion(-1) != null);
            _nextRegionButtonGO.SetActive(GetOpenNeighbourRegion(1) != null);
        }

        /// <summary>
        /// 地点を生成する
        /// </summary>
        private void CreateAreaPoints()
        {
            ClearRewardIcons();
            ClearAreaPoints();
            // One connector between each pair of neighbouring areas, in code order.
            for (int i = 0; i < _areaMasterVOList.Count - 1; i++)
            {
                Vector2 start = _areaMasterVOList[i].pos;
                Vector2 end = _areaMasterVOList[i + 1].pos;
                var trans = Instantiate(_areaPointLinePrefab).transform as RectTransform;
                trans.SetParent(_areaPointParent, false);
                trans.anchoredPosition = (start + end) * 0.5f;
                trans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, Mathf.Rad2Deg * Mathf.Atan2(end.y - start.y, end.x - start.x)));
                trans.sizeDelta = new Vector2(Vector2.Distance(end, start), trans.sizeDelta.y);
            }

            foreach (var areaMasterVO in _areaMasterVOList)
            {
                var trans = Instantiate(_areaPointPrefab).transform as RectTransform;
                trans.SetParent(_areaPointParent, false);
                trans.anchoredPosition = areaMasterVO.pos;
                trans.GetComponent<AreaPoint>().SetData(areaMasterVO, OnClickAreaPoint);
            }

            //アイコンの表示
            var currentAreaMasterVO = _areaMasterVOList.LastOrDefault(vo => vo.ableToEnter);
            if (currentAreaMasterVO != null)
            {
                var charaTra = Instantiate(_charaIconPrefab).transform as RectTransform;
                charaTra.SetParent(_rewardIconParent, false);
                charaTra.anchoredPosition = currentAreaMasterVO.pos;
                var faceScene2dImagePath = App.core.playerVO.favoriteShikihimeMasterVO.face_scene_2d_image_path;
                SceneLoader.Instance.LoadAssetBundleAsync(faceScene2dImagePath, asset =>
                {
                    var ft = Instantiate(asset as GameObject);
                    ft.transform.SetParent(charaTra.Find("CharacterParent").transform, false);
                });
                charaTra.Find("CharacterParent").gameObject.AddComponent<HarmonicMove>();
            }
        }

        private void OnClickAreaPoint(AreaMasterVO vo)
        {
            _mapInfo.SetActive(false);
            OpenAreaInfoScreen(_regionMasterVO, vo);
        }

        /// <summary>
        /// エリア情報画面を開く
        /// The support-unit bonus is shown for areas with an enemy group that can drop a bonus.
        /// </summary>
        public void OpenAreaInfoScreen(RegionMasterVO regionMaster, AreaMasterVO areaMaster)
        {
            var displayAvatarBonus = areaMaster.GetEnemyGroupDataList().Any(data => data.enemyGroupMasterVO.hasBonusDropItem());
            var areaInfoScreen = Instantiate(_areaInfoScreenPrefab).GetComponent<AreaInfoScreen>();
            areaInfoScreen.Initialize(regionMaster, areaMaster, null, () =>
            {
                if (_mapInfo != null)
                {
                    _mapInfo.SetActive(true);
                }
            }, null, displayAvatarBonus);
            ScreenManager.Open(areaInfoScreen, false, true, true, true);
        }

        /// <summary>
        /// Shows an area on the map: the map moves to its region if it lies in another of the
        /// listed regions, then scrolls to it and marks it.
        /// </summary>
        public void GotoArea(AreaMasterVO areaMaster)
        {
            if (areaMaster.region_code != _regionMasterVO.code)
            {
                var regionMasterVO = _allRegionMasterList.FirstOrDefault(vo => vo.code == areaMaster.region_code);
                if (regionMasterVO == null)
                {
                    return;
                }
                ChangeRegion(regionMasterVO, () => GotoArea(areaMaster));
                return;
            }

            if (_mapScrollRect != null)
            {
                _mapScrollRect.StopMovement();
                _mapScrollRect.content.anchoredPosition = -areaMaster.pos;
            }
            _areaSelectMarkGO.transform.SetParent(_areaPointParent, false);
            (_areaSelectMarkGO.transform as RectTransform).anchoredPosition = areaMaster.pos;
            _areaSelectMarkGO.SetActive(true);
        }

        /// <summary>
        /// Shows another region in place, once its background has loaded.
        /// </summary>
        private void ChangeRegion(RegionMasterVO regionMasterVO, Action callback = null)
        {
            SceneLoader.Instance.LoadAssetBundleAsync(regionMasterVO.bg_image_path, asset =>
            {
                Initialize(_allRegionMasterList, regionMasterVO, asset as Texture2D, true);
                if (callback != null) callback();
            });
        }

        public void OnClickPrevRegionButton()
        {
            var regionMasterVO = GetOpenNeighbourRegion(-1);
            if (regionMasterVO != null)
            {
                ChangeRegion(regionMasterVO);
            }
        }

        public void OnClickNextRegionButton()
        {
            var regionMasterVO = GetOpenNeighbourRegion(1);
            if (regionMasterVO != null)
            {
                ChangeRegion(regionMasterVO);
            }
        }

        /// <summary>
        /// そうめしボタンのクリックイベント
        /// </summary>
        public void OnClickCharAreaButton()
        {
            App.proxy.areaProxy.UpdateCharRegions(() =>
            {
                var screen = Instantiate(_charMapSelectScreenPrefab).GetComponent<CharMapSelectScreen>();
                screen.Initialize(OnClickCharMapListItem, null, this);
                ScreenManager.Open(screen, true, true, true, true);
            });
        }

        private void OnClickCharMapListItem(RegionVO regionVO)
        {
            CharMapSceneController.Load(regionVO.master.required_shikihime_code);
        }

        /// <summary>
        /// メインエリアボタンのクリックイベント
        /// </summary>
        public void OnClickMainAreaButton()
        {
            WorldMapSceneController.Load();
        }

        /// <summary>
        /// 塔エリアボタンのクリックイベント
        /// </summary>
        public void OnClickTowerAreaButton()
        {
            TowerMapSceneController.Load();
        }

        private void ClearAreaPoints()
        {
            foreach (Transform child in _areaPointParent.transform)
            {
                // The select mark lives among the points but is kept.
                if (child.gameObject == _areaSelectMarkGO) continue;
                Destroy(child.gameObject);
            }
        }

        private void ClearRewardIcons()
        {
            foreach (Transform child in _rewardIconParent.transform)
            {
                Destroy(child.gameObject);
            }
        }

        public void Dispose()
        {
            _mapInfo.SetActive(false);
            _areaMasterVOList.Clear();
            ClearAreaPoints();
            ClearRewardIcons();
        }
    }
}
