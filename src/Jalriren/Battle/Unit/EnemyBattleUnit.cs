/*
 * Drives one enemy on the field. Initialize connects it to the shared assets of BattleUnitManager,
 * hides enemies that have not appeared yet, and loads the chip either from BattleAssets or through
 * AssetBundleManager; isInitialized turns true once the clip plays. Each frame, Update refreshes
 * the buff icons, the HP gauge and the near-death state from enemyUnitVO, which SyncUnit
 * overwrites with server data. The barrier, mutate, appear and defeat methods add or remove effect
 * objects and fade the material with Go tweens. Destructor releases the clip and buff frame and
 * clears the VO, after which Update skips its gauge work.
 */
using System;
using UnityEngine;
using Jalriren.Core.AssetBundle;
using Jalriren.SwfMovieClip;
using Jalriren.VO;
using Info = Jalriren.Battle.BattleInfo;
using Object = UnityEngine.Object;

namespace Jalriren.Battle.Unit
{
    /// <summary>
    /// 敵ユニット。大型の敵も同じクラスで、プレハブに LargeEnemyBattleUnit が付く。
    /// </summary>
    public class EnemyBattleUnit : BattleUnitBase
    {
        const float DEAD_FADE_SEC = 1.0f;   // 倒れて消えるまでの時間
        const float GUSH_FADE_SEC = 0.5f;   // 湧いて出てくるまでの時間

        /// <summary>
        /// バフアイコンの置き場
        /// </summary>
        [SerializeField] private GameObject buffParentGO;

        private EnemyUnitVO _enemyUnitVO;

        // 属性バリアのエフェクト
        private GameObject _barrierGO;

        /// <summary>
        /// バフアイコンのフレーム。ボスのHPゲージもこれを見てアイコンを並べる。
        /// </summary>
        public BattleBuffFrame _buffFrame;

        public EnemyUnitVO enemyUnitVO
        {
            get { return _enemyUnitVO; }
        }

        /// <summary>
        /// チップの読み込みが済んで表示できる状態か
        /// </summary>
        public bool isInitialized { get; private set; }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="bigGauge">HPゲージを大きく出す（大型の敵）</param>
        public void Initialize(BattleUnitManager a_battleUnitManager, EnemyUnitVO a_enemyUnitVO, bool bigGauge)
        {
            _battleUnitManager = a_battleUnitManager;
            // The prefab needs an object named BattleSkillWord that carries a BattleSkillWord
            // component.
            _battleSkillWord = transform.FindDeep("BattleSkillWord", true).GetComponent<BattleSkillWord>();
            _popNumEmitter.Init(_battleUnitManager.battleNumAsset, _battleUnitManager.damagePopParent);
            // DamageColorEffect is added at run time instead of being taken from the prefab.
            _damageColorEffect = gameObject.AddComponent<DamageColorEffect>();
            _parentGO = gameObject;
            _enemyUnitVO = a_enemyUnitVO;
            // unitVOBase and _enemyUnitVO point at the same VO, so the base class and this class
            // see the same values.
            unitVOBase = a_enemyUnitVO;
            _buffFrame = new BattleBuffFrame(_battleUnitManager.buffIconAsset, buffParentGO);

            if (bigGauge)
            {
                // Large enemies get an HP gauge at twice the width and height.
                _hpGauge.transform.localScale = new Vector3(2f, 2f, 1f);
            }

            // 湧いて出る敵（pos が -1）は出番まで隠しておく
            gameObject.SetActive(a_enemyUnitVO.pos != -1);

            _unitMovieClip = gameObject.AddComponent<EnemyMovieClip>();
            // A cached asset starts the clip at once. Otherwise the chip loads asynchronously and
            // is stored in BattleAssets for later enemies with the same chip_path, and
            // isInitialized stays false until then.
            var asset = BattleAssets.Instance.GetAsset<GameObject>(a_enemyUnitVO.chip_path);
            if (asset == null)
            {
                AssetBundleManager.Instance.LoadAssetsAsync(new[] { a_enemyUnitVO.chip_path }, (assets) =>
                {
                    BattleAssets.Instance.SetAsset(a_enemyUnitVO.chip_path, assets[0]);
                    OnInit(BattleAssets.Instance.GetAsset<GameObject>(a_enemyUnitVO.chip_path));
                }, true);
            }
            else
            {
                OnInit(asset);
            }

            // The barrier effect is added whether or not the chip has loaded yet.
            if (a_enemyUnitVO.hasBarrier)
            {
                AddBarrier(a_enemyUnitVO.master.attribute_barrier_kind);
            }
        }

        private void OnInit(GameObject asset)
        {
            _unitMovieClip.Initialize(asset.GetComponent<MovieClipAsset>());
            _unitMovieClip.GotoAndPlay("walk_f", true, 1.0f);
            isInitialized = true;
        }

        public override void Destructor()
        {
            base.Destructor();

            _unitMovieClip.Stop();
            _unitMovieClip.Dispose();
            _unitMovieClip = null;

            _buffFrame.Dispose();
            _buffFrame = null;
            _enemyUnitVO = null;
        }

        protected override void Update()
        {
            base.Update();

            if (_buffFrame != null) _buffFrame.Update();

            if (_enemyUnitVO == null || _hpGauge == null) return;

            // For example, 450 of 1500 HP gives a fill of 0.3.
            _hpGauge.fillAmount = (float)_enemyUnitVO.battle_real_hp / (float)_enemyUnitVO.max_hp;
            // IsNearDeath reads real_hp, not the battle_real_hp shown in the gauge, so the two can
            // differ until SyncRealHpWithBattleRealHp copies one into the other.
            if (IsNearDeath())
            {
                StartNearDeath();
            }
            else
            {
                StopNearDeath();
            }
        }

        /// <summary>
        /// 敵の情報を同期
        /// </summary>
        public override void SyncUnit(Info.Unit a_unit, bool a_fromSync = true)
        {
            //前回の同期から時間が経っていなければ処理しない
            if (ValiantSyncUnit(a_unit.unixTime)) return;

            // Only the HP, barrier and pos fields are copied here before the base class handles
            // the rest.
            _enemyUnitVO.battle_real_hp = a_unit.real_hp;
            _enemyUnitVO.max_hp = a_unit.max_hp;
            _enemyUnitVO.real_barrier_hp = a_unit.real_barrier_hp;
            _enemyUnitVO.max_barrier_hp = a_unit.max_barrier_hp;
            _enemyUnitVO.pos = a_unit.pos;

            base.SyncUnit(a_unit, a_fromSync);
        }

        protected override void SyncRealHpWithBattleRealHp()
        {
            _enemyUnitVO.real_hp = _enemyUnitVO.battle_real_hp;
        }

        public override bool IsNearDeath()
        {
            var nearDeath = (float)_enemyUnitVO.real_hp / (float)_enemyUnitVO.max_hp;
            // Below 30% counts as near death; for example, 299 of 1000 is near death and 300 is
            // not.
            return nearDeath < 0.3f;
        }

        public override void BuffNotify(Info.Buff a_info)
        {
            base.BuffNotify(a_info);

            // The frame is null after Destructor, so buffs that arrive later reach only the base
            // class.
            if (_buffFrame != null) _buffFrame.BuffNotify(a_info);
        }

        public void SetObjectActive(bool a_active)
        {
            gameObject.SetActive(a_active);
        }

        /// <summary>
        /// 変身で倒れた元の姿を消す
        /// </summary>
        public void HideForMutate()
        {
            // Clears the buff icons and hides the object without playing the defeat fade.
            _buffFrame.Clear();
            SetObjectActive(false);
        }

        /// <summary>
        /// 湧いて出た敵を透明から浮かび上がらせる
        /// </summary>
        public void GushFadeIn()
        {
            var meshRenderer = GetComponent<MeshRenderer>();
            // Starts fully transparent and tweens the _Color alpha to 1 over GUSH_FADE_SEC with a
            // linear ease.
            meshRenderer.material.color = new Color(1f, 1f, 1f, 0f);

            GoTweenConfig config = new GoTweenConfig();
            config.setEaseType(GoEaseType.Linear);
            config.materialColor(new Color(1f, 1f, 1f, 1f), "_Color");
            Go.to(meshRenderer.material, GUSH_FADE_SEC, config);
        }

        /// <summary>
        /// 属性バリアが破られた
        /// </summary>
        public void BreakAbilityBarrier()
        {
            if (_barrierGO != null)
            {
                Destroy(_barrierGO);
                _barrierGO = null;
            }
            // The break effect plays even when no barrier object was present.
            AddEffectPrefab(_battleUnitManager.effectPrefabAsset.breakBarrierPrefab);
        }

        private void AddBarrier(int attribute_kind)
        {
            GameObject prefab = _battleUnitManager.effectPrefabAsset.GetBarrierPrefab(attribute_kind);
            // Kinds with no barrier prefab add nothing and leave _barrierGO null.
            if (prefab == null) return;
            _barrierGO = AddEffectPrefab(prefab);
        }

        private GameObject AddEffectPrefab(GameObject prefab)
        {
            GameObject effect = Object.Instantiate(prefab) as GameObject;
            // Passing false keeps the prefab's local transform relative to this enemy, so the
            // effect moves with it.
            effect.transform.SetParent(transform, false);
            return effect;
        }

        /// <summary>
        /// 撃破演出（撃破エフェクトを出して消える）
        /// </summary>
        protected override void DeadFadeOut(Action callback)
        {
            _buffFrame.Clear();
            if (_barrierGO != null)
            {
                Destroy(_barrierGO);
                _barrierGO = null;
            }
            _damageColorEffect.ResetColor();
            // The color effect is reset and disabled first, so its Update no longer redraws the
            // color while the fade runs.
            _damageColorEffect.enabled = false;

            // ボスだけ専用の撃破エフェクト
            var effectPrefabAsset = _battleUnitManager.effectPrefabAsset;
            // The check is by reference against bossUnit, so the boss effect plays only for the
            // enemy currently set as boss.
            GameObject defeatPrefab = (_battleUnitManager.bossUnit == this) ? effectPrefabAsset.bossDefeatPrefab : effectPrefabAsset.enemyDefeatPrefab;
            GameObject effect = Object.Instantiate(defeatPrefab) as GameObject;
            // The effect is parented to the manager and placed at the enemy's world position, so
            // it remains after this enemy is hidden.
            effect.transform.SetParent(_battleUnitManager.transform, false);
            effect.transform.position = transform.position;

            GoTweenConfig config = new GoTweenConfig();
            config.setEaseType(GoEaseType.Linear);
            config.materialColor(new Color(1f, 1f, 1f, 0f), "_Color");
            // The object is hidden and the callback run only after the 1 s fade to alpha 0
            // finishes; a null callback is allowed.
            config.onComplete((tween) =>
            {
                SetObjectActive(false);
                if (callback != null)
                {
                    callback();
                }
            });
            Go.to(GetComponent<MeshRenderer>().material, DEAD_FADE_SEC, config);
        }
    }
}
