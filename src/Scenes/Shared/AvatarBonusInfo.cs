/*
 * Shows the summed drop bonus level of a set of units and the multiplier the master table gives
 * for that sum. Each SetData overload flattens its input into one integer, skipping entries
 * flagged ghost in matching and battle-party data. It then hands that integer to SetValueData,
 * which writes both Text fields.
 */
using System.Collections.Generic;
using Jalriren.VO;
using UniLinq;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shared
{
    public class AvatarBonusInfo : MonoBehaviour
    {
        // 獲得数が増えるバトル応援Lvのデフォルトボーナス倍率
        public const float DEFAULT_RATIO = 0;

        [SerializeField] Text _sumLevelValue;
        [SerializeField] Text _bonusValue;

        public void SetData(List<PartyVO> partyVOList)
        {
            // Units from every party are counted, and an empty list sums to 0.
            int sumLevel = partyVOList.SelectMany(partyVO => partyVO.partyUnitVOs.Select(partyUnitVO => partyUnitVO.unitVO.drop_bonus_level)).Sum();

            SetValueData(sumLevel);
        }
        public void SetData(MatchingVO matchingVO)
        {
            // Ghost raid players are dropped before summing, so they add no levels.
            List<RaidPlayerVO> players = matchingVO.raidPlayers.Where(player => player.ghost == false).ToList();
            int sumLevel = players.SelectMany(player => player.partyUnitVOs.Select(unitVO => unitVO.drop_bonus_level)).Sum();

            SetValueData(sumLevel);
        }
        public void SetData(List<BattlePartyVO> battlePartyVOList)
        {
            List<BattlePartyVO> parties = battlePartyVOList.Where(party => party.ghost == false).ToList();
            int sumLevel = parties.SelectMany(partyVO => partyVO.unitVOs.Select(unitVO => unitVO.drop_bonus_level)).Sum();

            SetValueData(sumLevel);
        }

        public void SetData(int sumLevel)
        {
            SetValueData(sumLevel);
        }

        private void SetValueData(int sumLevel)
        {
            _sumLevelValue.text = sumLevel.ToString();

            // パーティー応援Lvに対する上昇倍率を設定
            DropBonusLevelMasterVO masterData = new DropBonusLevelMasterVO();
            // The lookup uses the exact sum as its key. A sum with no row falls back to
            // DEFAULT_RATIO and shows ×0.0.
            if (MasterVO.Instance.DropBonusLevelMasterDic.TryGetValue(sumLevel, out masterData))
            {
                // F1 keeps one decimal place, e.g. a ratio of 1.5 shows as "×1.5".
                _bonusValue.text = "×" + masterData.ratio_for_double.ToString("F1");
            }
            else
            {
                _bonusValue.text = "×" + DEFAULT_RATIO.ToString("F1");
            }
        }

    }
}
