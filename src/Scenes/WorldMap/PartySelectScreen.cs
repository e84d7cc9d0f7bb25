/*
 * Lets the player pick up to party_num of ten party slots for one of four play modes (tower, speed
 * run, hunting or main area) and then starts the battle with them. One of the three Initialize
 * methods sets the mode's data, which the partyKind, party_num and required_ap properties read,
 * and then runs InitializeBase; SetPartiesData rebuilds the list from App.core each time. Three
 * dictionaries keyed by party index share the selection state: list items, selection frames
 * holding the 1-based sortie order, and coloured header icons whose sibling order survives list
 * rebuilds. Each toggle recomputes _cantExpeditionText, and OnClickGoExpeditionButton either shows
 * that text or saves the sorted parties into App.core and loads the battle.
 */
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using System;
using System.Collections.Generic;
using UniLinq;
using UnityEngine;
using UnityEngine.UI;
using Scenes.Shared;


namespace Scenes.WorldMap {
    /// <summary>
    ///   <para>出撃画面遷移事の編成の選択のスクリーン </para>
    /// </summary>
    public class PartySelectScreen : ScreenBase {
        /// <summary>
        /// At most one of these four mode records is the one the mode properties act on; Initialize
        /// may set both _areaMasterVO and _towerVO, and the tower one then wins in partyKind.
        /// </summary>
        private AreaMasterVO _areaMasterVO;                             // 選択中の島情報
        private TowerVO _towerVO;                                       // 鬼ヶ島情報
        private SpeedRunVO _speedRunVO;                                 // 百鬼夜行の情報
        private HuntingVO _huntingVO;                                   // 百魔夜行の情報
        [SerializeField]
        private GameObject _partySelectedFramePrefab;                   // 選択状態を表示する額縁のプレハブ
        [SerializeField]
        private Text _selectedAreaApNumText;                            // 選択中の島の必要AP
        [SerializeField]
        private RawImage _selectedAreaApItemImage;                      // 選択中の島の必要アイテムの画像
        [SerializeField]
        private GameObject _selectedPartyIconPrefab;                    // 選択された討伐隊のタイトルに表示する色付きアイコンのプレハブ
        [SerializeField]
        private GameObject _selectedPartyIconListParent;                // 選択された討伐隊のタイトルに表示するアイコンのリストの親オブジェクト
        [SerializeField]
        private GameObject _partyEditScreenPrefab;                      // 討伐隊の編成のスクリーンのプレハブ
        [SerializeField]
        private GameObject _partyListItemPrefab;                        // 討伐隊の表示のリストアイテムのプレハブ
        [SerializeField]
        private Transform _partyListParent;                             // 討伐隊の表示のリストアイテムの親オブジェクトの親のTransform
        [SerializeField]
        private Button _goExpeditionButton;                             // 出撃画面へ遷移するボタンのレファレンス
        [SerializeField]
        private Image _goGlowImage;                                     // 出撃画面へ遷移するボタンのEffect (グロー)
        [SerializeField]
        private GameObject _speedTicketInfo;                            // 千里眼を欺く神頭の発動情報
        [SerializeField]
        private SpeedTicketModule _speedTicketModule;                   // 千里眼を欺く神頭のモジュール
        [SerializeField]
        private GameObject _buyApWindowPrefab;                          // AP購入のウィンドウのプレハブ
        [SerializeField]
        private AvatarBonusInfo _avatarBonusInfo;                       // メインへの出陣の司令塔の情報
        /// <summary>
        /// When set, OnClickGoExpeditionButton hands it the chosen party indexes in sortie order
        /// instead of loading a battle scene, and Initialize then skips the speed-ticket module and
        /// the auto-repeat button.
        /// </summary>
        private Action<int[]> _easyBattle;
        [SerializeField]
        private GameObject _autoRepeatSettingWindow;                    // 自動周回設定のウィンドウPrefab
        [SerializeField]
        private GameObject _autoRepeatSettingButtonGO;                  // " button
        [SerializeField]
        private Image _autoRepeatSettingButtonImage;                    // 自動周回設定ボタンの画像
        private int _autoRepeatNum;                                     // 自動周回の回数 0で無効
        private bool _displayAvatarBonus;                               // メインへの出陣の司令塔を表示しているか

        /// <summary>
        /// The checks run in a fixed order, tower then speed run then hunting, so the first
        /// non-null record decides the kind and MAIN is the fallback when none is set.
        /// </summary>
        private PartyVO.KINDS partyKind
        {
            get
            {
                if (_towerVO != null)
                    return PartyVO.KINDS.TOWER;
                if (_speedRunVO != null)
                    return PartyVO.KINDS.SPEED_RUN;
                if (_huntingVO != null)
                    return PartyVO.KINDS.HUNTING;
                return PartyVO.KINDS.MAIN;
            }
        }

        /// <summary>
        /// Zero outside the area path, so the AP shortfall check in OnClickGoExpeditionButton never
        /// triggers for speed run or hunting.
        /// </summary>
        private int required_ap
        {
            get
            {
                if (_areaMasterVO != null)
                    return _areaMasterVO.required_ap;
                return 0;
            }
        }

        /// <summary>
        /// Area data wins over speed run and hunting; the tower path also sets the area record and
        /// so uses its count, and 1 is the fallback when nothing is set.
        /// </summary>
        private int party_num
        {
            get
            {
                if (_areaMasterVO != null)
                    return _areaMasterVO.party_num;
                if (_speedRunVO != null)
                    return _speedRunVO.party_num;
                if (_huntingVO != null)
                    return _huntingVO.masterVO.party_num;
                return 1;
            }
        }

        /// <summary>
        /// Party index to selection frame; each frame's selectedIndex is its 1-based sortie order,
        /// kept contiguous by OnClickPartyListItem and SetSelectedFrame.
        /// </summary>
        Dictionary<int, PartySelectedFrame> _createdSelectedFrame = new Dictionary<int, PartySelectedFrame>();
        /// <summary>
        /// Party index to the coloured title copy shown in the header; unlike the other two
        /// dictionaries ClearList does not empty it, so it carries the selection, and its sibling
        /// order, across SetPartiesData rebuilds.
        /// </summary>
        Dictionary<int, GameObject> _createdPartyIconList = new Dictionary<int, GameObject>();
        /// <summary>
        /// Party index to list item for all ten slots 0 to 9, rebuilt by every SetPartiesData call.
        /// </summary>
        Dictionary<int, PartyListItem> _createdPartyListItemList = new Dictionary<int, PartyListItem>();

        /// <summary>
        /// Empty means every sortie check passed; otherwise it holds the first failing reason from
        /// CheckExpeditionButtonInteractable.
        /// </summary>
        string _cantExpeditionText = string.Empty;

        /// <summary>
        ///   <para>拡張難易度:百鬼夜行側からの初期化 </para>
        /// </summary>
        /// <param name="speedRunVO"></param>
        public void InitializeAsSpeedRun(SpeedRunVO speedRunVO)
        {
            _speedRunVO = speedRunVO;
            _displayAvatarBonus = false;  // レイドの時は司令塔は表示しない
            InitializeBase();

            // Needs a descendant named Modal with a RawImage; the texture swap runs after
            // InitializeBase, so the list is already built when the modal changes.
            RawImage rawImage = transform.FindDeep("Modal").GetComponent<RawImage>();
            rawImage.texture = SceneLoader.Instance.uiAssets._raidMenuModal;
            rawImage.color = Color.white;
        }

        /// <summary>
        ///   <para>拡張難易度:百魔夜行側からの初期化 </para>
        /// </summary>
        /// <param name="huntingVO"></param>
        public void InitializeAsHunting(HuntingVO huntingVO)
        {
            _huntingVO = huntingVO;
            _displayAvatarBonus = false;  // レイドの時は司令塔は表示しない
            InitializeBase();

            RawImage rawImage = transform.FindDeep("Modal").GetComponent<RawImage>();
            rawImage.texture = SceneLoader.Instance.uiAssets._raidMenuModal;
            rawImage.color = Color.white;
        }

        /// <summary>
        /// <para>メインへの出陣側からの初期化 </para>
        /// </summary>
        /// <param name="areaMasterVO"></param>
        /// <param name="towerVO"></param>
        public void Initialize(RegionMasterVO regionMasterVO, AreaMasterVO areaMasterVO, Action useSpeedTicketCallBack, TowerVO towerVO = null, bool displayAvatarBonus = false, Action<int[]> easyBattle = null)
        {
            // The mode records and the avatar flag must be set before InitializeBase, because it
            // reads partyKind, party_num and _displayAvatarBonus while building the list.
            _areaMasterVO = areaMasterVO;
            _towerVO = towerVO;
            _displayAvatarBonus = displayAvatarBonus;
            _easyBattle = easyBattle;
            InitializeBase();

            // Tutorial 105 is shown only for region 2 areas that allow three parties, and touches
            // stay blocked until the tutorial's closing callback clears the modal.
            if (areaMasterVO.region_code == 2 && areaMasterVO.party_num == 3 && !App.core.playerVO.IsUnlockTutorial(105)) {
                TutorialPlayer.Instance.SetNotTouchModal(true);
                AppProxy.Instance.tutorialProxy.Show(105,
                    (tutorialVO) => {
                        TutorialPlayer.Instance.Init(tutorialVO);
                    },
                    () => {
                        TutorialPlayer.Instance.SetNotTouchModal(false);
                    }
                );
            }

            // Without a player record for this area, neither the speed-ticket module nor the
            // auto-repeat button is changed here.
            AreaVO area = App.core.playerVO.areas.Where(vo => vo.area_code == areaMasterVO.code).FirstOrDefault();
            if (area != null) {
                // The module is shown only when every mission of the area is done, the area's kind
                // is not 6, it needs no item and no easyBattle callback was given; in any other
                // case it is hidden.
                if (area.IsFinishedAllMission() && area.master.kind != 6 && area.master.required_item_code == 0 && easyBattle == null) {
                    //使用条件を満たしている場合は千里眼を欺く神頭のモジュールを表示し初期化
                    _speedTicketInfo.SetActive(true);
                    // Read after InitializeBase so any selection restored there is included; these
                    // are dictionary keys, not the sortie-ordered list that SetPartiesData later
                    // passes to RefreshUseButton.
                    List<int> partyIndexList = _createdSelectedFrame.Keys.ToList();
                    _speedTicketModule.Initialize(_areaMasterVO, regionMasterVO, partyIndexList, useSpeedTicketCallBack, SetPartiesData);
                } else {
                    _speedTicketInfo.SetActive(false);
                }

                // The button colour mirrors _autoRepeatNum, grey for 0 and white for any other
                // count, the same rule used by the window callbacks.
                if (easyBattle == null) {
                    _autoRepeatSettingButtonGO.SetActive(true);
                    if (_autoRepeatNum == 0) {
                        _autoRepeatSettingButtonImage.color = Color.gray;
                    } else {
                        _autoRepeatSettingButtonImage.color = Color.white;
                    }
                }
            }
        }

        void InitializeBase()
        {
            // Builds the ten list items first, because the restore step below clicks them through
            // _createdPartyListItemList.
            SetPartiesData();

            // An area that needs an item shows that item's icon, loaded asynchronously, and the
            // item count; all other modes show the AP cost, which is 0 when no area is set.
            if (_areaMasterVO != null && _areaMasterVO.required_item_code != 0) {
                SceneLoader.Instance.LoadAssetBundleAsync(App.core.itemMasters[_areaMasterVO.required_item_code].asset_bundle_icon_path, (asset) => {
                    _selectedAreaApItemImage.enabled = true;
                    _selectedAreaApItemImage.texture = (Texture2D)asset;
                });
                _selectedAreaApNumText.text = _areaMasterVO.required_item_num.ToString();
            } else {
                _selectedAreaApNumText.text = required_ap.ToString();
            }

            // One blank placeholder per allowed party; SetSelectedPartyIcon later inserts coloured
            // icons ahead of these and trims the header back to party_num children.
            for (int i = 0; i < party_num; i++) {
                GameObject obj = Instantiate(_selectedPartyIconPrefab);
                obj.transform.SetParent(_selectedPartyIconListParent.transform, false);
            }

            //出撃の条件を満たさずに戻ってきた時に、以前選択していた状態を復元する
            if (_createdPartyIconList.Count == 0 && App.core.selectedPartyKind == (int)partyKind) {
                // Replays the saved selection by calling OnClickThis on each saved party's item in
                // the saved sortie order, so the rebuilt order numbers come out 1..n the same way;
                // parties missing from the list are skipped.
                foreach (PartyVO partyVO in App.core.selectedPartyVOs) {
                    if (_createdPartyListItemList.ContainsKey(partyVO.index)) {
                        _createdPartyListItemList[partyVO.index].OnClickThis();
                    }
                }
            }

            // SetAvatarBonusInfo returns at once when the flag is off, so hiding the object and
            // skipping the data both depend on the same field.
            _avatarBonusInfo.gameObject.SetActive(_displayAvatarBonus);
            SetAvatarBonusInfo();
        }

        public void SetPartiesData()
        {
            // Clears list items and frames but not header icons, so the selection is rebuilt from
            // _createdPartyIconList further down.
            ClearList();

            // Only parties of the current mode's kind are considered, ordered by index.
            var kindFilteredPartyVOs = from a in App.core.partyVOs where a.kind == (int)partyKind select a;
            var sortedPartyVOs = from vo in kindFilteredPartyVOs orderby vo.index ascending select vo;

            //indexの小さい順に獲得した討伐隊関連の情報を表示
            for (int i = 0; i < 10; i++) {
                // Always ten slots, 0 to 9; a slot with no stored party gets an empty PartyVO with
                // just that index, so the list never has gaps.
                PartyVO partyVO = sortedPartyVOs.FirstOrDefault(a => a.index == i);

                if (partyVO == null) {
                    partyVO = new PartyVO { index = i };
                }

                CreatePartyListItem(partyVO);

                //討伐隊選択中の一時的なグループが解除された時
                if (partyVO.partyUnitVOs.Count == 0) {
                    // A selected party whose units were all removed, for example by editing or by
                    // SetRecommendParty, loses its coloured icon and gets a blank placeholder at
                    // the end, which drops it from the selection rebuilt next.
                    if (_createdPartyIconList.ContainsKey(partyVO.index)) {
                        Destroy(_createdPartyIconList[partyVO.index].gameObject);
                        _createdPartyIconList.Remove(partyVO.index);

                        //そのグループの色付きのアイコンを初期アイコンに置き換え
                        GameObject elm = Instantiate(_selectedPartyIconPrefab);
                        elm.transform.SetParent(_selectedPartyIconListParent.transform, false);
                    }
                }
            }
            // Must run after the loop, because it rebuilds frames from whatever icons are left.
            SetSelectedFrame();

            // Frames are sorted by sortie order first, so the module receives indexes in sortie
            // order and not in dictionary order.
            if (_speedTicketModule.isActive) {
                //現在選択している討伐隊のインデックスのリストを出撃順にソートして更新処理の関数に渡す
                var temp = from key in _createdSelectedFrame orderby key.Value.selectedIndex select key;
                List<int> indexList = temp.Select(res => res.Key).ToList();
                _speedTicketModule.RefreshUseButton(indexList);
            }
        }

        public void SetSelectedFrame()
        {
            //選択中の討伐隊に対し、indexの小さい順に出撃順をふる
            if (_createdPartyIconList.Count > 0) {
                // Header sibling order is the sortie order; for example, icons for parties 7 and 2
                // at header positions 0 and 1 rebuild as party 7 = 1 and party 2 = 2.
                var list = from query in _createdPartyIconList orderby query.Value.transform.GetSiblingIndex() ascending select query;
                int count = 0;
                foreach (int key in list.Select(res => res.Key).ToList()) {
                    PartySelectedFrame frame = Instantiate(_partySelectedFramePrefab).GetComponent<PartySelectedFrame>();
                    // Renumbers from 1 with no gaps, whatever numbers the frames had before the
                    // rebuild.
                    frame.selectedIndex = count + 1;
                    frame.transform.SetParent(_createdPartyListItemList[key].transform, false);

                    _createdSelectedFrame.Add(key, frame);
                    ++count;
                }
            }

            // Runs even when nothing is selected, so the frame images and _cantExpeditionText are
            // always reset after a rebuild.
            UpdateSelectedFrame();
            CheckExpeditionButtonInteractable();
        }

        private void CreatePartyListItem(PartyVO partyVO)
        {
            PartyListItem item = Instantiate(_partyListItemPrefab).GetComponent<PartyListItem>();
            item.Initialize(partyVO, OnClickPartyListItem, OnClickPartyEditButton, _towerVO, _huntingVO, _displayAvatarBonus);
            // Add throws on a duplicate key, so ClearList must run before the slots are created
            // again.
            _createdPartyListItemList.Add(partyVO.index, item);
            item.transform.SetParent(_partyListParent, false);
        }

        private void SetSelectedPartyIcon(Transform selectTitle, int key)
        {
            GameObject obj = Instantiate(selectTitle.gameObject);
            _createdPartyIconList.Add(key, obj);
            obj.transform.SetParent(_selectedPartyIconListParent.transform, false);
            // The sibling index equals the number of frames selected before this one, which puts
            // the new icon right after the earlier coloured icons and ahead of the blank
            // placeholders; this is why the caller adds the frame only after this call.
            obj.transform.SetSiblingIndex(_createdSelectedFrame.Count);

            // Trims the header back to party_num children; for example, with three placeholders
            // the first selection inserts at 0, making four children, and the child at position 3,
            // a placeholder, is destroyed.
            for (int i = party_num; i < _selectedPartyIconListParent.transform.childCount; ++i) {
                Destroy(_selectedPartyIconListParent.transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// 選択中の討伐隊に合わせて表示する情報を合成する
        /// </summary>
        private void SetAvatarBonusInfo()
        {
            if (!_displayAvatarBonus)
                return;

            // 選択中の討伐隊を抽出
            List<int> partyIndexes = _createdSelectedFrame.Keys.ToList();
            int selectedPartyCount = partyIndexes.Count;

            // SetData(0) is the value sent when no party is selected.
            if (selectedPartyCount == 0) {
                _avatarBonusInfo.SetData(0); // 司令塔を表示しないというデフォルト値を送る
                return;
            }

            // These VOs come in App.core.partyVOs order, not in sortie order.
            List<PartyVO> partyVOs = App.core.partyVOs
                .Where(a => a.kind == (int)partyKind)
                .Where(a => partyIndexes.Contains(a.index))
                .ToList();

            _avatarBonusInfo.SetData(partyVOs);
        }

        private void CheckExpeditionButtonInteractable()
        {
            //各条件を満たしているか
            bool hasPartyCorrectNum = _createdSelectedFrame.Count <= party_num;
            bool hasSelectedParty = _createdSelectedFrame.Count > 0;

            bool hasChallengableCount = true;
            // A region with no charRegions entry counts as enterable; otherwise its
            // enterable_count must be above 0.
            if (_areaMasterVO != null && App.core.playerVO.charRegions.Exists(vo => vo.region_code == _areaMasterVO.region_code))
                hasChallengableCount = App.core.playerVO.charRegions.Where(vo => vo.region_code == _areaMasterVO.region_code).FirstOrDefault().enterable_count > 0;

            //拡張難易度の条件を満たしているか
            bool filledCondReqForSpeeRun = true;
            string condReqText = string.Empty;
            if (_speedRunVO != null && _speedRunVO.current_mission.kind == 3) {
                //[各職業の選択した討伐隊の合計人数が条件人数を満たしているか]
                List<int> partyIndexes = _createdSelectedFrame.Keys.ToList();
                // For a kind-3 speed-run mission, counts units of the required job across all
                // selected parties; for example, two parties with 2 and 1 such units give 3
                // against the mission's value.
                int count = App.core.partyVOs.Where(a => a.kind == (int)partyKind)
                                             .Where(a => partyIndexes.Contains(a.index))
                                             .Sum(a => a.unitVOs.Count(unitVO => unitVO.job_kind == _speedRunVO.current_mission.job_kind));

                if (count < _speedRunVO.current_mission.value) {
                    filledCondReqForSpeeRun = false;
                    condReqText += GameInfoVO.JOB_KIND_LABEL[_speedRunVO.current_mission.job_kind] + "系式姫を" + _speedRunVO.current_mission.value + "体以上編成してください\n";
                }

                //[全てのパーティに除外属性に該当する式姫が配置されていないか]
                if (_speedRunVO.current_mission.excluded_attributes.Count > 0) {
                    // Any unit with an excluded attribute in any selected party fails the check,
                    // whatever the count.
                    int count2 = App.core.partyVOs
                        .Where(a => a.kind == (int)partyKind)
                        .Where(a => partyIndexes.Contains(a.index))
                        .Sum(a => a.unitVOs.Count(unitVO => _speedRunVO.current_mission.excluded_attributes.Contains(unitVO.attribute_kind)));

                    if (count2 != 0) {
                        filledCondReqForSpeeRun = false;
                        foreach (int attr in _speedRunVO.current_mission.excluded_attributes)
                            condReqText += GameInfoVO.SHIKIHIME_ATTR_LABEL[attr] + "・";
                        // Drops the trailing separator left by the loop; for example, two
                        // attributes A and B build "A・B・", which becomes "A・B" before the message
                        // text is appended.
                        condReqText = condReqText.Substring(0, condReqText.Length - 1) + "属性の式姫はこの百鬼夜行では使用できません\n";
                    }
                }
            }

            // 必要なアイテム
            bool hasRequiredItem = true;
            // Not holding the item at all fails the check the same way as holding fewer than
            // required_item_num.
            if (_areaMasterVO != null && _areaMasterVO.required_item_code != 0) {
                if (App.core.items.Exists(a => a.item_code == _areaMasterVO.required_item_code)) {
                    hasRequiredItem = App.core.items.First(a => a.item_code == _areaMasterVO.required_item_code).num >= _areaMasterVO.required_item_num;
                } else {
                    hasRequiredItem = false;
                }
            }

            //各条件を満たしていない場合のメッセージを設定する
            _cantExpeditionText = string.Empty;

            // Priority order of the reasons: too many parties, no tries left, none selected,
            // speed-run conditions, missing item.
            if (!hasPartyCorrectNum) {
                _cantExpeditionText = "出撃できる討伐隊は" + party_num + "つまでです";
            } else if (!hasChallengableCount) {
                _cantExpeditionText = "挑戦回数が残っていません";
            } else if (!hasSelectedParty) {
                _cantExpeditionText = "出撃する討伐隊を選択してください";
            } else if (!filledCondReqForSpeeRun) {
                _cantExpeditionText = "百鬼夜行の挑戦条件を満たしていません\n\n" + condReqText;
            } else if (!hasRequiredItem) {
                _cantExpeditionText = App.core.itemMasters[_areaMasterVO.required_item_code].name + "が足りません";
            }
        }

        /// <summary>
        /// Toggles the party; deselecting lowers every later order by one, so selecting A, B and C
        /// and then deselecting B leaves A = 1 and C = 2, and the header icon is swapped for a
        /// placeholder at the end.
        /// </summary>
        private void OnClickPartyListItem(PartyVO partyVO)
        {
            //選択状態を切り替える
            if (_createdSelectedFrame.Keys.Contains(partyVO.index)) {
                //増減させた出撃順を下げて整合性を取る
                _createdSelectedFrame.Values.Where((frame) => frame.selectedIndex > _createdSelectedFrame[partyVO.index].selectedIndex).ForEach((frame) => { frame.selectedIndex--; });

                //選択を解除した時
                Destroy(_createdPartyIconList[partyVO.index].gameObject);
                _createdPartyIconList.Remove(partyVO.index);
                GameObject obj = Instantiate(_selectedPartyIconPrefab);
                obj.transform.SetParent(_selectedPartyIconListParent.transform, false);

                Destroy(_createdSelectedFrame[partyVO.index].gameObject);
                _createdSelectedFrame.Remove(partyVO.index);
            } else {
                //選択出来る最大数を超えていた時。
                if (_createdSelectedFrame.Count >= party_num)
                    return;
                // Empty parties cannot be selected, and a full selection ignores further clicks
                // without any message.
                if (partyVO.partyUnitVOs.Count == 0)
                    return;

                PartySelectedFrame frame = Instantiate(_partySelectedFramePrefab).GetComponent<PartySelectedFrame>();
                // A new pick always goes last in the sortie order, one past the current count.
                frame.selectedIndex = _createdSelectedFrame.Count + 1;
                frame.transform.SetParent(_createdPartyListItemList[partyVO.index].transform, false);

                // The header icon is a copy of the list item's child named Title, so the item
                // needs a child with that name.
                SetSelectedPartyIcon(_createdPartyListItemList[partyVO.index].transform.Find("Title"), partyVO.index);

                // Added after SetSelectedPartyIcon, which uses the frame count before this party
                // as the icon's sibling index.
                _createdSelectedFrame.Add(partyVO.index, frame);
            }

            // Toggles refresh the frames, the sortie text and the avatar info in place, without a
            // full SetPartiesData rebuild.
            UpdateSelectedFrame();
            CheckExpeditionButtonInteractable();
            SetAvatarBonusInfo();

            var temp2 = from key in _createdSelectedFrame orderby key.Value.selectedIndex select key;
            var indexList = temp2.Select(res => res.Key).ToList();
            if (_speedTicketModule.isActive) {
                _speedTicketModule.RefreshUseButton(indexList);
            }
        }

        private void UpdateSelectedFrame()
        {
            bool available = true;
            // Only the frame first in sortie order gets SetImage(true); every later frame gets
            // false.
            var list = from query in _createdSelectedFrame.Values orderby query.selectedIndex ascending select query;
            foreach (PartySelectedFrame frame in list) {
                frame.SetImage(available);
                if (available) {
                    available = false;
                }
            }
        }

        private void OnClickPartyEditButton(PartyVO partyVO)
        {
            // 討伐隊Editページへ遷移
            PartyEditScreen partyEditScreen = Instantiate(_partyEditScreenPrefab).GetComponent<PartyEditScreen>();
            // The edit screen gets the current mode records so it edits parties of the same kind.
            partyEditScreen.Initialize(partyVO.index, 0, _towerVO, _speedRunVO, _huntingVO, () => {
                // コールバックで自分自身を復元させる
                PartySelectScreen partySelectScreen = ScreenManager.GetPreScreen(1) as PartySelectScreen;
                // Rebuilds from App.core so the edits show, and parties emptied by editing drop
                // out of the selection.
                partySelectScreen.SetPartiesData();
                partySelectScreen.SetAvatarBonusInfo();

                // 直前の遷移方法なので、復元用に必要なパラメータを代入
                ScreenManager.Open(partySelectScreen, false, true, true, true);
            }, _displayAvatarBonus);
            ScreenManager.Open(partyEditScreen, false, true, true, true);
        }

        public void OnClickRecommendPartyButton()
        {
            var confirmWindow = YesNoWindow.Build(
                "確認",
                "おまかせ編成を行うと討伐隊が自動的に編成され、\n元の状態は破棄されます。\n\nおまかせ編成を行ってもよろしいですか？",
                () => {
                    // タグによって値渡しを切り替える
                    int partyTag;
                    // The tag follows the same tower, speed run, hunting, area precedence as
                    // partyKind; the area path reads _areaMasterVO directly.
                    if (_towerVO != null)
                        partyTag = _towerVO.current_area_code;
                    else if (_speedRunVO != null)
                        partyTag = _speedRunVO.code;
                    else if (_huntingVO != null)
                        partyTag = _huntingVO.hunting_code;
                    else
                        partyTag = _areaMasterVO.code;

                    // おまかせ編成のAPIを実行し、その結果をコールバックで返して画面に反映させる
                    App.proxy.partyProxy.Recommend((int)partyKind, partyTag, (partyVOs) => SetRecommendParty(partyVOs));
                });

            WindowManager.OpenWithModal(confirmWindow);
        }

        public void SetRecommendParty(List<PartyVO> partyVOs)
        {
            // Parties at these indexes are replaced outright, so they are skipped when removing
            // moved units from other parties.
            List<int> recommendIndexes = partyVOs.Select(a => a.index).ToList();

            //新しく提示したパーティに含まれてる武将のチームを解消
            foreach (PartyUnitVO partyUnitVO in partyVOs.SelectMany(partyVO => partyVO.partyUnitVOs)) {
                // Per recommended unit, only the first other party of this kind that holds it
                // gives it up; for example, if unit 12 now goes to party 0 and sat in party 4,
                // party 4 loses unit 12.
                PartyVO matchPartyVO = App.core.partyVOs
                    .Where(a => a.kind == (int)partyKind)
                    .Where(a => !recommendIndexes.Contains(a.index))
                    .Where(a => a.unitIds.Contains(partyUnitVO.unit_id))
                    .FirstOrDefault();

                if (matchPartyVO != null) {
                    int index = matchPartyVO.partyUnitVOs.FindIndex((a) => a.unit_id == partyUnitVO.unit_id);
                    matchPartyVO.RemoveUnitVO(matchPartyVO.partyUnitVOs[index].unitVO);
                    // A party left with no units is taken out of the saved selection used by
                    // InitializeBase's restore step.
                    if (matchPartyVO.partyUnitVOs.Count == 0) {
                        //該当チームに武将がもういなかったら隊ごと削除
                        App.core.selectedPartyVOs.Remove(matchPartyVO);
                    }
                }
            }

            //受け取ったパーティ情報をクライアント側に反映
            foreach (PartyVO partyVO in partyVOs) {
                PartyVO matchPartyVO = App.core.partyVOs
                    .Where(a => a.kind == (int)partyKind)
                    .Where(a => a.index == partyVO.index)
                    .FirstOrDefault();

                // Existing slots take the new units in place, and unknown indexes are added as
                // clones of the received VO.
                if (matchPartyVO != null)
                    matchPartyVO.UpdatePartyUnitVOs(partyVO.partyUnitVOs);
                else {
                    //新しいプロパティで更新
                    PartyVO newPartyVO = partyVO.Clone();
                    App.core.partyVOs.Add(newPartyVO);
                }
            }

            // The rebuild drops icons of parties emptied above and renumbers the remaining
            // selection.
            SetPartiesData();
        }

        public void OnClickAutoRepeatSettingButton()
        {
            // With no repeat set, the setting window opens at once; with a repeat set, the player
            // first confirms turning it off, and the window's other callback reopens the setting
            // window instead.
            if (_autoRepeatNum == 0) {
                // 確認なしにウィンドウを開く
                OpenAutoRepeatSettingWindow();
            } else {
                // 確認のウィンドウを開く
                YesNoWindow confirmWindow = YesNoWindow.Build(
                    "確認",
                    "自動周回を終了しますか?",
                    () => {
                        // Turning repeat off only resets the count and the colour; the count is
                        // read when the battle is loaded.
                        _autoRepeatNum = 0;
                        _autoRepeatSettingButtonImage.color = Color.gray;
                    },
                    OpenAutoRepeatSettingWindow);
                WindowManager.OpenWithModal(confirmWindow, true);
            }
        }

        /// <summary>
        /// 自動周回を開始する回数を設定するウィンドウを開く。
        /// </summary>
        private void OpenAutoRepeatSettingWindow()
        {
            AutoRepeatSettingWindow window = Instantiate(_autoRepeatSettingWindow).GetComponent<AutoRepeatSettingWindow>();
            // Needs _areaMasterVO; Initialize is the only code here that shows the auto-repeat
            // button. The per-run cost is the item count when an item is needed, otherwise the AP
            // cost.
            int requiredValue = _areaMasterVO.required_ap;
            if (_areaMasterVO.required_item_code != 0) {
                requiredValue = _areaMasterVO.required_item_num;
            }
            // The window is capped by GetMaxRepeatNum, and its callback stores the chosen count
            // and recolours the button the same way Initialize does.
            window.Initialize(_areaMasterVO.required_item_code, requiredValue, GetMaxRepeatNum(), (repeatNum) => {
                _autoRepeatNum = repeatNum;
                if (_autoRepeatNum == 0) {
                    _autoRepeatSettingButtonImage.color = Color.gray;
                } else {
                    _autoRepeatSettingButtonImage.color = Color.white;
                }
            });
            WindowManager.OpenWithModal(window, true);
        }

        /// <summary>
        /// 必要なアイテムか消費AP、残り挑戦回数から自動周回を行える回数の最大値を計算する。
        /// </summary>
        /// <returns></returns>
        private int GetMaxRepeatNum()
        {
            // Stays 0 when the needed item is not held or the AP cost is 0.
            int maxRepeatNum = 0;
            if (_areaMasterVO.required_item_code != 0) {
                // 必要なアイテムがある場合は持っているアイテムから計算する
                if (App.core.items.Exists(a => a.item_code == _areaMasterVO.required_item_code)) {
                    // Whole runs only, by integer division; for example, 7 items at 2 per run give
                    // 3. The item path ignores the region's enterable_count.
                    maxRepeatNum = App.core.items.First(a => a.item_code == _areaMasterVO.required_item_code).num / _areaMasterVO.required_item_num;
                }
            } else {
                // APで挑戦するならプレイヤーの所持APから
                if (_areaMasterVO.required_ap > 0) {
                    // For example, 95 AP at 10 per run gives 9.
                    int ret = App.core.playerVO.ap / _areaMasterVO.required_ap;
                    maxRepeatNum = ret;
                }

                int maxRepeatNumByEnterableCount = maxRepeatNum; // 残りエリアへ挑戦できる回数から計算した時の回数
                if (App.core.playerVO.charRegions.Exists(vo => vo.region_code == _areaMasterVO.region_code)) {
                    // Without a charRegions entry this stays equal to the AP result, so the cap
                    // below has no effect.
                    maxRepeatNumByEnterableCount = App.core.playerVO.charRegions.Where(vo => vo.region_code == _areaMasterVO.region_code).FirstOrDefault().enterable_count;
                }

                // AP基準で計算した回数が残りエリアへの挑戦回数を上回っていたら小さい方にする
                if (maxRepeatNum > maxRepeatNumByEnterableCount) {
                    // For example, 9 runs by AP with enterable_count 5 gives 5; an AP result of 0
                    // is never raised.
                    maxRepeatNum = maxRepeatNumByEnterableCount;
                }
            }

            return maxRepeatNum;
        }

        public void OnClickGoExpeditionButton()
        {
            // 出撃ができない状態の場合
            CheckExpeditionButtonInteractable();
            // Recomputes first so the message reflects the current items, AP and tries, not those
            // at the last toggle.
            if (!_cantExpeditionText.Equals(string.Empty)) {
                ConfirmWindow buyApConfirmWindow = ConfirmWindow.Build("確認", _cantExpeditionText, null, "閉じる");
                WindowManager.OpenWithModal(buyApConfirmWindow);
            }
            else if (_areaMasterVO != null && _areaMasterVO.required_item_code == 0 && App.core.playerVO.ap < required_ap) {
                // The AP top-up window opens only for AP-cost areas; its callback reruns the
                // checks after buying.
                BuyApWindow window = Instantiate(_buyApWindowPrefab).GetComponent<BuyApWindow>();
                //アイテムならまだ購入しない。（別の購入ウィンドウが用意されている）
                window.Initialze(CheckExpeditionButtonInteractable);
                WindowManager.OpenWithModal(window);
            }
            else if (IncludeDeadUnitFor(_towerVO)) {
                // Checked only after the general conditions pass; the tower and hunting unit
                // checks return false in other modes.
                ConfirmWindow confirmWindow = ConfirmWindow.Build("確認", "負傷した式姫が編成に含まれています", null, "閉じる");
                WindowManager.OpenWithModal(confirmWindow);
            }
            else if (IncludeUsedUnitFor(_huntingVO)) {
                ConfirmWindow confirmWindow = ConfirmWindow.Build("確認", "一度出撃した式姫が編成に含まれています", null, "閉じる");
                WindowManager.OpenWithModal(confirmWindow);
            }
            else {
                // 選択した出撃隊情報 SetSelectedFrame~OnclickPartyListItem
                // sceneを読み込む前に出撃順にソートしたVOのリストを作成してApp.core.selectedPartyVOsに代入
                App.core.selectedPartyVOs.Clear();
                // These two App.core values let InitializeBase restore this selection when the
                // screen is built again for the same kind.
                App.core.selectedPartyKind = (int)partyKind;
                List<KeyValuePair<int, PartySelectedFrame>> sortedList = new List<KeyValuePair<int, PartySelectedFrame>>(_createdSelectedFrame);
                // Sorts by sortie order, so selectedPartyVOs follows the frame numbers and not
                // dictionary order.
                sortedList.Sort((x, y) => { return x.Value.selectedIndex - y.Value.selectedIndex; });
                foreach (KeyValuePair<int, PartySelectedFrame> row in sortedList) {
                    int partyIndex = row.Key;
                    PartyVO partyVO = App.core.partyVOs.First(a => a.kind == (int)partyKind && a.index == partyIndex);
                    App.core.selectedPartyVOs.Add(partyVO);
                }
                // The same sortie order as selectedPartyVOs, as indexes for the battle loader.
                int[] partyIndexes = _createdSelectedFrame.OrderBy(a => a.Value.selectedIndex).Select(a => a.Key).ToArray();
                // The easyBattle callback wins over every mode; the tower mode also carries
                // _areaMasterVO and so loads through the area branch with _autoRepeatNum.
                if (_easyBattle != null) {
                    _easyBattle(partyIndexes);
                } else if (_areaMasterVO != null) {
                    SoloBattleScene.Load(_areaMasterVO.code, partyIndexes, false, _autoRepeatNum);
                } else if (_speedRunVO != null) {
                    SoloBattleScene.LoadAsSpeedRun(_speedRunVO, partyIndexes);
                } else if (_huntingVO != null) {
                    SoloBattleScene.LoadAsHunting(_huntingVO, partyIndexes);
                }
            }
        }


        private bool IncludeDeadUnitFor(TowerVO towerVO)
        {
            if (towerVO == null)
                return false;

            // Gathers unit ids from every selected tower party and lets the tower record decide
            // whether any of them is dead.
            var frames = _createdSelectedFrame.Keys;
            var partyVOs = App.core.partyVOs.Where(a => a.kind == (int)PartyVO.KINDS.TOWER && frames.Contains(a.index));
            List<int> unitIds = partyVOs.SelectMany(a => a.unitIds).ToList();
            return towerVO.isIncludeDeadUnit(unitIds);
        }

        private bool IncludeUsedUnitFor(HuntingVO huntingVO)
        {
            if (huntingVO == null)
                return false;

            // Same as the tower check, but over hunting-kind parties and the hunting record's
            // used-unit check.
            var frames = _createdSelectedFrame.Keys;
            var partyVOs = App.core.partyVOs.Where(a => a.kind == (int)PartyVO.KINDS.HUNTING && frames.Contains(a.index));
            List<int> unitIds = partyVOs.SelectMany(a => a.unitIds).ToList();
            return huntingVO.isIncludeUsedUnit(unitIds);
        }

        private void ClearList()
        {
            // The icon dictionary is left untouched on purpose, since SetSelectedFrame rebuilds
            // frames from it.
            _createdPartyListItemList.Clear();
            _createdSelectedFrame.Clear();

            // Frames are parented under list items, so destroying the items also removes their
            // frames.
            foreach (Transform child in _partyListParent) {
                Destroy(child.gameObject);
            }
        }
    }
}
