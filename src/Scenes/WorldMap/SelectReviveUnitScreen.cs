/*
 * Shows a tower's fallen units (hp at or below zero) as a scroll list the player toggles, then
 * sends the chosen ones to the server for revival. Initialize must run first, because it fixes the
 * dead-unit list that the list rebuild, the click handler and the decide button all read. Each
 * toggle rebuilds the list in place. Deciding revives for free when the revive time has passed;
 * otherwise it spends the revival item and reloads the inventory. In both cases the tower is then
 * reloaded and the screen returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using Scenes.UnitMenu.UnitsList;
using UnityEngine;

namespace Scenes.WorldMap
{
    /// <summary>
    /// Picks which fallen units of a tower are revived: free once the revive time has passed since
    /// the last revive, otherwise with the tower's revival item.
    /// </summary>
    public class SelectReviveUnitScreen : ScreenBase
    {
        [SerializeField] private UnitsListScrollView _unitsListScrollView = null;
        [SerializeField] private GameObject _noUnitTextGO = null;

        private TowerVO _towerVO = null;
        private Action _closeCallback = null;
        private int _revivalItemCode;
        private List<TowerUnitVO> _deadUnitVOs = null;
        /// <summary>
        /// Holds tower-unit ids (TowerUnitVO.id), not unit ids; clicks map a UnitVO back to its
        /// tower unit through unit_id.
        /// </summary>
        private List<int> _selectedIds = new List<int>();

        public void Initialize(TowerVO towerVO, Action closeCallback, int revivalItemCode)
        {
            _towerVO = towerVO;
            _closeCallback = closeCallback;
            _revivalItemCode = revivalItemCode;
            // The list is taken once here, so units that change later are not picked up until
            // Initialize runs again.
            _deadUnitVOs = towerVO.units.Where(a => a.hp <= 0).ToList();
            _selectedIds.Clear();
            _noUnitTextGO.SetActive(_deadUnitVOs.Count == 0);
            UpdateUnitsList(true);
        }

        /// <summary>
        /// Same rule as the tower map's revive button: elapsed time in whole minutes against the
        /// game-info value read as seconds.
        /// </summary>
        public bool isRevivableByTime
        {
            get
            {
                TimeSpan timeSpan = App.Now - _towerVO.last_revived_at;
                // For example, a value of 3600 is 60 minutes. After 59.9 minutes the floor gives
                // 59, which leaves 1 minute, so this is false. At 60 minutes it reaches 0, so it
                // is true.
                TimeSpan reviveTotalTime = TimeSpan.FromSeconds(App.core.gameInfoVO.need_hours_to_revive_tower_unit) - TimeSpan.FromMinutes(Math.Floor(timeSpan.TotalMinutes));
                return reviveTotalTime.TotalMinutes <= 0;
            }
        }

        private void UpdateUnitsList(bool fixPos)
        {
            var itemVOs = new List<UnitsListItemVO>();
            foreach (var towerUnitVO in _deadUnitVOs)
            {
                var unitVO = App.core.unitVOs.FirstOrDefault(a => a.id == towerUnitVO.unit_id);
                // Tower units whose unit the player's unit list lacks are left out of the list and
                // cannot be selected.
                if (unitVO == null)
                {
                    continue;
                }
                var itemVO = new UnitsListItemVO();
                itemVO.unitVO = unitVO;
                itemVO.onClick = OnClickUnitsListItem;
                bool isSelected = _selectedIds.Contains(towerUnitVO.id);
                itemVO.color = isSelected ? Color.white : Color.gray;
                itemVO.overlayText = isSelected ? "選択中" : string.Empty;
                itemVOs.Add(itemVO);
            }
            // Init is used only for the first build. Toggles use UpdateTable, which redraws the
            // rows without resetting the scroll position.
            if (fixPos)
            {
                _unitsListScrollView.Init(itemVOs, true);
            }
            else
            {
                _unitsListScrollView.UpdateTable(itemVOs);
            }
        }

        private void OnClickUnitsListItem(UnitVO unitVO)
        {
            var towerUnitVO = _deadUnitVOs.First(a => a.unit_id == unitVO.id);
            if (_selectedIds.Contains(towerUnitVO.id))
            {
                _selectedIds.Remove(towerUnitVO.id);
            }
            else
            {
                _selectedIds.Add(towerUnitVO.id);
            }
            UpdateUnitsList(false);
        }

        public void OnClickDecideButton()
        {
            if (_selectedIds.Count == 0)
            {
                WindowManager.OpenWithModal(ConfirmWindow.Build("確認", "蘇生する式姫を選んでください。", null, "閉じる"), true);
                return;
            }

            // Copies the selection, so toggles made while the request is pending do not change the
            // ids sent.
            var ids = new List<int>(_selectedIds);
            if (isRevivableByTime)
            {
                App.proxy.towerProxy.ReviveUnit(ids, OnRevived);
            }
            else
            {
                // After an item revive, the inventory is loaded before OnRevived so that the item
                // count shown is current.
                App.proxy.towerProxy.ReviveUnitWithItem(ids, _revivalItemCode, () =>
                {
                    App.proxy.inventoryProxy.LoadInventory(OnRevived);
                });
            }
        }

        /// <summary>
        /// The tower is entered again so the units and the revive time are as the server now has
        /// them before the map redraws.
        /// </summary>
        private void OnRevived()
        {
            App.proxy.towerProxy.EnterTower(_towerVO.tower_code, (towerVO) =>
            {
                var window = ConfirmWindow.Build("確認", "式姫を蘇生しました。", null, "閉じる");
                WindowManager.OpenWithModal(window);
                ScreenManager.Return();
            });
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
            // The screen's GameObject is destroyed only after the callback and base disposal have
            // run.
            Destroy(gameObject);
        }
    }
}
