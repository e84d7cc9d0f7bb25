/*
 * Builds the battle report window. Initialize sizes the main window to the number of parties and
 * turns each party's units into per-unit view models holding damage dealt, damage taken and
 * healing with their averages. It then creates one party list item per party, in the same order as
 * the input list. In raids the items are numbered by position; otherwise they take the index of
 * the matching selected party. Closing calls the stored callback and then plays the close
 * animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Jalriren.SceneController;
using Jalriren.Core;
using Jalriren.VO;

namespace Scenes.ExpeditionMenu.Result
{
    public class BattleReportWindow : WindowBase
    {
        [SerializeField]
        private GameObject _reportPartyListItemPrefab;
        /// ReportPartyListItemが格納される親
        [SerializeField]
        private Transform _partyListParent;
        /// メインウインドウのRectTransform
        [SerializeField]
        private RectTransform _mainWindowRT;

        /// <summary>
        /// Set in Initialize and invoked by OnClickClose, so it holds the callback from the most
        /// recent Initialize call.
        /// </summary>
        private Action _onClickClose;

        public void Initialize(List<BattlePartyVO> battlePartyVOs, AchievementVO achievementVO, bool isRaid, Action onClickClose, bool displayAvatarBonus = false)
        {
            _onClickClose = onClickClose;
            // The outer list has one entry per party, in the same order as battlePartyVOs, so
            // index i addresses both lists in the loop below.
            List<List<ReportUnitListItem.ReportUnitListItemVO>> reportUnitListItemVOs = BuildReportUnitListItemLists(battlePartyVOs, achievementVO);
            int i = 0;
            // 幅をパーティ数に応じて調整する
            float height = _mainWindowRT.sizeDelta.y;
            if (!isRaid)
                height = _mainWindowRT.sizeDelta.y - 70f;
            // The width grows by 300 per party plus 200: three parties give 3 × 300 + 200 = 1100.
            // Raids keep the current height, and other battles use 70 less.
            _mainWindowRT.sizeDelta = new Vector2(battlePartyVOs.Count * 300 + 200f, height);

            // ReportPartyListItemを表示する
            foreach (var reportUnitListItemVO in reportUnitListItemVOs)
            {
                ReportPartyListItem reportPartyListItem = Instantiate(_reportPartyListItemPrefab).GetComponent<ReportPartyListItem>();
                reportPartyListItem.transform.SetParent(_partyListParent, false);
                // Raid items are numbered by loop position. Other battles read
                // App.core.selectedPartyVOs[i], which must hold at least as many entries as there
                // are parties, in the same order.
                if (isRaid)
                {
                    reportPartyListItem.Initialize(reportUnitListItemVO, i, battlePartyVOs[i], isRaid: isRaid, displayAvatarBonus: displayAvatarBonus);
                }
                else
                {
                    reportPartyListItem.Initialize(reportUnitListItemVO, App.core.selectedPartyVOs[i].index, battlePartyVOs[i], isRaid: isRaid, displayAvatarBonus: displayAvatarBonus);
                }
                i+=1;
            }
        }

        /// <summary>
        /// ReportUnitListItem用ViewModelを作成し、ReportPartyListItem単位にまとめた上でListで返却する
        /// </summary>
        /// <param name="achievementVO"></param>
        /// <returns></returns>
        private List<List<ReportUnitListItem.ReportUnitListItemVO>> BuildReportUnitListItemLists(List<BattlePartyVO> battlePartyVOs, AchievementVO achievementVO)
        {
            List<List<ReportUnitListItem.ReportUnitListItemVO>> reportUnitListItemLists = new List<List<ReportUnitListItem.ReportUnitListItemVO>>();
            foreach (BattlePartyVO battlePartyVO in battlePartyVOs)
            {
                List<ReportUnitListItem.ReportUnitListItemVO> reportUnitListItemVOs = new List<ReportUnitListItem.ReportUnitListItemVO>();
                foreach (UnitVO unitVO in battlePartyVO.unitVOs)
                {
                    ReportUnitListItem.ReportUnitListItemVO reportUnitListItemVO = BuildReportUnitListItemVO(achievementVO, unitVO);
                    reportUnitListItemVOs.Add(reportUnitListItemVO);
                }
                reportUnitListItemLists.Add(reportUnitListItemVOs);
            }
            return reportUnitListItemLists;
        }

        /// <summary>
        /// 個別キャラ向けのViewModelを作成し返却する
        /// </summary>
        /// <param name="achievementVO"></param>
        /// <param name="unitVO"></param>
        /// <returns></returns>
        private ReportUnitListItem.ReportUnitListItemVO BuildReportUnitListItemVO(AchievementVO achievementVO, UnitVO unitVO)
        {
            ReportUnitListItem.ReportUnitListItemVO reportUnitListItemVO = new ReportUnitListItem.ReportUnitListItemVO();
            reportUnitListItemVO.unitVO = unitVO;
            // Each statistic is filled only when its dictionary exists and has the unit's id,
            // otherwise the field keeps its default. The average is the total divided by the
            // matching count entry, truncated by the int cast: a total of 250 over 3 hits gives
            // 83. The count dictionary must contain every id that the total dictionary contains.
            if (achievementVO.giveDamages != null && achievementVO.giveDamages.Keys.Contains(unitVO.id))
            {
                reportUnitListItemVO.giveDamage = (int)achievementVO.giveDamages[unitVO.id];
                reportUnitListItemVO.averageGiveDamage = (int)(achievementVO.giveDamages[unitVO.id] / achievementVO.giveDamagesCount[unitVO.id]);
            }
            if (achievementVO.takeDamages != null && achievementVO.takeDamages.Keys.Contains(unitVO.id))
            {
                reportUnitListItemVO.takeDamage = (int)achievementVO.takeDamages[unitVO.id];
                reportUnitListItemVO.averageTakeDamage = (int)(achievementVO.takeDamages[unitVO.id] / achievementVO.takeDamagesCount[unitVO.id]);
            }
            if (achievementVO.heal != null && achievementVO.heal.Keys.Contains(unitVO.id))
            {
                reportUnitListItemVO.heal = (int)achievementVO.heal[unitVO.id];
                reportUnitListItemVO.averageHeal = (int)(achievementVO.heal[unitVO.id] / achievementVO.healCount[unitVO.id]);
            }
            return reportUnitListItemVO;
        }

        public void OnClickClose()
        {
            // The callback runs before the close animation starts.
            if (_onClickClose != null)
                _onClickClose();
            AnimationClose();
        }
    }
}
