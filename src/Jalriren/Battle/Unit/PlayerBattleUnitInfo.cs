/*
 * Read-only view of a PlayerBattleUnit for UI and buff code. Each property reads the unit's
 * current UnitVO, BattleATB or buff frame on every access instead of keeping copies, so values
 * from SyncUnit show at once. Dispose drops the unit reference, after which no property can be
 * read.
 */
using System.Collections.Generic;
using Jalriren.VO;

namespace Jalriren.Battle.Unit
{
    public class PlayerBattleUnitInfo : BattleUnitInfo
    {
        private PlayerBattleUnit _playerBattleUnit;

        public PlayerBattleUnitInfo(PlayerBattleUnit playerBattleUnit)
            : base(playerBattleUnit)
        {
            _playerBattleUnit = playerBattleUnit;
        }

        public int max_hp
        {
            get { return _playerBattleUnit.unitVO.max_hp; }
        }

        public int max_mp
        {
            get { return _playerBattleUnit.unitVO.max_mp; }
        }

        public int real_hp
        {
            get { return _playerBattleUnit.unitVO.real_hp; }
        }

        public int real_mp
        {
            get { return _playerBattleUnit.unitVO.real_mp; }
        }

        public List<ActiveAbilityVO> activeAbilityVOList
        {
            get { return _playerBattleUnit.unitVO.active_abilities; }
        }

        /// <summary>
        /// Complement of nowPer, e.g. nowPer 0.25 gives 0.75 left; like the other ATB properties it
        /// needs battleATB to be set.
        /// </summary>
        public float leftATBPercent
        {
            get { return 1.0f - _playerBattleUnit.battleATB.nowPer; }
        }

        public float nowATBPercent
        {
            get { return _playerBattleUnit.battleATB.nowPer; }
        }


        public float leftATBSec
        {
            // Total ATB time converted from milliseconds to seconds, minus the seconds already
            // elapsed.
            get { return _playerBattleUnit.unitVO.atb_total_msec / 1000 - _playerBattleUnit.battleATB.nowSec; }
        }

        public float nowATBSec
        {
            get { return _playerBattleUnit.battleATB.nowSec; }
        }

        public string face_name
        {
            get { return _playerBattleUnit.unitVO.face_icon_image_path; }
        }

        public string name
        {
            get { return _playerBattleUnit.unitVO.name; }
        }

        //パーティ0 1 2のどこに入っているか
        public int current_party_unit_index
        {
            // Reads the VO's party_unit_index, not the party_unit_index field on PlayerBattleUnit.
            get { return _playerBattleUnit.unitVO.party_unit_index; }
        }

        
        public int job_kind
        {
            get { return _playerBattleUnit.unitVO.job_kind; }
        }

        public int job_level
        {
            get { return _playerBattleUnit.unitVO.job_level; }
        }

        public BattleBuffFrame buffFrame
        {
            get { return _playerBattleUnit.buffFrame; }
        }

        public override void Dispose()
        {
            base.Dispose();
            _playerBattleUnit = null;
        }
    }
}
