/*
 * Preloads the battle effects named by the units in a BattleVO and keeps one BattleEffect per name
 * in a list. Load visits player units, each party's units and enemy units, skipping any missing
 * collection. LoadUnitAssets adds each effect name that Find does not already return, while
 * LoadOtherEffect adds the fixed effectNames without that check. Find then serves lookups by name.
 */
using System.Collections.Generic;
using Jalriren.Battle.BattleInfo;
using Jalriren.Util;
using Jalriren.VO;
using UnityEngine;

namespace Jalriren.Battle
{
    /// <summary>
    /// バトルのアニメーションリスト
    /// </summary>
    public class BattleEffects
    {
        List<BattleEffect> _list = new List<BattleEffect>();
        public readonly string[] effectNames = new string[]
        {
            "00_enemystance",
            "00_magic",
            "00_ws",
            "hp_auto_recovery",
            "mp_auto_recovery",
        };

        /// <summary>
        /// あらかじめすべてのエフェクトを読み込んでおく
        /// </summary>
        public void Load(BattleVO battleVO)
        {
            // A null BattleVO throws, while null unit collections inside it are simply skipped.
            if (battleVO == null)
            {
                throw new System.Exception("[BattleEffects.Load] battle == null");
            }

            // キャラの時
            if(battleVO.p_battle_unitVOs != null) battleVO.p_battle_unitVOs.ForEach(LoadUnitAssets);

            // パーティの時
            if(battleVO.battle_partyVOs != null)
            {
                foreach (var party in battleVO.battle_partyVOs)
                {
                    party.unitVOs.ForEach(LoadUnitAssets);
                }
            }

            if(battleVO.enemy_unitVOs != null) battleVO.enemy_unitVOs.ForEach(LoadUnitAssets);
        }

        public void LoadOtherEffect()
        {
            foreach (var name in effectNames)
            {
                Add(name);
            }
        }

        /// <summary>
        /// Listのクリア
        /// </summary>
        public void Clear()
        {
            if (this._list == null) return;
            // Only each effect's references are cleared; the entries stay in the list with null
            // names, so Find no longer matches them.
            this._list.ForEach(e => e.Clear());
        }

        /// <summary>
        /// 指定した名前のアニメーションを検索
        /// </summary>
        public BattleEffect Find(string effectName)
        {
            // Returns the first entry with that name, or null.
            return _list.Find(x => x.effectName == effectName);
        }

        /// <summary>
        /// 指定した名前のアニメーションを追加
        /// </summary>
        public void Add(string effectName)
        {
            // Add does no duplicate check; LoadUnitAssets calls Find first to avoid duplicates.
            _list.Add(new BattleEffect(effectName));
        }

        private void LoadUnitAssets(Jalriren.VO.UnitVOBase unit)
        {
            // 出てくるキャラじゃない場合
            if(unit.effects == null) return;

            unit.effects.ForEach( effect =>
            {
              if (this.Find(effect) == null)
              {
                  Debug.unityLogger.Log("ADD EFFECT [" + effect + "]");
                  this.Add(effect);
              };
            });
        }
    }
}
