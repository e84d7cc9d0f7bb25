/*
 * Lets the player choose units to attack a tower wall and shows the total damage they would deal.
 * Initialize stores the area, tower and wall data and switches the shared unit sort type to suit
 * the wall's kind. It then builds copies of the units with key ring bonuses subtracted and fills
 * the wall panel. Next it lists the units, with the ones able to attack first. Tapping a unit adds
 * or removes it from the attack list, and the total is recomputed each time. Deciding sends the
 * attack, re-enters the tower, then plays a cut-in and returns from the screen. Dispose calls the
 * close callback and restores the earlier sort type.
 */
using System;
using System.Collections.Generic;
using UniLinq;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.Sound;
using Jalriren.Util;
using Jalriren.SceneController;
using Scenes.Shared;

namespace Scenes.WorldMap
{
    public class WallInfoScreen : ScreenBase
    {
        [SerializeField] private GameObject _wallGO = null;

        [SerializeField] private GameObject _hpGO = null;

        [SerializeField] private Text _title = null;
        [SerializeField] private Text _totalDamageText = null;

        [SerializeField] private Transform _content = null;
        [SerializeField] private GameObject _attackUnitListItemPrefab = null;
        /// <summary>
        /// Selected attackers keyed by unit id, each mapped to the list item created for it; both
        /// the total damage and the attack request read their ids from here.
        /// </summary>
        private Dictionary<int, GameObject> _attackUnits = new Dictionary<int, GameObject>();

        [SerializeField] private UnitMenu.UnitsList.UnitsListScrollView _unitsListScrollView = null;

        [SerializeField] private GameObject _wallResultWindowPrefab = null;

        [SerializeField] private GameObject _attackWallCutInPrefab = null;

        [SerializeField] private Text _sortKindText = null;
        [SerializeField] private Text _sortAcsendingText = null;
        [SerializeField] private GameObject _sortWindowPrefab = null;

        private AreaMasterVO _areaMasterVO = null;
        private AreaVO _areaVO = null;
        private TowerVO _towerVO = null;
        private WallMasterVO _wallMasterVO = null;
        /// <summary>
        /// Unit copies with key ring stats removed; sorting, eligibility and damage all use these,
        /// not App.core.unitVOs.
        /// </summary>
        private List<UnitVO> _unitVOs = null;
        private Action _updateCallback = null;
        private Action _closeScreenCallback = null;
        private int _total_damage = 0;
        /// <summary>
        /// Sort type in effect before this screen changed it, written back in Dispose.
        /// </summary>
        private int _beforeUnitSortType = 0;
        [SerializeField] private SEContainer _selectSE = null;


        //--------------------------------------------------
        // Public function

        public void Initialize(AreaMasterVO areaMasterVO, AreaVO areaVO, TowerVO towerVO, Action updateCallback, Action closeScreenCallback)
        {
            _areaMasterVO = areaMasterVO;
            _areaVO = areaVO;
            _towerVO = towerVO;
            _updateCallback = updateCallback;
            _closeScreenCallback = closeScreenCallback;
            _wallMasterVO = areaMasterVO.wall_master;

            _title.text = _wallMasterVO.name;

            // Saved before the switch overwrites it, so closing the screen can restore the
            // player's own sort choice.
            _beforeUnitSortType = SavableSingleton<SortStatus>.Instance.unit_sort_type;
            // Wall kinds 1, 2 and 3 each get their own sort type; any other kind leaves the
            // current sort type as it was.
            switch (_wallMasterVO.kind)
            {
                case 1:
                    SavableSingleton<SortStatus>.Instance.unit_sort_type = 4;
                    break;
                case 2:
                    SavableSingleton<SortStatus>.Instance.unit_sort_type = 6;
                    break;
                case 3:
                    SavableSingleton<SortStatus>.Instance.unit_sort_type = 7;
                    break;
            }

            CreateNoEquippedUnitVOs();
            SetWallInfo();
            UpdateUnitScrollView(true);
            UpdateTotalDamage();
        }

        /// <summary>
        /// Each stat that key rings add is reduced by every ring whose unit_id matches, once per
        /// ring. A unit with no rings keeps its cloned stats.
        /// </summary>
        private void CreateNoEquippedUnitVOs()
        {
            _unitVOs = new List<UnitVO>();

            foreach (var unitVO in App.core.unitVOs)
            {
                var noEquipUnitVO = unitVO.Clone();
                var keyRingVOs = App.core.playerVO.keyRings.Where(a => a.unit_id == noEquipUnitVO.id).ToList();

                foreach (var keyRingVO in keyRingVOs)
                {
                    noEquipUnitVO.max_hp -= keyRingVO.hp;
                    noEquipUnitVO.max_mp -= keyRingVO.mp;
                    noEquipUnitVO.power -= keyRingVO.power;
                    noEquipUnitVO.physical_offence -= keyRingVO.physical_offence;
                    noEquipUnitVO.physical_defence -= keyRingVO.physical_defence;
                    noEquipUnitVO.magical_offence -= keyRingVO.magical_offence;
                    noEquipUnitVO._magical_defence -= keyRingVO.magical_defence;
                    noEquipUnitVO.total_mind -= keyRingVO.mind;
                    noEquipUnitVO.total_agility -= keyRingVO.agility;
                    noEquipUnitVO.total_double_ratio -= keyRingVO.double_ratio;
                }

                _unitVOs.Add(noEquipUnitVO);
            }
        }

        private void SetWallInfo()
        {
            int hp = _areaVO == null ? _wallMasterVO.hp : _areaVO.wall_hp;
            _hpGO.FindDeep("Value").GetComponent<Text>().text = "" + hp + "/" + _wallMasterVO.hp;
            _hpGO.FindDeep("Name").GetComponent<Text>().text = _wallMasterVO.name;

            var rate = (float)hp / (float)_wallMasterVO.hp;
            _hpGO.FindDeep("Gauge").transform.localScale = new Vector3(rate, 1);

            _wallGO.FindDeep("Description").GetComponent<Text>().text = _wallMasterVO.description;
            _wallGO.FindDeep("Icon").GetComponent<WallIcon>().Initialize(_areaVO, _areaMasterVO.wall_master);
        }

        /// <summary>
        /// Sort and direction labels are refreshed first, then the list is sorted and rebuilt; the
        /// sort window and the direction button both call this.
        /// </summary>
        private void UpdateUnitScrollView(bool fixPos = true)
        {
            UnitSortWindow.SetSortText(_sortKindText, _sortAcsendingText, true);

            // After the chosen sort, units that can attack (result 0) move ahead of those that
            // can't, since true ranks above false in descending order.
            _unitVOs = UnitSortWindow.GetSortedList(_unitVOs).OrderByDescending(a => CanUnitAttack(a) == 0).ToList();

            List<UnitMenu.UnitsList.UnitsListItemVO> unitsListItemVOs = new List<UnitMenu.UnitsList.UnitsListItemVO>();
            foreach (var unitVO in _unitVOs)
            {
                var unitsListItemVO = new UnitMenu.UnitsList.UnitsListItemVO();
                unitsListItemVO.unitVO = unitVO;
                unitsListItemVO.onClick = OnClickUnitsListItem;
                unitsListItemVOs.Add(unitsListItemVO);
                // The result 0 draws the unit normally. Result 1 means a downed unit and result 2
                // means a stat too low for this wall; both are greyed out with an overlay label in
                // different colours.
                switch (CanUnitAttack(unitsListItemVO.unitVO))
                {
                    case 0:
                        unitsListItemVO.color = Color.white;
                        unitsListItemVO.overlayText = "";
                        break;
                    case 1:
                        unitsListItemVO.color = Color.gray;
                        unitsListItemVO.overlayText = "戦闘不能";
                        unitsListItemVO.overlayTextColor = Utils.ConvertHexToColor(0xFA6565FF);
                        break;
                    case 2:
                        unitsListItemVO.color = Color.gray;
                        unitsListItemVO.overlayText = "攻撃無効";
                        unitsListItemVO.overlayTextColor = Color.white;
                        break;
                }
            }

            _unitsListScrollView.Init(unitsListItemVOs, fixPos);
        }

        public void OnClickUnitsListItem(UnitVO vo)
        {
            // Units that can't attack ignore taps and play no sound.
            if (CanUnitAttack(vo) != 0) return;
            
            _selectSE.PlaySE();

            // A second tap on the same unit deselects it, so the dictionary never gets a duplicate
            // key.
            if (_attackUnits.Keys.Contains(vo.id))
            {
                RemoveAttackUnit(vo);
            }
            else
            {
                CreateAttackUnit(vo);
            }

            UpdateTotalDamage();
        }

        /// <summary>
        /// Returns 0 when the unit can attack, 1 when it has no HP left in this tower, or 2 when
        /// its stat for this wall kind is not above required_power.
        /// </summary>
        private int CanUnitAttack(UnitVO unitVO)
        {
            var towerUnitVO = _towerVO.units.FirstOrDefault(a => a.unit_id == unitVO.id);
            // Units with no entry in the tower's unit list are not treated as downed.
            if (towerUnitVO != null && towerUnitVO.hp <= 0) return 1;

            // Kind 1 uses max HP, kind 2 physical offence and kind 3 magical offence. Other kinds
            // leave value at 0.
            int value = 0;
            switch (_wallMasterVO.kind)
            {
                case 1:
                    value = unitVO.max_hp;
                    break;
                case 2:
                    value = unitVO.physical_offence;
                    break;
                case 3:
                    value = unitVO.magical_offence;
                    break;
            }
            // The stat must be strictly greater than required_power, e.g. required_power 100 with
            // physical offence 100 returns 2.
            if (value <= _wallMasterVO.required_power) return 2;

            return 0;
        }

        private void CreateAttackUnit(UnitVO unitVO)
        {
            // The tower's record for the unit may be null; it is passed on as is to the list item.
            var towerUnitVO = _towerVO.units.FirstOrDefault(a => a.unit_id == unitVO.id);
            var go = Instantiate(_attackUnitListItemPrefab, _content, false);
            go.GetComponent<AttackUnitListItem>().Initialize(unitVO, towerUnitVO, _wallMasterVO.kind);
            // The id key is what RemoveAttackUnit uses to find and destroy this item.
            _attackUnits.Add(unitVO.id, go);
        }

        private void RemoveAttackUnit(UnitVO unitVO)
        {
            Destroy(_attackUnits[unitVO.id]);
            _attackUnits.Remove(unitVO.id);
        }

        private void UpdateTotalDamage()
        {
            // The damage is the sum, over the selected units, of their stat for the wall kind
            // minus required_power. For example, required 100 with physical offence 150 and 130
            // gives 50 + 30 = 80. Any other kind totals 0.
            _total_damage = 0;
            switch (_wallMasterVO.kind)
            {
                case 1:
                    // Selected units always passed CanUnitAttack, so each term here is at least 1.
                    _total_damage = _unitVOs.Where(a => _attackUnits.Keys.Contains(a.id)).Sum(a => a.max_hp - _wallMasterVO.required_power);
                    break;
                case 2:
                    _total_damage = _unitVOs.Where(a => _attackUnits.Keys.Contains(a.id)).Sum(a => a.physical_offence - _wallMasterVO.required_power);
                    break;
                case 3:
                    _total_damage = _unitVOs.Where(a => _attackUnits.Keys.Contains(a.id)).Sum(a => a.magical_offence - _wallMasterVO.required_power);
                    break;
            }

            _totalDamageText.text = _total_damage.ToString();
        }

        public void OnClickDecideButton()
        {
            // With no attackers chosen, a confirm window is shown and no request is made.
            if (_attackUnits.Count == 0)
            {
                WindowManager.OpenWithModal(ConfirmWindow
                    .Build("確認",
                    "攻撃に参加させる式姫を選んでください。",
                    null,
                    "閉じる"), true);
                return;
            }

            // The ids are copied before the call, so the cut-in can still find the first of them
            // afterwards.
            var ids = _attackUnits.Keys.ToList();
            App.proxy.towerProxy.AttackWall(_areaMasterVO.code, ids, (vo) =>
            {
                // The tower is entered again after the attack, before the cut-in is shown.
                App.proxy.towerProxy.EnterTower(_towerVO.tower_code, (towerVO) =>
                {
                    var attackWallCutIn = Instantiate(_attackWallCutInPrefab, SceneLoader.Instance.cutInLayerGO.transform, false).GetComponent<AttackWallCutIn>();
                    // The cut-in uses the first id from the dictionary's key order to pick which
                    // unit it shows.
                    var unitVO = _unitVOs.FirstOrDefault(a => a.id == ids.First());
                    // The total passed here is the one computed from the current selection before
                    // the attack, not a value from the response.
                    attackWallCutIn.Initialize(unitVO, _areaMasterVO, vo, _total_damage, _updateCallback);

                    ScreenManager.Return();
                });
            });
        }

        /// <summary>
        /// The sort window's callback rebuilds the list once a new sort is chosen.
        /// </summary>
        public void OnClickSortButton()
        {
            var window = Instantiate(_sortWindowPrefab).GetComponent<UnitSortWindow>();
            window.Initialize(() =>
            {
                UpdateUnitScrollView(true);
            });

            WindowManager.OpenWithModal(window, true);
        }

        public void OnClickSortAcsendingButton()
        {
            UnitSortWindow.SortAcsendingChange();
            UpdateUnitScrollView(true);
        }


        //--------------------------------------------------
        // ScreenBase function

        protected override void Dispose()
        {
            // Runs without a null check, so Initialize must have been given a closeScreenCallback.
            _closeScreenCallback();

            // Puts back the sort type saved in Initialize, undoing the per-kind override.
            SavableSingleton<SortStatus>.Instance.unit_sort_type = _beforeUnitSortType;

            base.Dispose();
        }
    }
}
