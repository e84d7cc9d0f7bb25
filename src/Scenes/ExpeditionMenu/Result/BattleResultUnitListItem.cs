/*
 * Shows one unit's row in the battle result: face icon, HP and MP bars, level, and an experience
 * gauge. The gauge and the level label are driven only through two reactive properties bound in
 * Initialize. GetExpTween goes through the gained experience level by level and builds a chain of
 * tweens that animate the ratio property. At each level-up the ratio resets, the displayed level
 * goes up by one, a sound plays and a level-up effect is spawned. Initialize must run before
 * GetExpTween, since the latter reads the stored unit and gain.
 */
using Scenes.Shared;
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.Sound;
using Jalriren.VO;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.ExpeditionMenu.Result
{
    public class BattleResultUnitListItem : MonoBehaviour
    {
        [SerializeField]
        private GameObject _levelUpEffectPrefab;
        [SerializeField]
        private UnitFaceIcon _unitFaceIcon;
        [SerializeField]
        private Text _gainExpText;     
        [SerializeField]
        private Image _expGauge;        
        [SerializeField]
        private Text _levelText;
        /// HPバー
        [SerializeField]
        private Image _unitHpBar;
        /// MPバー
        [SerializeField]
        private Image _unitMpBar;

        private UnitVO _unitVO;
        private int _gainExp;

        /// <summary>
        /// The tweens change these values, and the subscriptions made in Initialize push each
        /// change into the gauge fill and the "Lv" text.
        /// </summary>
        private UniRx.ReactiveProperty<float> _expRatio = new UniRx.ReactiveProperty<float>(0f);
        private UniRx.ReactiveProperty<int> _tmpLevel = new UniRx.ReactiveProperty<int>(0);

        private GoTweenChain _expTweenChain;

        public void Initialize(UnitVO unitVO, int gainExp, bool displayAvatarBonus = false)
        {
            _expRatio
                .Subscribe(a =>
                {
                    _expGauge.fillAmount = a; 
                });

            _tmpLevel
                .Select(a => {
                    return "Lv" + a;
                })
                .SubscribeToText(_levelText);

            _unitFaceIcon.Initialize(unitVO, displayAvatarBonus: displayAvatarBonus);
            // A unit with no HP left gets a gray face icon.
            if (unitVO.real_hp <= 0)
            {
                _unitFaceIcon.SetIconColor(Color.gray);
            }
            // HPバー描画
            _unitHpBar.fillAmount = (float)unitVO.real_hp / (float)unitVO.max_hp;
            // MPバー描画
            _unitMpBar.fillAmount = (float)unitVO.real_mp / (float)unitVO.max_mp;

            _unitVO = unitVO;
            _gainExpText.text = "+" + gainExp;

            _gainExp = gainExp;
            _tmpLevel.Value = unitVO.job_level;
            // The ratio is the current experience over the threshold for the current level, taken
            // from the table for the unit's exp_code: 30 of 120 gives 0.25.
            _expRatio.Value = (float)unitVO.exp / (float)App.core.nextJobExpMasters[this._unitVO.exp_code][unitVO.job_level];
        }

        /// <summary>
        /// 獲得経験値分ゲージが伸びるTweenを作成し返却
        /// </summary>
        public GoTweenChain GetExpTween(SEContainer se)
        {
            GoTweenChain chain = new GoTweenChain();

            // Local copies are used so building the tween chain never changes the unit's data.
            int gain = _gainExp;
            int exp = _unitVO.exp;
            int level = _unitVO.job_level;

            while (gain > 0)
            {
                Dictionary<int, int> expDic = App.core.nextJobExpMasters[this._unitVO.exp_code];
                // The experience still missing to the next level at the current step.
                int nextLevelExp = expDic[level] - exp;

                // レベルが最大の場合は強制リターン
                if (_unitVO.max_level <= level)
                {
                    int goal = exp + gain;
                    if (goal > expDic[level])
                        goal = expDic[level] - 1;

                    GoTween tmp = this.ExpGaugeTween((float)goal / (float)expDic[level], 1f);
                    chain.append(tmp);

                    exp = goal;
                    gain = 0;
                    break;
                }

                // 一番近いレベルまで上げる
                if (gain >= nextLevelExp)
                {
                    GoTween tmp = ExpGaugeTween(1f, 0.5f, () =>
                    {
                        // These run when the fill tween ends, so the level label changes exactly
                        // when the gauge is full and the next fill starts from 0.
                        _expRatio.Value = 0;
                        _tmpLevel.Value += 1;
                        se.PlaySE();
                        CreateLevelUpLabel();
                    });
                    chain.append(tmp);

                    level++;
                    gain -= nextLevelExp;
                    exp = 0;
                    continue;
                }

                // 表示分を上げて終了
                {
                    GoTween tmp = this.ExpGaugeTween((float)(exp + gain) / (float)expDic[level], 1f);
                    chain.append(tmp);

                    exp += gain;
                    gain = 0;
                }
            }

            // The chain destroys itself once it finishes, so each call returns a single-use chain.
            chain.setOnCompleteHandler(t =>
            {
                chain.destroy();
            });

            return chain;
        }


        private GoTween ExpGaugeTween(float toRatio, float sec, System.Action onComplete = null)
        {
            GoTweenConfig config = new GoTweenConfig();
            // The tween finds the ReactiveProperty's member by the name "Value", so the name must
            // match that property exactly.
            config.floatProp("Value", toRatio);

            GoTween tween = new GoTween(_expRatio, sec, config);
            tween.setOnCompleteHandler((t) =>
            {
                if(onComplete != null)
                    onComplete();
            });
            return tween;
        }

        private void CreateLevelUpLabel()
        {
            Transform tmp = Instantiate(_levelUpEffectPrefab).transform;
            // Passing false keeps the prefab's local position and scale relative to this row.
            tmp.transform.SetParent(transform, false);
        }
    }
}
