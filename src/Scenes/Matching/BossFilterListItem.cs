/*
 * Shows one toggleable boss icon in a filter list, whose selected state lives only in whether its
 * mask object is hidden. Initialize sets the mask from the saved battle filter, a click notifies
 * the owner and then toggles the mask, and DecideState writes the current state back to the saved
 * filter.
 */
using Jalriren.Core;
using Jalriren.VO;
using Scenes.Shared;
using System;
using UnityEngine;

namespace Scenes.Matching
{
    /// <summary>BOSS絞り込みスクロールコンテンツ</summary>
    public class BossFilterListItem : MonoBehaviour
    {
        [SerializeField] private EnemyUnitIcon _enemyUnitIcon;
        [SerializeField] private GameObject _iconMask;

        private Action _onClick;
        private RaidMasterVO _raidMasterVO;

        public bool isSelect => !_iconMask.activeSelf;
        
        public void Initialize(RaidMasterVO raidMasterVO, Action OnClick)
        {
            _onClick = OnClick;
            _raidMasterVO = raidMasterVO;
            _enemyUnitIcon.Initialize(raidMasterVO.enemyUnitMaster);
            // A code already in battleFilter shows the mask, so that boss starts unselected.
            _iconMask.SetActive(SavableSingleton<FilterStatus>.Instance.battleFilter.Contains(raidMasterVO.code));//初期値を算出して設定
        }

        public void OnClick()
        {
            // The callback runs before the toggle, so it still sees the old state.
            _onClick();
            SetState(!isSelect);
        }

        public void SetState(bool state)
        {
            if (isSelect != state)
            {
                _iconMask.SetActive(!state);
            }
        }

        public void DecideState()
        {
            SavableSingleton<FilterStatus>.Instance.SetBattleFilterListItem(_raidMasterVO.code, isSelect);
        }
    }
}
