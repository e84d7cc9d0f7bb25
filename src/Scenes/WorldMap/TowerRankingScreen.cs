/*
 * A ranking screen that behaves as the shared RankingScreen but reports the tower ranking kind.
 */
using UnityEngine;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.Sound;
using Jalriren.SceneController;
using Jalriren.Util;
using UniLinq;
using Scenes.Shared;

namespace Scenes.WorldMap
{
    public class TowerRankingScreen : RankingScreen
    {
        public override RankingVO.KIND rankingKind
        {
            get { return RankingVO.KIND.TOWER; }
        }
    }
}
