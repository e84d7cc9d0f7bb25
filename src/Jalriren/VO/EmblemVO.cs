/*
 * Holds one emblem owned by the player and derives experience figures from the emblem rank
 * masters. GetRemainingEXP and GetNextExp both stop at the master's maxRank. IsApplyRoleBonus
 * compares the master's role with the job_kind of the unit the emblem belongs to.
 */
using UniLinq;
using Jalriren.Core;

namespace Jalriren.VO
{
    public class EmblemVO
    {
        public int id;
        public int emblem_code;
        public int unit_id;
        // 該当熟練度
        public int rank;
        // 装備部位
        public int kind;
        public int exp;
        public bool favorited;

        /// <summary>
        /// Looked up on every read; an emblem_code missing from EmblemMasterDic throws
        /// KeyNotFoundException.
        /// </summary>
        public EmblemMasterVO master
        {
            get
            {
                return MasterVO.Instance.EmblemMasterDic[emblem_code];
            }
        }

        // unitAPIから取れるemblem系パラメータから作成する
        public void CopyFrom(EmblemVO vo)
        {
            // Copies all seven fields from the given emblem.
            id = vo.id;
            emblem_code = vo.emblem_code;
            exp = vo.exp;
            rank = vo.rank;
            kind = vo.kind;
            unit_id = vo.unit_id;
            favorited = vo.favorited;
        }

        /// <summary>
        /// Sets only code, rank and kind from the master; id, exp, unit_id and favorited keep their
        /// current values.
        /// </summary>
        public void CreateFrom(EmblemMasterVO masterVO)
        {
            emblem_code = masterVO.code;
            rank = masterVO.rank;
            kind = masterVO.kind;
        }

        // 現在のランクアップまでに必要な経験値を取得する
        public int GetRemainingEXP(int a_rank = -1)
        {
            // -1 means the emblem's own rank is used.
            if (a_rank == -1)
            {
                a_rank = rank;
            }

            // At or above maxRank, and for a rank with no row in EmblemRankMasterDic, the result
            // is -1.
            if (a_rank >= master.maxRank)
            {
                return -1;
            }

            if (!MasterVO.Instance.EmblemRankMasterDic.Keys.Contains(a_rank))
            {
                return -1;
            }

            // For example, required_exp 500 for the rank and exp 320 give 180.
            return MasterVO.Instance.EmblemRankMasterDic[a_rank].required_exp - exp;
        }

        public int GetNextExp(int a_rank = -1)
        {
            if (a_rank == -1)
            {
                a_rank = rank;
            }

            if (a_rank >= master.maxRank)
            {
                return 0;
            }

            // The span of a rank is its required_exp minus that of the rank below, with 0 used
            // when the lower row is missing, so 500 and 200 give 300. A missing row for a_rank
            // itself gives 0, the same result as at maxRank.
            var nextRank = MasterVO.Instance.EmblemRankMasterVOs.FirstOrDefault(a => a.rank == a_rank);
            var prevRank = MasterVO.Instance.EmblemRankMasterVOs.FirstOrDefault(a => a.rank == a_rank - 1);
            var currentExp = prevRank != null ? prevRank.required_exp : 0;
            return nextRank == null ? 0 : nextRank.required_exp - currentExp;
        }

        /// <summary>
        /// When no unit is passed, the player's unit whose id equals unit_id is used; if there is
        /// no such unit, the bonus does not apply.
        /// </summary>
        public bool IsApplyRoleBonus(UnitVO unitVO = null)
        {
            if (unitVO == null)
            {
                unitVO = Core.App.core.unitVOs.FirstOrDefault(vo => vo.id == unit_id);
            }
            if (unitVO == null)
            {
                return false;
            }
            return unitVO.job_kind == master.role;
        }
    }
}
