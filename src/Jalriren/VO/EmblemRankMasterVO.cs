/*
 * Master row giving the required_exp for a rank; EmblemVO reads these rows to work out remaining
 * and next-rank experience.
 */
using Jalriren.Core;
using System;

namespace Jalriren.VO
{
    /// <summary>
    /// emblem_rank/index.json
    /// </summary>
    [Serializable]
    public class EmblemRankMasterVO
    {
        public int rank;
        public int required_exp;
    }
}
