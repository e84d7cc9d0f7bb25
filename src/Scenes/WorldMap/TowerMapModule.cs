/*
 * Drives the tower map screen: it draws the current region's area points joined by lines, marks
 * the player's current area with the favourite character icon, lists unopened chests, and keeps a
 * remaining-time label and a revive button up to date every frame. Initialize must run first; it
 * stores the region, tower master and area list, then UpdateData fetches the player's tower state
 * that every later step reads. Click handlers open info, revive, ranking and reset screens, and
 * most of them hand back callbacks that call UpdateData again so the map is rebuilt from fresh
 * player data. Event towers and normal towers differ in which buttons show, how revival is gated
 * and where the selection mark sits.
 */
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
    /// 塔マップ機能の処理
    /// </summary>
    public class TowerMapModule : MonoBehaviour
    {
        [SerializeField]
        private GameObject _charMapSelectScreenPrefab = null;
        [SerializeField]
        private GameObject _areaInfoScreenPrefab = null;
        [SerializeField]
        private GameObject _wallInfoScreenPrefab = null;
        [SerializeField]
        private GameObject _selectReviveUnitScreenPrefab = null;

        /// <summary>
        /// Ordered regions of the current tower; a region's position in this list, plus one, is the
        /// floor number shown on screen.
        /// </summary>
        private List<RegionMasterVO> _allRegionMasterList = null;
        [SerializeField]
        private List<AreaMasterVO> _areaMasterVOList = null;
        private RegionMasterVO _regionMasterVO = null;
        private TowerMasterVO _towerMasterVO = null;
        /// <summary>
        /// Player-side tower progress, taken from the player's towers dictionary in UpdateData;
        /// Update does nothing until both this and the tower master are set.
        /// </summary>
        private TowerVO _towerVO = null;
        [SerializeField]
        private GameObject _areaPointPrefab = null;
        [SerializeField]
        private GameObject _areaPointLinePrefab = null;
        [SerializeField]
        private Transform _areaPointParent = null;
        [SerializeField]
        private Text _regionNameText = null;
        [SerializeField]
        private GameObject _mapInfo = null;
        [SerializeField]
        private Text _time = null;
        [SerializeField]
        private RawImage _mapBG = null;
        [SerializeField]
        private GameObject _reviveButtonGO = null;
        [SerializeField]
        private GameObject _rankingButtonGO = null;
        [SerializeField]
        private GameObject _resetButtonGO = null;
        [SerializeField]
        private Transform _chestGroup = null;
        [SerializeField]
        private GameObject _chestItemPrefab = null;
        [SerializeField]
        private GameObject _charaIconPrefab = null;
        [SerializeField]
        private Transform _rewardIconParent = null;

        [SerializeField]
        private Text _currentFloor = null;
        [SerializeField]
        private GameObject _chestResultWindowPrefab = null;
        [SerializeField]
        private GameObject _chestDropWindowPrefab = null;
        [SerializeField]
        private GameObject _towerRankingScreenPrefab = null;
        [SerializeField]
        private Transform _towerAreaButtonTransform = null;
        [SerializeField]
        private Transform _eventAreaButtonTransform = null;
        [SerializeField]
        private GameObject _areaSelectMarkGO = null;

        [SerializeField]
        private GameObject _eventButton = null;
        [SerializeField]
        private EventMap.EventMapBalloon _eventMapBalloon = null;
        /// <summary>蘇生ボタンの背景が変化する高さ</summary>
        public const int BG_ENABLE_HEIGHT = 130;

        public RegionMasterVO regionMaster
        {
            get
            {
                return _regionMasterVO;
            }
        }

        public TowerMasterVO towerMaster
        {
            get
            {
                return _towerMasterVO;
            }
        }
        /// <summary>時間切れチェックに使用しているフラグ</summary>
        private bool _timeUpFlg = false;

        public void Update()
        {
            // An empty chest group is hidden here as well, so once the last chest item is gone the
            // group disappears on a later frame.
            if (_chestGroup.childCount == 0)
            {
                _chestGroup.gameObject.SetActive(false);
            }
            // Guards the per-frame refresh until Initialize and UpdateData have supplied the tower
            // data.
            if (_towerMasterVO == null || _towerVO == null)
            {
                return;
            }
            UpdateTowerInfo();
            UpdateReviveButton();
        }

        public void Initialize(List<RegionMasterVO> allRegionMasterList, RegionMasterVO currentRegionMasterVO, Texture2D mapBg,TowerMasterVO towerMasterVO,bool mapInfoActive = true,TowerChestVO towerChestVO = null)
        {
            // Only areas whose region_code matches the chosen region are kept, in the dictionary's
            // value order, which is the order the points and lines are drawn.
            List<AreaMasterVO> areaMasterVOList = App.core.areaMasterDic.Values.Where(vo => vo.region_code == currentRegionMasterVO.code).ToList();
            _allRegionMasterList = allRegionMasterList;
            _towerMasterVO = towerMasterVO;
            _areaMasterVOList = areaMasterVOList;
            _regionMasterVO = currentRegionMasterVO;
            _mapBG.texture = mapBg;
            // When a chest was just earned the tutorial check is put off; SetChestGroup runs it
            // after the chest drop window closes.
            if (towerChestVO == null)
            {
                PlayTowerSixTutorial();
            }
            if (mapInfoActive)
            {
                _mapInfo.SetActive(true);
            }
            // UpdateData must come before SetChestGroup because it loads _towerVO, whose chest
            // list SetChestGroup reads.
            UpdateData();
            SetChestGroup(towerChestVO);
            SetGameObjects();

            _eventButton.gameObject.SetActive(true);
        }

        private void PlayTowerSixTutorial()
        {
            // Runs only for a non-event tower on one specific region, and only while tutorial 116
            // is still locked for the player.
            if (!_towerMasterVO.is_event && _regionMasterVO.code == 110600)
            {
                if (!App.core.playerVO.IsUnlockTutorial(116))
                {
                    // Touch blocking is turned on before the tutorial data arrives and turned off
                    // in the second callback that Show is given.
                    TutorialPlayer.Instance.SetNotTouchModal(true);
                    AppProxy.Instance.tutorialProxy.Show(116, (tutorialVO) =>
                    {
                        TutorialPlayer.Instance.Init(tutorialVO, null);
                    }, () =>
                    {
                        TutorialPlayer.Instance.SetNotTouchModal(false);
                    });
                }
            }
        }

        private void SetGameObjects()
        {
            // The revive button is hidden only for an event tower with no revival item code;
            // normal towers always show it.
            if (_towerMasterVO.is_event && _towerMasterVO.revival_item_code == 0)
            {
                _reviveButtonGO.SetActive(false);
            }
            else
            {
                _reviveButtonGO.SetActive(true);
            }
            _rankingButtonGO.SetActive(!_towerMasterVO.is_event);
            _resetButtonGO.SetActive(_towerMasterVO.is_event);

            // The selection mark is reparented under the event or the tower area button depending
            // on the tower type, keeping its local layout because worldPositionStays is false.
            if (_towerMasterVO.is_event)
            {
                _areaSelectMarkGO.transform.SetParent(_eventAreaButtonTransform, false);
            }
            else
            {
                _areaSelectMarkGO.transform.SetParent(_towerAreaButtonTransform, false);
            }
        }

        public void UpdateData()
        {
            // Tower state is read again on every call, so after a revive, wall action or reset the
            // map reflects the latest player data.
            _towerVO = App.core.playerVO.towers[_towerMasterVO.code];
            CreateAreaPoints();
            _regionNameText.text = _regionMasterVO.name;
            // Floor number is one-based: the third region in the list shows 3, and a region
            // missing from the list shows 0.
            _currentFloor.text = (_allRegionMasterList.IndexOf(_regionMasterVO) + 1).ToString();
            if (_towerMasterVO.is_event)
            {
                // リセットボタンの表示変更
                _resetButtonGO.GetComponent<ShadingButton>().interactable = _towerVO.can_event_reset;
            }
        }

        /// <summary>
        /// 地点を生成する
        /// </summary>
        private void CreateAreaPoints()
        {
            // Everything drawn earlier is destroyed first so repeated UpdateData calls do not
            // stack duplicate points and icons.
            ClearRewardIcons();
            ClearAreaPoints();
            // One line per neighbouring pair of areas, so N areas give N-1 lines; placed at the
            // midpoint, rotated to the pair's angle and stretched to their distance. For (0,0) to
            // (100,100) that is position (50,50), 45 degrees and width about 141.4.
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

            // Points are created after the lines so they sit later in the same parent's hierarchy;
            // the last area in the list is flagged through the third SetData argument.
            for (int i = 0; i < _areaMasterVOList.Count; i++)
            {
                var trans = Instantiate(_areaPointPrefab).transform as RectTransform;
                trans.SetParent(_areaPointParent, false);
                trans.anchoredPosition = _areaMasterVOList[i].pos;
                trans.GetComponent<TowerAreaPoint>().SetData(_areaMasterVOList[i], OnClickAreaPoint, i == _areaMasterVOList.Count - 1);
            }

            //アイコンの表示
            int currentAreaVOIndex = _areaMasterVOList.FindLastIndex(areaVO => areaVO.code == _towerVO.current_area_code);

            // No icon is placed when the player's current area code is not in this region.
            if (currentAreaVOIndex != -1)
            {
                // Kind 3 areas are the ones that open the wall info screen; when the player stands
                // on one, the icon is drawn on the area before it instead.
                if (_areaMasterVOList[currentAreaVOIndex].kind == 3)
                {
                    currentAreaVOIndex -= 1;
                }

                var areaMasterVO = _areaMasterVOList[currentAreaVOIndex];
                var charaTra = Instantiate(_charaIconPrefab).transform as RectTransform;
                charaTra.SetParent(_rewardIconParent, false);
                charaTra.anchoredPosition = areaMasterVO.pos;
                var faceScene2dImagePath = App.core.playerVO.favoriteShikihimeMasterVO.face_scene_2d_image_path;
                var list = new List<string>()
                {
                    faceScene2dImagePath
                };
                // The character face is loaded asynchronously, so the icon appears first and its
                // face is attached under CharacterParent once the bundle arrives.
                SceneLoader.Instance.LoadAssetBundlesAsync(list, faceSceneDic =>
                {
                    var ft = Instantiate(faceSceneDic[faceScene2dImagePath] as GameObject);
                    ft.transform.SetParent(charaTra.Find("CharacterParent").transform, false);
                    // Each child Image has its material cleared, and the last child is moved to be
                    // the first sibling so it is drawn behind the others.
                    for (int i = 0; i < ft.transform.childCount; i++)
                    {
                        var image = ft.transform.GetChild(i).GetComponent<Image>();
                        if (image != null)
                        {
                            image.material = null;
                        }
                        if (i == ft.transform.childCount - 1)
                        {
                            ft.transform.GetChild(i).transform.SetAsFirstSibling();
                        }
                    }
                });
                var charaHarmonicMove = charaTra.Find("CharacterParent").gameObject;
                // The motion component goes on CharacterParent right away, without waiting for the
                // face asset to load.
                charaHarmonicMove.AddComponent<HarmonicMove>();
            }
        }

        private void OnClickAreaPoint(AreaMasterVO vo)
        {
            // Map info is hidden while a detail screen is open; the screens' close callbacks show
            // it again.
            _mapInfo.SetActive(false);
            if (vo.kind == 3)
            {
                OpenWallInfoScreen(vo);
            }
            else
            {
                OpenAreaInfoScreen(_regionMasterVO, vo);
            }
        }

        /// <summary>
        /// エリア情報画面を開く
        /// </summary>
        /// <param name="regionMaster"></param>
        /// <param name="areaMaster"></param>
        public void OpenAreaInfoScreen(RegionMasterVO regionMaster, AreaMasterVO areaMaster)
        {
            var areaInfoScreen = Instantiate(_areaInfoScreenPrefab).GetComponent<AreaInfoScreen>();
            areaInfoScreen.Initialize(regionMaster, areaMaster, _towerVO, () =>
              {
                  // The null check covers the map info object having been destroyed before the
                  // screen closes.
                  if (_mapInfo != null)
                  {
                      _mapInfo.SetActive(true);
                  }
              });
            ScreenManager.Open(areaInfoScreen, false, true, true, true);
        }

        /// <summary>
        /// 城壁情報画面を開く
        /// </summary>
        public void OpenWallInfoScreen(AreaMasterVO areaMaster)
        {
            var wallInfoScreen = Instantiate(_wallInfoScreenPrefab).GetComponent<WallInfoScreen>();
            AreaVO areaVO = App.core.playerVO.areas.FirstOrDefault(a => a.area_code == areaMaster.code);
            // The first callback rebuilds the map so a change to the wall's state is shown; the
            // second restores the map info panel. The player's AreaVO may be null if no matching
            // area exists.
            wallInfoScreen.Initialize(areaMaster, areaVO, _towerVO, () =>
              {
                  UpdateData();
              }, () =>
              {
                  if (_mapInfo != null)
                  {
                      _mapInfo.SetActive(true);
                  }
              });
            ScreenManager.Open(wallInfoScreen, false, true, true, true);
        }

        /// <summary>
        /// そうめしボタンのクリックイベント
        /// </summary>
        public void OnClickCharAreaButton()
        {
            // The screen is built only after the server call to refresh character regions returns.
            App.proxy.areaProxy.UpdateCharRegions(() =>
            {
                var screen = Instantiate(_charMapSelectScreenPrefab).GetComponent<CharMapSelectScreen>();
                screen.Initialize(OnClickCharMapListItem);
                ScreenManager.Open(screen, true, true, true, true);
            });
        }

        /// <summary>
        /// メインエリアボタンのクリックイベント
        /// </summary>
        public void OnClickMainAreaButton()
        {
            WorldMapSceneController.Load();
        }

        /// <summary>
        /// 遊郭エリアボタンのクリックイベント
        /// </summary>
        public void OnClickTowerAreaButton()
        {
            // Only acts when the current tower is an event tower; on a normal tower this button
            // does nothing.
            if (_towerMasterVO.is_event == false)
            {
                return;
            }
            // Players below rank 10 get an explanation window instead of the tower map load.
            if (App.core.playerVO.rank < 10)
            {
                var confirmWindow = ConfirmWindow.Build("確認",string.Format("黄泉比良坂はプレイヤーランク{0}で解放されます。",10),null,"閉じる");
                WindowManager.OpenWithModal(confirmWindow);
                return;
            }
            TowerMapSceneController.Load(null, null, null, null, 1, true);
        }

        public void OnClickEventButton()
        {
            // Runs a chain of asynchronous loads: the balloon's chosen master selects a tower by
            // kind_code, tower data and event data are loaded, the tower is entered, and the
            // latest region's background is loaded. Only then is the module initialised again for
            // that tower, with map info on and no new chest.
            _eventMapBalloon.OpenBalloon(3,_regionMasterVO.tower_code,master =>
            {
                App.proxy.towerProxy.Load(towerVOs =>
                {
                    App.proxy.eventProxy.Load(master.code, eventVO =>
                    {
                        // The tower master comes from the loaded list by the balloon entry's
                        // kind_code, and the same kind_code picks which regions make up the floor
                        // list.
                        TowerMasterVO towerMaster = towerVOs.Find(a => a.code == master.kind_code);
                        App.proxy.towerProxy.EnterTower(towerMaster.code, towerVO =>
                        {
                            var regionMasterVO = towerVO.LatestRegionMaster();
                            SceneLoader.Instance.LoadAssetBundleAsync(regionMasterVO.bg_image_path, asset =>
                            {
                                List<RegionMasterVO> regionMasterVOs = MasterVO.Instance.RegionMasterVOs.Where(vo => vo.tower_code == master.kind_code).ToList();
                                Initialize(regionMasterVOs, regionMasterVO, asset as Texture2D, towerMaster);
                            });
                        });
                    });
                });
            });
        }

        private void OnClickCharMapListItem(RegionVO regionVO)
        {
            CharMapSceneController.Load(regionVO.master.required_shikihime_code);
        }

        public void OnClickReviveButton()
        {
            OpenSelectReviveUnitScreen();
        }

        public void OnClickRankingButton()
        {
            // The ranking category depends on the player's rank and the tower code; when none
            // matches, a message window is shown and nothing is loaded.
            var category = RankingCategoryMasterVO.GetCategoryMaster(1, App.core.playerVO.rank, _towerVO.tower_code);
            if (category == null)
            {
                var confirmWindow = ConfirmWindow.Build("確認","存在しないランキングです。",null,"閉じる");
                WindowManager.OpenWithModal(confirmWindow);
            }
            else
            {
                // The ranking screen is created only after the ranking data for this tower has
                // loaded.
                App.proxy.rankingProxy.LoadRanking(category, _towerMasterVO.code, 0, (vo) =>
                {
                    var stageRankingScreen = Instantiate(_towerRankingScreenPrefab).GetComponent<TowerRankingScreen>();
                    stageRankingScreen.Initialize(vo, _towerMasterVO.code, category);
                    ScreenManager.Open(stageRankingScreen, false, true, true, true);
                });
            }
        }

        /// <summary>
        /// 階層リセットボタンのクリック時
        /// </summary>
        public void OnClickEventResetButton()
        {
            // Only a Yes choice triggers the server reset; dismissing the window changes nothing.
            var window = YesNoWindow.Build("階層リセット",
                                                            "現在の進行度をリセットし、イベントの開始地点に戻ります。\nよろしいですか？\n\n<color=red>※入手した宝箱は無くなりません。\n" +
                                                            "※階層リセットは1日1回のみ実行可能で、\n毎日5:00に再度実行可能になります。</color>",
                                                            () =>
                                                            {
                                                                ResetEventTower();
                                                            });

            WindowManager.OpenWithModal(window);
        }

        /// <summary>
        /// 階層をリセットする
        /// </summary>
        void ResetEventTower()
        {
            // After the server reset, the region and its area list are rebuilt before UpdateData,
            // because CreateAreaPoints draws from _areaMasterVOList; the floor list in
            // _allRegionMasterList stays as it was.
            App.proxy.towerProxy.ResetEventTower(_towerVO.tower_code, (towerVO) =>
            {
                // 現在の進行度を開始地点に戻す
                _regionMasterVO = towerVO.LatestRegionMaster();
                // 城壁やエリアの解放情報、インタラクションを更新
                _areaMasterVOList = App.core.areaMasterDic.Values.Where(vo => vo.region_code == _regionMasterVO.code).ToList();
                UpdateData();

                var window = ConfirmWindow.Build("確認", "階層リセットが完了しました。", null, "閉じる");

                WindowManager.OpenWithModal(window);
            });
        }

        private void OpenSelectReviveUnitScreen()
        {
            var itemVO = App.core.items.FirstOrDefault(vo => vo.item_code == _towerMasterVO.revival_item_code);
            // Event towers need at least one revival item in the inventory; normal towers open the
            // screen with no item check.
            if (_towerMasterVO.is_event && (itemVO == null || !(itemVO.num > 0)))
            {
                var window = ConfirmWindow.Build("確認", App.core.itemMasters[_towerMasterVO.revival_item_code].name + "が不足しています", null, "閉じる");
                WindowManager.OpenWithModal(window);
            }
            else
            {
                _mapInfo.SetActive(false);
                var selectReviveUnitScreen = Instantiate(_selectReviveUnitScreenPrefab).GetComponent<SelectReviveUnitScreen>();
                // Closing the revive screen shows map info again and rebuilds the map so revived
                // units and the cooldown are current.
                selectReviveUnitScreen.Initialize(_towerVO, () =>
                {
                    _mapInfo.SetActive(true);
                    UpdateData();
                }, _towerMasterVO.revival_item_code);
                ScreenManager.Open(selectReviveUnitScreen, true, true, true, true);
            }
        }

        private void SetChestGroup(TowerChestVO towerChestVO)
        {
            ClearChestGroup();
            // Existing chests are listed, except the one just earned, which is held back and added
            // with the isNew flag once the chest drop window finishes.
            if (_towerVO.chests.Count > 0)
            {
                _chestGroup.gameObject.SetActive(true);
                foreach (var chestVO in _towerVO.chests)
                {
                    if (towerChestVO != null && chestVO.id == towerChestVO.id)
                    {
                        continue;
                    }
                    CreateChest(chestVO);
                }
            }
            if (towerChestVO != null)
            {
                OpenGetChestWindow(() =>
                {
                    // The tutorial check that Initialize skipped runs here, after the drop window
                    // is done.
                    PlayTowerSixTutorial();
                    _chestGroup.gameObject.SetActive(true);
                    CreateChest(towerChestVO, true);
                });
            }
        }

        /// <summary>
        /// 宝箱を生成する
        /// </summary>
        private void CreateChest(TowerChestVO towerChestVO, bool isNew = false)
        {
            var chestItem = Instantiate(_chestItemPrefab, _chestGroup, false).GetComponent<ChestItem>();
            chestItem.Initialize(towerChestVO, (vo) =>
            {
                // Opening a chest goes through the server; on success the result window opens and
                // the chest is removed from the player's tower chest list.
                App.proxy.towerProxy.OpenChest(vo.id, items =>
                {
                    OpenChestResultWindow(items);
                    App.core.playerVO.towers[_towerMasterVO.code].chests.Remove(vo);
                });
            }, isNew);
        }

        private void OpenChestResultWindow(List<ItemVO> itemVOs)
        {
            ChestResultWindow chestResultWindow = Instantiate(_chestResultWindowPrefab).GetComponent<ChestResultWindow>();
            chestResultWindow.Initialize(itemVOs);
            WindowManager.OpenWithModal(chestResultWindow);
        }

        private void ClearChestGroup()
        {
            // Each chest item is disposed before its object is destroyed; Destroy takes effect at
            // the end of the frame, so the loop over the children is not disturbed.
            foreach (Transform child in _chestGroup)
            {
                child.GetComponent<ChestItem>().Dispose();
                Destroy(child.gameObject);
            }
            _chestGroup.gameObject.SetActive(false);
        }

        /// <summary>
        /// 残り時間を更新する
        /// </summary>
        private void UpdateTowerInfo()
        {
            DateTime nowDate = App.Now;
            TimeSpan remainTimespan;
            // Remaining time is rounded up to whole minutes, so 90.2 minutes left shows as 01:31;
            // any negative result is clamped to zero.
            TimeSpan currentRemainTime = _towerMasterVO.end_at - nowDate;
            remainTimespan = TimeSpan.FromMinutes(System.Math.Ceiling(currentRemainTime.TotalMinutes));
            if (remainTimespan.TotalSeconds <= 0)
            {
                remainTimespan = TimeSpan.Zero;
            }
            string timeText = "残り時間　あと";
            // More than one day left shows only the day count, for example 2 days 5 hours as 2日;
            // otherwise hours and minutes are shown.
            if (remainTimespan.TotalDays > 1)
            {
                timeText += remainTimespan.Days + "日";
            }
            else
            {
                timeText += string.Format("{0:D2}:{1:D2}", remainTimespan.Hours, remainTimespan.Minutes);
            }

            _time.text = timeText;

            // At zero, a single window is shown whose close action closes all windows and screens
            // and loads the player's garden scene.
            if (remainTimespan.TotalSeconds <= 0 && !_timeUpFlg)
            {
                _timeUpFlg = true;
                var window = ConfirmWindow.Build("確認", string.Format("残り時間が尽きたため、ホーム画面に戻ります。"), () =>
                {
                    WindowManager.CloseAllWindow();
                    ScreenManager.CloseAllScreen();
                    GardenSceneController.LoadMyGarden();
                }, "閉じる");
                WindowManager.OpenWithModal(window);
            }
        }

        /// <summary>蘇生アイテムの更新</summary>
        private void UpdateReviveButton()
        {
            //クールタイムの更新
            TimeSpan timeSpan = App.Now - _towerVO.last_revived_at;
            // Cooldown left is the required revive time minus the whole minutes passed since the
            // last revive; a value at or below zero means the cooldown is over.
            TimeSpan reviveTotalTime = TimeSpan.FromSeconds(App.core.gameInfoVO.need_hours_to_revive_tower_unit) - TimeSpan.FromMinutes(Math.Floor(timeSpan.TotalMinutes));
            //残り時間の定義
            //クールタイムが終了している場合、アイコンを光らせスクロールなら所持数を表示、ハウスなら残り時間の表示
            if (reviveTotalTime.TotalMinutes <= 0)
            {
                reviveTotalTime = TimeSpan.Zero;
                SetReviveButtonEnable(true);
            }
            else if (_towerMasterVO.is_event)
            {
                SetReviveButtonEnable(true);
            }
            else
            {
                SetReviveButtonEnable(false);
            }

            // Label defaults to a count of zero; event towers show the held item count and normal
            // towers show the cooldown as H:MM.
            string timeText = "残り" + 0;
            var itemVO = App.core.items.FirstOrDefault(vo => vo.item_code == _towerMasterVO.revival_item_code);
            if (_towerMasterVO.is_event)
            {
                if (itemVO != null)
                {
                    timeText = "残り" + itemVO.num;
                }
            }
            else
            {
                timeText = string.Format("{0:D1}:{1:D2}", reviveTotalTime.Hours, reviveTotalTime.Minutes);
            }
            _reviveButtonGO.FindDeep("Time", true).FindDeep("Text", true).GetComponent<Text>().text = timeText;
            var reviveBg = _reviveButtonGO.FindDeep("Bg", true).FindDeep("Enable", true).GetRectTransform();
            //クールタイム終了後は1、クールタイム中は経過時間に比例した量を使用
            float amount = 1 - (float)reviveTotalTime.TotalSeconds / App.core.gameInfoVO.need_hours_to_revive_tower_unit;
            // For event towers the bar is simply full when at least one revival item is held and
            // empty otherwise.
            if (_towerMasterVO.is_event)
            {
                if (itemVO != null && itemVO.num > 0)
                {
                    amount = 1f;
                }
                else
                {
                    amount = 0f;
                }
            }
            reviveBg.sizeDelta = new Vector2(reviveBg.sizeDelta.x, BG_ENABLE_HEIGHT * amount);
        }

        /// <summary>蘇生ボタンのライトを点灯させるかどうか</summary>
        private void SetReviveButtonEnable(bool enable)
        {
            var icon = _reviveButtonGO.FindDeep("Icon", true);
            var reviveButton = _reviveButtonGO.GetComponent<Button>();
            //蘇生ボタンのある部分の光るかどうか
            icon.FindDeep("Enable", true).SetActive(enable);
            //蘇生ボタンのクリックができるかどうか
            reviveButton.enabled = enable;
        }

        /// <summary>
        /// 宝箱獲得の演出を行う
        /// </summary>
        public void OpenGetChestWindow(Action callback)
        {
            var chestDropWindow = Instantiate(_chestDropWindowPrefab).GetComponent<ChestDropWindow>();
            // The callback given here runs when the drop window finishes, which is how
            // SetChestGroup defers adding the new chest.
            chestDropWindow.Initialize(callback);
            WindowManager.OpenWithModal(chestDropWindow);
        }

        private void ClearAreaPoints()
        {
            foreach (Transform child in _areaPointParent.transform)
            {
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
            // Tears down the map view: hides map info, empties the area list and destroys every
            // area point, line and character icon; a later Initialize rebuilds them all.
            _mapInfo.SetActive(false);
            _areaMasterVOList.Clear();
            ClearAreaPoints();
            ClearRewardIcons();
        }
    }
}
