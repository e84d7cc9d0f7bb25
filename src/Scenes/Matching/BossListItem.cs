/*
 * Shows one selectable row of the boss list: an enemy icon, an event marker and, for raid bosses,
 * a job-kind icon and a not-playable overlay. SetData fills the row from a RaidMasterVO and can be
 * called again to reuse the row for another boss. A click passes the row itself to the owner's
 * callback, which can then move the cursor with SelectedCursorActive.
 */
using Jalriren.Core;
using Jalriren.VO;
using Scenes.Shared;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Matching
{
    /// <summary>ボスリストの1行</summary>
    public class BossListItem : MonoBehaviour
    {
        private Action<BossListItem> _onClick;
        private RaidMasterVO _raidMasterVO;

        private IDisposable _loadSubscription;

        [SerializeField] private GameObject _selectedCursorGO;
        [SerializeField] private EnemyUnitIcon _enemyUnitIcon;
        [SerializeField] private RawImage _jobKindIcon;
        [SerializeField] private GameObject _notPlayableGO;
        [SerializeField] private GameObject _eventIconGO;
        
        public RaidMasterVO RaidMasterVO => _raidMasterVO;
        
        public void SetData(RaidMasterVO raidMasterVO, Action<BossListItem> onClick)
        {
            _raidMasterVO = raidMasterVO;
            _onClick = onClick;

            // Any subscription this row still holds is released before rebinding, so a reused row
            // drops it.
            if (_loadSubscription != null)
            {
                _loadSubscription.Dispose();
                _loadSubscription = null;
            }

            _enemyUnitIcon.Initialize(raidMasterVO.enemyUnitMaster);

            // Only raid bosses show the job-kind icon and the not-playable overlay. Other kinds
            // hide both, so a reused row keeps nothing from its previous boss.
            if (raidMasterVO.kind == (int)BattleVO.RaidKind.RAID_BOSS)
            {
                _jobKindIcon.texture = GetBossKindIcon(raidMasterVO.job_kind);
                _jobKindIcon.gameObject.SetActive(true);
                _notPlayableGO.SetActive(!raidMasterVO.playable);
            }
            else
            {
                _jobKindIcon.gameObject.SetActive(false);
                _notPlayableGO.SetActive(false);
            }
            
            _eventIconGO.SetActive(raidMasterVO.is_event);
        }

        public void SelectedCursorActive(bool active)
        {
            _selectedCursorGO.SetActive(active);
        }

        public void OnClick()
        {
            // Until SetData has supplied a callback, clicks do nothing.
            if (_onClick != null)
            {
                _onClick(this);
            }
        }


        /// <summary>
        /// ボスの属性アイコンを取得
        /// </summary>
        private Texture2D GetBossKindIcon(int kind)
        {
            var uiAssets = SceneLoader.Instance.uiAssets;
            // Kinds 1 to 6 map to fixed icons. Any other value returns null, which leaves the
            // RawImage with no texture.
            switch (kind)
            {
                case 1:  return uiAssets.iconSwordBoss;
                case 2:  return uiAssets.iconSpearBoss;
                case 3:  return uiAssets.iconAxeBoss;
                case 4:  return uiAssets.iconBowBoss;
                case 5:  return uiAssets.iconMagicBoss;
                case 6:  return uiAssets.iconHealBoss;
                default: return null;
            }
        }
    }
}
