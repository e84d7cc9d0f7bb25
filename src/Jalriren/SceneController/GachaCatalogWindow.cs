/*
 * Builds a modal catalog of a gacha's prize pool. Initialize stores the gacha and its per-step
 * masters, then builds the stopper progress rows and the per-category rarity odds. It then picks
 * the first visible category tab and fills the item list for the current step. Tab buttons rebuild
 * only the list, while step arrows also recompute the odds, because both read the step master
 * keyed by _currentStep. UpdateProbabilityGroup must run before the tab is chosen, since it
 * switches each tab button on or off by whether that category has items. List rows get callbacks
 * that open shikihime, avatar or key ring detail windows as further modals.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.VO;
using Scenes.Shared;
using Scenes.Gacha;
using UniLinq;

namespace Jalriren.SceneController
{
    public class GachaCatalogWindow : WindowBase
    {
        [SerializeField]
        private Text _windowTitleText;

        [SerializeField]
        private GameObject _rarityGroupAreaGO;

        [SerializeField]
        private GameObject _splitBarGO;

        [SerializeField]
        private GameObject _probabilityTitleGO;

        [SerializeField]
        private GameObject _probabilityGroupGO;

        /// <summary>
        /// Rarity group containers, indexed by GetRarityIndex: 0 for pickups, 1 for garden objects
        /// and plain items, and rarity + 1 for the rest, so a rarity-3 prize lands in index 4.
        /// </summary>
        [SerializeField]
        private GameObject[] _rarityGOs;

        /// <summary>
        /// Runs parallel to _rarityGOs and holds the content parent that rows for the same index
        /// are instantiated under; ClearList empties these.
        /// </summary>
        [SerializeField]
        private GameObject[] _rarityContentGOs;

        [SerializeField]
        private GameObject _stepGroupGO;

        [SerializeField]
        private GameObject _stepGO;

        [SerializeField]
        private GameObject _shikihimeButtonGO;

        [SerializeField]
        private GameObject _keyRingButtonGO;

        [SerializeField]
        private GameObject _gardenObjectButtonGO;

        [SerializeField]
        private GameObject _itemObjectButtonGO;

        [SerializeField]
        private GameObject _shikihimeDetailWindowPrefab;

        [SerializeField]
        private GameObject _avatarInfoWindowPrefab;

        [SerializeField]
        private Text _avatarDescriptionText;

        [SerializeField]
        private GameObject _stopperInfoGO;

        [SerializeField]
        private GameObject _stopperInfoListItemPrefab;

        [SerializeField]
        private GameObject _normalListItem;

        [SerializeField]
        private GameObject _pickUpListItem;

        [SerializeField]
        private GameObject _keyRingStatusWindowPrefab;

        /// <summary>
        /// Step number shown and used as the key into _gachaStepMasterDic; ChangeStep keeps it
        /// between 1 and the dictionary's Count, so the keys are expected to run from 1 with no
        /// gaps.
        /// </summary>
        private int _currentStep = 1;
        /// <summary>
        /// The player's current step count, passed only to the stopper rows and used to pick the
        /// active stopper.
        /// </summary>
        private int _currentStepCount;
        /// <summary>
        /// Category whose items UpdateList shows; its default is SHIKIHIME, the first enum member,
        /// which stays in place if no tab button is active in Initialize.
        /// </summary>
        private Type _type;

        private GachaMasterVO _gachaMasterVO;
        private Dictionary<int, GachaStepMasterVO> _gachaStepMasterDic;

        /// <summary>
        /// When false, the window becomes a plain list of targets: odds, rarity area and step
        /// switching are hidden, and rows omit their percentage.
        /// </summary>
        private bool _dispProbability;

        /// <summary>
        /// Step master for _currentStep; indexing the dictionary throws KeyNotFoundException if
        /// that key is absent.
        /// </summary>
        private GachaStepMasterVO currentGachaStepMasterVO { get { return _gachaStepMasterDic[_currentStep]; } }

        /// <summary>
        /// Call once after instantiating. UpdateProbabilityGroup sets the tab button visibility
        /// that the tab choice below reads, and the chosen tab must be set before UpdateList.
        /// </summary>
        public void Initialize(GachaMasterVO gachaMasterVO, Dictionary<int, GachaStepMasterVO> gachaStepMasterVOs, int currentStep = 1, int currentStepCount = 1, bool dispProbability = true, bool showRarity = true)
        {
            //テキスト初期化
            _avatarDescriptionText.text = $"※名前が<color=#FFEB04>黄色</color>で表記されている式姫は、追加で式姫専用の衣装が入手出来ます。";
            _gachaMasterVO = gachaMasterVO;
            _gachaStepMasterDic = gachaStepMasterVOs;
            _currentStep = currentStep;
            _currentStepCount = currentStepCount;
            _dispProbability = dispProbability;

            //表示確率無しの場合の表示処理
            if (showRarity == false)
            {
                // Hides the parent of the odds group, taking its surrounding container with it,
                // not only the group itself.
                var go = _probabilityGroupGO.transform.parent.gameObject;
                go.SetActiveEx(false);
                _splitBarGO.SetActiveEx(false);
            }

            // ストッパー情報の作成
            CreateStopperInfo();
            UpdateProbabilityGroup();

            // ボタンが有効な場合のみ選択状態にする
            if (_shikihimeButtonGO.activeSelf)
            {
                // The first active tab in the order shikihime, key ring, garden object, item
                // becomes the initial selection; with dispProbability false the buttons keep their
                // prior state, since UpdateProbabilityGroup returns early.
                _type = Type.SHIKIHIME;
            }
            else if (_keyRingButtonGO.activeSelf)
            {
                _type = Type.KEY_RING;
            }
            else if (_gardenObjectButtonGO.activeSelf)
            {
                _type = Type.GARDEN_OBJECT;
            }
            else if (_itemObjectButtonGO.activeSelf)
            {
                _type = Type.ITEM;
            }

            // 式姫配下項目の初期化
            _avatarDescriptionText.gameObject.SetActiveEx(_shikihimeButtonGO.activeSelf);

            // 列の作成
            UpdateList();

            // ステップテキストの設定
            SetStepText();

            //ステップ表示が無い場合の表示処理
            var stepSwitchingActive = gachaStepMasterVOs.Count > 1 && dispProbability;
            // Step arrows appear only with more than one step and odds shown; for example, a
            // three-step gacha opened with dispProbability false shows only the current step.
            _stepGroupGO.SetActive(stepSwitchingActive);

            // Runs after the earlier hides, so the split bar is hidden here even when showRarity
            // was true.
            if (!dispProbability)
            {
                _windowTitleText.text = "対象一覧";
                _rarityGroupAreaGO.SetActiveEx(false);
                _splitBarGO.SetActiveEx(false);
                _probabilityTitleGO.SetActiveEx(false);
            }
        }

        /// <summary>
        /// Recomputes per-category odds for the current step. Each category section and its tab
        /// button are shown only if the step has at least one item of that kind, and each visible
        /// section then gets a percentage for rarities 1 to 3.
        /// </summary>
        private void UpdateProbabilityGroup()
        {
            if (!_dispProbability)
            {
                _probabilityGroupGO.SetActiveEx(false);
                return;
            }

            _probabilityGroupGO.SetActive(true);

            GameObject shikihimeGO = _probabilityGroupGO.FindDeep("Shikihime");
            GameObject keyRingGO = _probabilityGroupGO.FindDeep("KeyRing");
            GameObject gardenObjectGO = _probabilityGroupGO.FindDeep("GardenObject");
            GameObject itemGO = _probabilityGroupGO.FindDeep("Item");

            // Key ring tickets count as key rings whatever their kind, and the item group takes
            // everything outside the other three; a ticket whose kind is KATAGAMI or GARDEN_OBJECT
            // also lands in that kind's list.
            var shikihimeList = currentGachaStepMasterVO.gacha_item_masters.Where(a => a.item_master.kind == (int)ItemMasterVO.ITEM_KIND.KATAGAMI).ToList();
            var keyRingList = currentGachaStepMasterVO.gacha_item_masters.Where(a => a.item_master.kind == (int)ItemMasterVO.ITEM_KIND.KEYRING || a.item_master.is_key_ring_ticket == true).ToList();
            var gardenObjectList = currentGachaStepMasterVO.gacha_item_masters.Where(a => a.item_master.kind == (int)ItemMasterVO.ITEM_KIND.GARDEN_OBJECT).ToList();
            var itemList = currentGachaStepMasterVO.gacha_item_masters.Where(a => a.item_master.kind != (int)ItemMasterVO.ITEM_KIND.KATAGAMI && a.item_master.kind != (int)ItemMasterVO.ITEM_KIND.KEYRING && a.item_master.kind != (int)ItemMasterVO.ITEM_KIND.GARDEN_OBJECT && a.item_master.is_key_ring_ticket == false).ToList();

            shikihimeGO.SetActive(shikihimeList.Count > 0);
            keyRingGO.SetActive(keyRingList.Count > 0);
            gardenObjectGO.SetActive(gardenObjectList.Count > 0);
            itemGO.SetActive(itemList.Count > 0);

            _shikihimeButtonGO.SetActive(shikihimeGO.activeSelf);
            _keyRingButtonGO.SetActive(keyRingGO.activeSelf);
            _gardenObjectButtonGO.SetActive(gardenObjectGO.activeSelf);
            _itemObjectButtonGO.SetActive(itemGO.activeSelf);

            // Covers rarities 1 to 3 only; each section needs children named Rarity1 to Rarity3,
            // each with a Value text beneath.
            for (int i = 1; i <= 3; i++)
            {
                SetProbability(shikihimeGO, shikihimeList, i);
                SetProbability(keyRingGO, keyRingList, i);
                SetProbability(gardenObjectGO, gardenObjectList, i);
                SetProbability(itemGO, itemList, i);
            }
        }

        private void SetProbability(GameObject go, List<GachaItemMasterVO> list, int rarity)
        {
            // Hidden sections are skipped, so empty categories never look up their rarity rows.
            if (!go.activeSelf)
                return;

            // Sums the weights at this rarity and divides by the step's total weight, cast to
            // float to avoid integer division; for example, weights 20 and 30 out of 1000 give
            // 0.05, shown as a percentage with one decimal.
            float probability = (float)list.Where(a => a.rarity == rarity).Sum(a => a.weight) / (float)currentGachaStepMasterVO.total_weight;
            go.FindDeep($"Rarity{rarity}", false).FindDeep("Value").GetComponent<Text>().text = probability.ToString("P1");
        }

        /// <summary>
        /// Adds one StopperInfoListItem per stopper master under _stopperInfoGO. The area is hidden
        /// instead when there are no stoppers, or when the highest stopper step and the gacha's max
        /// step are both 1.
        /// </summary>
        private void CreateStopperInfo()
        {
            // ストッパー設定なし
            if (_gachaMasterVO.gacha_stopper_masters.Count == 0)
            {
                _stopperInfoGO.SetActiveEx(false);
                return;
            }

            // ステップ数1の確定ででないなら出さない
            if (_gachaMasterVO.gacha_stopper_masters.Max(vo => vo.step_count) == 1 && _gachaMasterVO.max_step_count == 1)
            {
                _stopperInfoGO.SetActiveEx(false);
                return;
            }

            // 現在設定されているステップ数をマスターデータから取得
            var stopperMasterVO = _gachaMasterVO.gacha_stopper_masters.FirstOrDefault(vo => vo.step_count >= _currentStepCount);
            int setStepCount = stopperMasterVO.step_count;

            // ユーザーのガチャを引いた回数を取得
            GachaVO gachaVO = null;
            // A player with no record for this gacha code counts as zero draws.
            App.core.playerVO.gachas.TryGetValue(_gachaMasterVO.code, out gachaVO);
            int draw_times = gachaVO != null ? gachaVO.stopper_repeat_count : 0;

            // ステップ分作成
            foreach (var vo in _gachaMasterVO.gacha_stopper_masters)
            {
                var item = Instantiate(_stopperInfoListItemPrefab).GetComponent<StopperInfoListItem>();
                item.Initialize(vo, _currentStepCount, setStepCount, draw_times);
                item.transform.SetParent(_stopperInfoGO.transform, false);
            }
        }

        // 列の更新
        private void UpdateList()
        {
            ClearList();
            foreach (var vo in currentGachaStepMasterVO.gacha_item_masters)
            {
                switch (_type)
                {
                    case Type.SHIKIHIME:
                        if (vo.item_master.kind != (int)ItemMasterVO.ITEM_KIND.KATAGAMI)
                            continue;
                        break;
                    case Type.KEY_RING:
                        if (vo.item_master.kind != (int)ItemMasterVO.ITEM_KIND.KEYRING && vo.item_master.is_key_ring_ticket == false)
                            continue;
                        break;
                    case Type.GARDEN_OBJECT:
                        if (vo.item_master.kind != (int)ItemMasterVO.ITEM_KIND.GARDEN_OBJECT)
                            continue;
                        break;
                    // Unlike the item group in UpdateProbabilityGroup, this filter keeps key ring
                    // tickets, so a ticket appears under both the key ring and item tabs.
                    case Type.ITEM:
                        if (vo.item_master.kind == (int)ItemMasterVO.ITEM_KIND.KATAGAMI)
                            continue;

                        if (vo.item_master.kind == (int)ItemMasterVO.ITEM_KIND.KEYRING && !vo.item_master.is_key_ring_ticket)
                            continue;

                        if (vo.item_master.kind == (int)ItemMasterVO.ITEM_KIND.GARDEN_OBJECT)
                            continue;
                        break;
                }

                // The group is activated here because ClearList hid every group.
                var index = GetRarityIndex(vo);
                if (!_rarityGOs[index].activeSelf)
                {
                    _rarityGOs[index].SetActive(true);
                }
                CreateListItem(vo);
            }
        }

        private void CreateListItem(GachaItemMasterVO vo)
        {
            int index = GetRarityIndex(vo);
            // Pickup items use a separate row prefab, and GetRarityIndex always puts them in group
            // 0.
            GameObject prefab = vo.pickup ? _pickUpListItem : _normalListItem;
            var instance = Instantiate(prefab, _rarityContentGOs[index].transform, false).GetComponent<GachaCatalogListItem>();
            Action onClickAvatarDetailButton = null;
            // An avatar callback is passed only for items with a nonzero avatar code; the row uses
            // its presence to colour the name and show the avatar button.
            if (vo.avatar_code != 0)
            {
                onClickAvatarDetailButton = () =>
                {
                    OnClickAvatarDetailButton(MasterVO.Instance.AvatarMasterDic[vo.avatar_code]);
                };
            }
            // The shikihime and key ring callbacks are always passed, and their handlers return
            // early on a null master.
            instance.Initialize(vo, currentGachaStepMasterVO.total_weight, _dispProbability, () =>
            {
                OnClickDetailButton(vo.shikihime_master);
            }, onClickAvatarDetailButton, () =>
            {
                OnclickKeyRingDetailButton(vo.key_ring_master);
            });
        }

        // レアリティに対してのインデックスを戻す
        private int GetRarityIndex(GachaItemMasterVO vo)
        {
            //ピックアップはピックアップ(0)で良いとの事
            if (vo.pickup)
            {
                // Pickups take precedence over kind, so a pickup garden object still goes to 0.
                return 0;
            }

            //ガーデンオブジェクトとその他のアイテムは1
            if(vo.item_master.kind == (int)ItemMasterVO.ITEM_KIND.GARDEN_OBJECT)
            {
                return 1;
            }
            // Anything that is not a shikihime, key ring or key ring ticket is treated as a plain
            // item. The remaining kinds fall through to rarity + 1; for example, a rarity-2 key
            // ring gives index 3.
            if (vo.item_master.kind != (int)ItemMasterVO.ITEM_KIND.GARDEN_OBJECT && vo.item_master.kind != (int)ItemMasterVO.ITEM_KIND.KATAGAMI && vo.item_master.kind != (int)ItemMasterVO.ITEM_KIND.KEYRING && !vo.item_master.is_key_ring_ticket)
            {
                return 1;
            }

            //景品ならそのままで
            return vo.rarity + 1;
        }

        private void ClearList()
        {
            foreach (var contentGO in _rarityContentGOs)
            {
                // Calling Destroy while iterating the transform works because Unity defers the
                // removal to the end of the frame.
                foreach (Transform n in contentGO.transform)
                {
                    Destroy(n.gameObject);
                }
            }

            foreach (var go in _rarityGOs)
            {
                go.SetActive(false);
            }
        }

        // タイプ変更系
        public void OnClickShikihimeButton()
        {
            // Tab handlers rebuild only the list; the odds section is left as it is.
            _type = Type.SHIKIHIME;
            UpdateList();
        }

        public void OnClickKeyRingButton()
        {
            _type = Type.KEY_RING;
            UpdateList();
        }

        public void OnClickGardenObjectButton()
        {
            _type = Type.GARDEN_OBJECT;
            UpdateList();
        }

        public void OnClickItemButton()
        {
            _type = Type.ITEM;
            UpdateList();
        }

        // ステップ変更系
        public void OnClickRightButton()
        {
            ChangeStep(true);
        }

        public void OnClickLeftButton()
        {
            ChangeStep(false);
        }

        /// <summary>
        /// Steps wrap around: with three steps, going up from 3 gives 1 and going down from 1 gives
        /// 3.
        /// </summary>
        private void ChangeStep(bool isUp)
        {
            // 先頭末尾しか無ければ切り替わらない
            if (_gachaStepMasterDic.Count == 1)
            {
                return;
            }

            // 現在のステップ数を変化させる
            if (isUp)
            {
                _currentStep++;
                if (_currentStep > _gachaStepMasterDic.Count)
                {
                    _currentStep = 1;
                }
            }
            else
            {
                _currentStep--;
                if (_currentStep <= 0)
                {
                    _currentStep = _gachaStepMasterDic.Count;
                }
            }

            // 確率と列の作成し直し
            UpdateProbabilityGroup();

            // Odds run first because they also refresh which tab buttons are visible. _type is not
            // reset, so the current tab stays selected even if its button was just hidden.
            UpdateList();

            SetStepText();
        }

        //ステップテキストの変更
        private void SetStepText()
        {
            // Expects a child named Text under _stepGO.
            _stepGO.FindDeep("Text").GetComponent<Text>().text = $"ステップ{_currentStep}";
        }

        // 詳細ウィンドウを開く
        public void OnClickDetailButton(ShikihimeMasterVO shikihimeMasterVO)
        {
            if (shikihimeMasterVO == null)
            {
                return;
            }

            // Uses the job at the shikihime's first rarity, and the ability list below comes from
            // that job.
            var jobMasterVO = App.core.jobMasters.Values.FirstOrDefault(a => a.shikihime_code == shikihimeMasterVO.code && a.rarity == shikihimeMasterVO.first_rarity);

            var ability_codes = jobMasterVO.active_ability_codes;
            List<ActiveAbilityMasterVO> activeAbilityMasterVOList = App.core.activeAbilityMasterDic
                .Where(a => ability_codes.Contains(a.Key))
                .Select(a => a.Value)
                .ToList();

            // Joining over ability_codes restores the job's ability order, which the dictionary
            // filter above does not keep, and yields an ability once for each time its code
            // appears.
            activeAbilityMasterVOList = ability_codes.Join(
                activeAbilityMasterVOList,
                x => x,
                y => y.code,
                (x, y) => y).ToList();

            var detailWindow = Instantiate(_shikihimeDetailWindowPrefab).GetComponent<ShikihimeDetailWindow>();
            WindowManager.OpenWithModal(detailWindow);
            detailWindow.Initialize(shikihimeMasterVO, jobMasterVO, activeAbilityMasterVOList);
        }

        // 式姫衣装詳細ウィンドウを開く
        public void OnClickAvatarDetailButton(AvatarMasterVO avatarMasterVO)
        {
            if (avatarMasterVO == null)
            {
                return;
            }
            var avatarInfoWindow = Instantiate(_avatarInfoWindowPrefab).GetComponent<AvatarInfoWindow>();
            WindowManager.OpenWithModal(avatarInfoWindow);
            avatarInfoWindow.Initialize(avatarMasterVO);
        }

        // 鍵リング詳細ウィンドウを開く
        public void OnclickKeyRingDetailButton(KeyRingMasterVO keyRingMasterVO)
        {
            if (keyRingMasterVO == null)
            {
                return;
            }

            // Unlike the other detail windows, this one is initialized before it is opened.
            var KeyRingStatusWindow = Instantiate(_keyRingStatusWindowPrefab).GetComponent<KeyRingStatusWindow>();
            KeyRingStatusWindow.Initialize(keyRingMasterVO.code);
            WindowManager.OpenWithModal(KeyRingStatusWindow);
        }

        //クローズ
        public void OnClickCloseButton()
        {
            AnimationClose();
        }

        /// <summary>
        /// Catalog tabs; the declaration order also makes SHIKIHIME the default value.
        /// </summary>
        enum Type
        {
            SHIKIHIME,
            KEY_RING,
            GARDEN_OBJECT,
            ITEM
        }

        /// <summary>
        /// Destroys the window's own GameObject after the base cleanup.
        /// </summary>
        protected override void Dispose()
        {
            base.Dispose();
            Destroy(gameObject);
        }
    }
}
