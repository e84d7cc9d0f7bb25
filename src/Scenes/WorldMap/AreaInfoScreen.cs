using System;
using System.Collections.Generic;
using System.Linq;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.WorldMap
{
    /// <summary>
    /// Stage information for one area: its cost, missions, enemies and drops. Tapping an enemy
    /// narrows the drops to that enemy's groups, and the go button opens the party select.
    /// </summary>
    public class AreaInfoScreen : ScreenBase
    {
        [SerializeField]
        private Text _regionNameText = null;
        [SerializeField]
        private Text _areaNameText = null;
        [SerializeField]
        private Text _descriptionText = null;
        [SerializeField]
        private Text _requiredApText = null;
        [SerializeField]
        private Text _partyNumText = null;
        [SerializeField]
        private GameObject _missionGO = null;
        [SerializeField]
        private GameObject _iconListItemPrefab = null;
        [SerializeField]
        private Transform _enemyListParent = null;
        [SerializeField]
        private Transform _dropListParent = null;
        [SerializeField]
        private GameObject _partySelectScreenPrefab = null;

        private RegionMasterVO _regionMasterVO = null;
        private AreaMasterVO _areaMasterVO = null;
        private TowerVO _towerVO = null;
        private Action _closeCallback = null;
        private Action<int[]> _easyBattle = null;
        private bool _displayAvatarBonus;
        private List<AreaInfoIconListItem> _enemyListItems = new List<AreaInfoIconListItem>();

        /// <param name="closeCallback">runs however the screen goes</param>
        /// <param name="easyBattle">passed to the party select, which then starts this instead</param>
        /// <param name="displayAvatarBonus">passed to the party select</param>
        public void Initialize(RegionMasterVO regionMasterVO, AreaMasterVO areaMasterVO, TowerVO towerVO, Action closeCallback, Action<int[]> easyBattle = null, bool displayAvatarBonus = false)
        {
            _regionMasterVO = regionMasterVO;
            _areaMasterVO = areaMasterVO;
            _towerVO = towerVO;
            _closeCallback = closeCallback;
            _easyBattle = easyBattle;
            _displayAvatarBonus = displayAvatarBonus;

            _regionNameText.text = regionMasterVO.name;
            _areaNameText.text = areaMasterVO.name;
            _descriptionText.text = areaMasterVO.description;
            // An area paid for with an item shows the item count; any other shows its AP.
            if (areaMasterVO.required_item_code != 0)
            {
                _requiredApText.text = App.core.itemMasters[areaMasterVO.required_item_code].name + "×" + areaMasterVO.required_item_num;
            }
            else
            {
                _requiredApText.text = areaMasterVO.required_ap.ToString();
            }
            _partyNumText.text = areaMasterVO.party_num.ToString();

            SetMissionInfo();
            CreateEnemyList();
            CreateDropList(null);
        }

        /// <summary>
        /// Mission lines with their clear marks; a strict mission clears all three together.
        /// </summary>
        private void SetMissionInfo()
        {
            MissionMasterVO missionMaster;
            MasterVO.Instance.MissionMasterDic.TryGetValue(_areaMasterVO.mission_code, out missionMaster);
            _missionGO.SetActive(missionMaster != null);
            if (missionMaster == null)
            {
                return;
            }

            AreaVO areaVO = App.core.playerVO.areas.Find(vo => vo.area_code == _areaMasterVO.code);
            var texts = new[] { missionMaster.first_text, missionMaster.second_text, missionMaster.last_text };
            for (int num = 1; num <= AreaMasterVO.MAX_MISSION_NUM; num++)
            {
                var mission = _missionGO.transform.Find("Mission" + num);
                mission.Find("Text").GetComponent<Text>().text = texts[num - 1];
                bool isFinished = areaVO != null && (missionMaster.strictly ? areaVO.IsFinishedAllMission() : areaVO.IsFinishedMission(num));
                mission.Find("Clear").gameObject.SetActive(isFinished);
            }
        }

        /// <summary>
        /// One icon per enemy kind of the area, marked rare if any group holding it is rare.
        /// </summary>
        private void CreateEnemyList()
        {
            _enemyListParent.DestroyAllChild();
            _enemyListItems.Clear();

            var groupDataList = _areaMasterVO.GetEnemyGroupDataList();
            var enemyUnitCodes = groupDataList.SelectMany(data => data.enemyGroupMasterVO.enemy_unit_codes).Distinct().ToList();
            foreach (var enemyUnitCode in enemyUnitCodes)
            {
                bool isRare = groupDataList.Any(data => data.isRare && data.enemyGroupMasterVO.enemy_unit_codes.Contains(enemyUnitCode));
                var item = Instantiate(_iconListItemPrefab, _enemyListParent, false).GetComponent<AreaInfoIconListItem>();
                int code = enemyUnitCode;
                item.Initialize(MasterVO.Instance.EnemyUnitMasterDic[code], isRare, () =>
                {
                    // The tapped item lights its own cursor after this runs.
                    _enemyListItems.ForEach(a => a.SelectedCursorActive(false));
                    CreateDropList(code);
                });
                _enemyListItems.Add(item);
            }
        }

        /// <summary>
        /// The drops of every group, or with an enemy given only of the groups holding it; each
        /// item code once, rare if any of its drops is.
        /// </summary>
        private void CreateDropList(int? enemyUnitCode)
        {
            _dropListParent.DestroyAllChild();

            var drops = new List<AreaMasterVO.DropItemData>();
            foreach (var data in _areaMasterVO.GetEnemyGroupDataList())
            {
                if (enemyUnitCode.HasValue && !data.enemyGroupMasterVO.enemy_unit_codes.Contains(enemyUnitCode.Value))
                {
                    continue;
                }
                foreach (var dropItem in data.enemyGroupMasterVO.drop_item_array)
                {
                    var dropData = new AreaMasterVO.DropItemData();
                    dropData.dropItem = dropItem;
                    dropData.isRare = data.isRare;
                    drops.Add(dropData);
                }
            }

            foreach (var group in drops.GroupBy(a => a.dropItem.item_code))
            {
                var item = Instantiate(_iconListItemPrefab, _dropListParent, false).GetComponent<AreaInfoIconListItem>();
                item.Initialize(group.First().dropItem, group.Any(a => a.isRare));
            }
        }

        public void OnClickGoButton()
        {
            var partySelectScreen = Instantiate(_partySelectScreenPrefab).GetComponent<PartySelectScreen>();
            // Using skip tickets finishes runs of this area, so the missions are shown again.
            partySelectScreen.Initialize(_regionMasterVO, _areaMasterVO, SetMissionInfo, _towerVO, _displayAvatarBonus, _easyBattle);
            ScreenManager.Open(partySelectScreen, true, true, true, true);
        }

        /// <summary>
        /// The close callback runs however the screen goes, before base disposal.
        /// </summary>
        protected override void Dispose()
        {
            if (_closeCallback != null)
            {
                _closeCallback();
            }
            base.Dispose();
            Destroy(gameObject);
        }
    }
}
