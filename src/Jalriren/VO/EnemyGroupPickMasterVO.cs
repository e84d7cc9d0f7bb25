/*
 * Master row for picking an enemy group by weight within a pick_kind. probability gives the
 * group's share of its pick_kind's total weight, and isRareEnemy flags small shares.
 */
using UniLinq;
using System;

namespace Jalriren.VO
{
    [Serializable]
    public class EnemyGroupPickMasterVO
    {
        /// <summary>
        /// -1 marks probability as not computed yet.
        /// </summary>
        public const float DEFAULT_PROBABILITY = -1;
        public const float RARE_PROBABILITY = 0.1f;

        public int code;
        // 選出パターン
        public int pick_kind;
        public int enemy_group_code;
        // 重み
        public int weight;

        // 出現確率
        private float _probability = DEFAULT_PROBABILITY;

        public float probability
        {
            get
            {
                // Computed once as weight divided by the summed weight of all rows with the same
                // pick_kind, so weights 10, 30 and 60 give 0.1, 0.3 and 0.6.
                if(_probability == DEFAULT_PROBABILITY)
                {
                    var list = MasterVO.Instance.EnemyGroupPickMasterVOs.Where(vo => vo.pick_kind == pick_kind).ToList();
                    var totalWeight = list.Select(vo => vo.weight).Sum();
                    _probability = (float)weight / (float)totalWeight;
                }
                return _probability;
            }
        }

        /// <summary>
        /// The threshold is inclusive, so a share of exactly 0.1 counts as rare.
        /// </summary>
        public bool isRareEnemy
        {
            get
            {
                return probability <= RARE_PROBABILITY;
            }
        }
    }
}
