/*
 * Previews the result of feeding a given amount of exp to a key ring. SetData walks the level
 * table to find the level reached, then calls SetLevel for the labels. It then calls SetExp to
 * draw a green bar for the progress kept and a yellow bar for the progress gained against the
 * final level's requirement. Last, BuildPickableAbility lists each level passed, each followed by
 * the ring's composing abilities with their percentage weights.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;
using Jalriren.Core;
using System.Text.RegularExpressions;

namespace Scenes.Produce
{
    public class ProduceResultModule : MonoBehaviour
    {
        [SerializeField] Text _beforeLevelText;

        [SerializeField] Text _afterLevelText;

        [SerializeField] GameObject _pickableAbilityPrefab;

        [SerializeField] Transform _pickableAbilityList;

        [SerializeField] RectTransform _barParent;

        [SerializeField] RectTransform _greenBar;

        [SerializeField] RectTransform _yellowBar;

        [SerializeField] Text _nextLevelText;


        public void SetData(KeyRingVO keyRingVO, int exp)
        {
            var _beforeLevel = keyRingVO.level;

            var _reaminingExp = keyRingVO.GetRemainingEXP(-1, -1, -1, -1, -1);

            // A remaining value of -1 counts as no progress; otherwise this is the exp already
            // earned in the current level.
            var _nextExp = _reaminingExp == -1 ? 0 : keyRingVO.GetNextExp(-1, -1, -1, -1) - _reaminingExp;

            var totalGrowingExp = _nextExp + exp;

            int _reaminingNextExp;

            var level = keyRingVO.level;
            // _beforeLevel is set at the top of each pass, so after the loop it holds the level
            // the ring ends on. Example: level 3 with 20 earned, 90 gained, and requirements 50
            // then 80. The first pass leaves 60 at level 4. The second pass leaves -20, so the
            // final level is 4, the requirement is 80 and the leftover is -20.
            do
            {
                _beforeLevel = level;
                _reaminingNextExp = keyRingVO.GetNextExp(level, -1, -1, -1);

                // A zero requirement marks the maximum level; breaking leaves the total untouched
                // and passes 0 to SetExp.
                if(_reaminingNextExp == 0)
                    break;

                totalGrowingExp -= _reaminingNextExp;

                level = level + 1;
            }while(totalGrowingExp >= 0);

            var afterLevel = _beforeLevel;

            // Earlier progress only counts toward the green bar when no level was gained.
            var _beforeExp = keyRingVO.level != _beforeLevel ? 0 : _nextExp;

            SetLevel(keyRingVO.level, afterLevel, exp);
            // The yellow amount is the exp into the final level. In the example above, 80 + (-20)
            // - 0 = 60. Without a level-up, 20 earned plus 10 gained against 50 gives 50 - 20 - 20
            // = 10 yellow.
            SetExp(_reaminingNextExp, _beforeExp, _reaminingNextExp + totalGrowingExp - _beforeExp);

            BuildPickableAbility(keyRingVO, _beforeLevel);
        }


        void SetLevel(int beforeLevel, int afterLevel, int exp)
        {
            _beforeLevelText.text = _afterLevelText.text = string.Empty;

            // Each ASCII digit is shifted to its full-width form, so 12 becomes "Lv１２"; a level of
            // 0 leaves the label blank.
            if (beforeLevel != 0)
                _beforeLevelText.text = "Lv" + Regex.Replace(beforeLevel.ToString(), "[0-9]", p => ((char)(p.Value[0] - '0' + '０')).ToString());

            // The after label only appears when some exp is gained, and its color changes when the
            // level differs.
            if (afterLevel != 0 && exp != 0)
            {
                if (beforeLevel == afterLevel)
                {
                    _afterLevelText.color = Color.white;
                }
                else
                {
                    _afterLevelText.color = new Color(255, 255, 0);
                }

                _afterLevelText.text = "Lv" + Regex.Replace(afterLevel.ToString(), "[0-9]", p => ((char)(p.Value[0] - '0' + '０')).ToString());
            }


        }


        void SetExp(int nextExp, int greenExp, int yellowExp)
        {
            // A zero requirement means maximum level: both bars collapse and the max-level message
            // replaces the division that would otherwise divide by zero.
            if(nextExp == 0)
            {
                _greenBar.sizeDelta = new Vector3(0, _greenBar.sizeDelta.y, 0);
                _yellowBar.sizeDelta = new Vector3(0, _yellowBar.sizeDelta.y, 0);
                _nextLevelText.text = "レベルが最大値に到達しています";
            }
            else
            {
                var width = _barParent.sizeDelta.x;

                // Each bar's width is its share of the next requirement times the parent width.
                // The remaining text is the requirement minus both shares.
                _greenBar.sizeDelta = new Vector3(width * greenExp / nextExp, _greenBar.sizeDelta.y, 0);
                _yellowBar.sizeDelta = new Vector3(width * yellowExp / nextExp, _yellowBar.sizeDelta.y, 0);
                _nextLevelText.text =  "次のレベルまであと" + (nextExp - greenExp - yellowExp) + "exp";
            }
        }


        void BuildPickableAbility(KeyRingVO keyRingVO, int finallyLevel)
        {
            var keyRingCode = keyRingVO.master.code;

            var composingList = MasterVO.Instance.KeyRingComposingMasterDic[keyRingCode];

            float totalWeight = composingList.Sum(x => x.weight);

            // Keeps the first child and removes the rest. DestroyImmediate is needed because
            // childCount must drop at once for this loop to end.
            while(_pickableAbilityList.transform.childCount > 1)
                DestroyImmediate(_pickableAbilityList.transform.GetChild(1).gameObject);

            var pickableComposingList = composingList.OrderByDescending(y => y.weight).ToList();

            // If no level is gained, this runs exactly once, for the current level. Otherwise it
            // runs for each level from the current one up to, but not including, the final level,
            // and below max_level. Example: level 3, final 5, max 10 gives rows for 3 and 4.
            for(var i = keyRingVO.level; (i == keyRingVO.level && i == finallyLevel) || (i < finallyLevel && i < keyRingVO.master.max_level); i++)
            {
                var o = Instantiate(_pickableAbilityPrefab);

                o.GetComponent<PickableAbility>().SetLevelData(i);
                o.transform.SetParent(_pickableAbilityList.transform, false);
                o.SetActive(true);

                foreach(var composing in pickableComposingList)
                {
                    var ability = App.core.passiveAbilityMasterDic[composing.passive_ability_code].description;

                    var obj = Instantiate(_pickableAbilityPrefab);

                    // Weights are turned into rounded percentages of the total, so weights 3 and 1
                    // show 75 and 25.
                    obj.GetComponent<PickableAbility>().SetData(ability, Math.Round((composing.weight / totalWeight) * 100).ToString());
                    obj.transform.SetParent(_pickableAbilityList.transform, false);
                    obj.SetActive(true);
                }
            }

        }
    }
}
