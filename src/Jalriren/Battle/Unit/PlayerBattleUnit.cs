/*
 * Drives one player-side battle character: it loads the unit's movie clip, places and scales it by
 * party slot, and plays walk, attack, magic, jump, status and death animations with GoKit tweens.
 * The clip comes straight from BattleAssets when that cache holds the chip, otherwise from an
 * async asset-bundle load, and OnInit runs only once the clip has its asset. SetInitPosAndScale
 * fills _basePosition, which every move tweens toward or away from; until then it stays at the
 * zero vector. SyncUnit copies server state into the shared UnitVO, which Update reads each frame
 * to fill the HP/MP gauges, switch the near-death and hate icons and choose which way the sprite
 * faces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalriren.Battle.UI;
using Jalriren.Core;
using Jalriren.Core.AssetBundle;
using Jalriren.SwfMovieClip;
using Jalriren.Util;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;
using Info = Jalriren.Battle.BattleInfo;
using Object = UnityEngine.Object;

namespace Jalriren.Battle.Unit
{
    public class PlayerBattleUnit : BattleUnitBase
    {
        /// <summary>
        /// Nine slots, three per party: the index is partyOrder * 3 + slot within the party (see
        /// SetInitPosAndScale), so 0–2 are the own party, 3–5 the partner party and 6–8 the friend
        /// party.
        /// </summary>
        public readonly static Vector3[] _unitPositions = {
            new Vector3(-7.0f, -2.0f, -5.0f), // OwnBattleUnit先頭キャラ位置
            new Vector3(0.0f, -2.0f, -6.0f), // OwnBattleUnit2人目位置
            new Vector3(7.0f, -2.0f, -5.0f), // OwnBattleUnit3人目位置
            new Vector3(8.5f, -2.0f, 22.5f), // PartnerBattleUnit位置
            new Vector3(9.5f, -2.0f, 17.5f), // PartnerBattleUnit位置
            new Vector3(10.5f, -2.0f, 12.5f), // PartnerBattleUnit位置
            new Vector3(-8.5f, -2.0f, 22.5f), // FriendBattleUnit位置
            new Vector3(-9.5f, -2.0f, 17.5f), // FriendBattleUnit位置
            new Vector3(-10.5f, -2.0f, 12.5f), // FriendBattleUnit位置
        };

        /// <summary>
        /// Indexed like _unitPositions; the partner and friend rows grow from 2.25 to 2.75 as their
        /// z falls from 22.5 to 12.5.
        /// </summary>
        public readonly static float[] _unitScales = {
            3.5f, 3.5f, 3.5f,
            2.25f, 2.5f, 2.75f,
            2.25f, 2.5f, 2.75f
        };

        public GameObject shaked;

        public int party_index;
        
        //  パーティの何番目ユニットかのインデックス
        public int party_unit_index;
        
        /// <summary>
        /// The fade started by DeadFadeOut, kept so Reraise or the fade's own completion can
        /// destroy it through DestroyDeadTween.
        /// </summary>
        private GoTween _deadTween;

        /// <summary>
        /// Stays -1 until SetInitPosAndScale sets it; SetEffect passes it to AddEffect.
        /// </summary>
        protected int _partyOrder = -1;

        protected UnitVO _unitVO;
        /// <summary>
        /// Home position in the parent's local space; WalkForward, AttackBack, Jump and CancelJump
        /// all tween relative to it.
        /// </summary>
        private Vector3 _basePosition;
        private BattleBuffFrame _buffFrame;

        public UnitVO unitVO
        {
            get { return _unitVO; }
        }

        public BattleATB battleATB { get; protected set; }

        public PlayerBattleUnitInfo info { get; protected set; }

        /// <summary>
        /// Called at the end of SyncUnit's copying and from SyncRealHpWithBattleRealHp; null means
        /// no listener.
        /// </summary>
        public Action onSyncUnit { get; set; }

        public int partyOrder
        {
            get { return _partyOrder; }
        }

        private string startMotion
        {
            get { return "start_f"; }
        }

        /// <summary>
        /// Read anew on each access, so the label flips between walk_f and walk_b if the unit's
        /// world z crosses 5.
        /// </summary>
        private string walkMotion
        {
            get
            {
                if (isShowFrontChip()) return "walk_f";
                return "walk_b";
            }
        }

        private string downMotion
        {
            get
            {
                if (isShowFrontChip()) return "down_f";
                return "down_b";
            }
        }

        private string attackMotion
        {
            get
            {
                if (isShowFrontChip()) return "attack_f";
                return "attack_b";
            }
        }

        private string magicMotion
        {
            get
            {
                if (isShowFrontChip()) return "magic_f";
                return "magic_b";
            }
        }

        /// <summary>
        /// Both children must exist in the prefab, because each lookup is chained straight into
        /// GetComponent.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _mpGauge = base.transform.FindDeep("MpGauge", true)
                .FindDeep("GaugeImage", false)
                .GetComponent<Image>();
            _highHateIcon = base.transform.FindDeep("HighHateIcon", true).GetComponent<Image>();
        }

        /// <summary>
        /// Wires manager references, adds the damage-colour and billboard components, then picks
        /// HeroineMovieClip for the player character (player_unit_flg) and ShikihimeMovieClip for
        /// everyone else. If the chip is already cached in BattleAssets, the clip is initialised
        /// and OnInit runs before this returns. Otherwise InitMovieClip loads it and OnInit runs
        /// later from the load callback, so info and buffFrame can still be null right after
        /// Initialize.
        /// </summary>
        public virtual void Initialize(BattleUnitManager a_battleUnitManager, GameObject a_parentGO, UnitVO a_unitVO)
        {
            _battleUnitManager = a_battleUnitManager;
            _battleSkillWord = base.transform.FindDeep("BattleSkillWord", true)
                .GetComponent<BattleSkillWord>();
            _popNumEmitter.Init(_battleUnitManager.battleNumAsset, _battleUnitManager.damagePopParent);
            _damageColorEffect = gameObject.AddComponent<DamageColorEffect>();
            gameObject.AddComponent<CameraBillboard>();
            _parentGO = a_parentGO;
            _unitVO = a_unitVO;
            unitVOBase = a_unitVO;
            var asset = BattleAssets.Instance.GetAsset<GameObject>(a_unitVO.chip_path);

            //主人公か
            if (a_unitVO.player_unit_flg)
            {
                UnityEngine.Debug.LogError("主人公");
                _unitMovieClip = gameObject.AddComponent<HeroineMovieClip>();
                if (asset == null)
                {
                    InitMovieClip(_unitMovieClip, a_unitVO);
                }
                else
                {
                    _unitMovieClip.Initialize(asset.GetComponent<MovieClipAsset>());
                    OnInit(_unitMovieClip);
                }
            }
            else
            {
                _unitMovieClip = gameObject.AddComponent<ShikihimeMovieClip>();
                if (asset == null)
                {
                    InitMovieClip(_unitMovieClip, a_unitVO);
                }
                else
                {
                    _unitMovieClip.Initialize(asset.GetComponent<MovieClipAsset>());
                    OnInit(_unitMovieClip);
                }
            }

            var renderer = transform.GetComponentInChildren<Renderer>();
            // Units outside the first-order party are moved to the BehindCharacter sorting layer.
            if (renderer != null && a_unitVO.in_first_order_party == false)
            {
                renderer.sortingLayerName = "BehindCharacter";
            }
        }

        /// <summary>
        /// Swaps the sprite to another character's chip. It goes ahead only while the current
        /// texture is still the image for unitVO.shikihime_code, so a swap already in place is left
        /// alone. The code counts as a shikihime appearance code when any ShikihimeMasterVO has it,
        /// and as an NPC code otherwise. The chip is reloaded only when the resolved image differs
        /// from the current one.
        /// </summary>
        protected override void ActionSwitchShikihimeStart(int shikihime_code)
        {
            string imageName = UnitVO.GetImageNameFromAppearanceCode(unitVO.shikihime_code);
            if (_unitMovieClip.currentTexture != imageName) return;

            int faceIndex;

            if (_unitVO.in_first_order_party)
            {
                // FindIndex yields -1 when no own unit shares the appearance code, and that value
                // is passed to FaceSwitch as is.
                faceIndex = _battleUnitManager.ownBattleUnitList.FindIndex((a) => { return a.unitVO.appearance_code == _unitVO.appearance_code; });
                _battleUnitManager.uiManager.faceManager.FaceSwitch(faceIndex, shikihime_code);
            }

            var shikihimeCodes = MasterVO.Instance.ShikihimeMasterVOs
                .Select(a => a.code);
            var isShikhimeAppearanceCode = shikihimeCodes.Contains(shikihime_code);
            string shikihimeImage;
            if (isShikhimeAppearanceCode)
            {
                shikihimeImage = UnitVO.GetImageNameFromAppearanceCode(shikihime_code);
            }
            else
            {
                shikihimeImage = NpcMasterVO.GetImageNameFromNpcCode(shikihime_code);
            }

            if (_unitMovieClip.currentTexture != shikihimeImage)
            {
                // SetMovieClip reads BattleAssets synchronously, so this chip must already be
                // cached.
                string chipPath = AssetBundlePaths.char_chip_path + shikihimeImage;
                SetMovieClip(chipPath);
            }
        }

        /// <summary>
        /// Undoes ActionSwitchShikihimeStart. It returns early when the texture already matches the
        /// unit's shikihime image; otherwise it restores the face icon, plays skill_6151 and
        /// reloads the unit's own chip_path.
        /// </summary>
        protected override void ActionSwitchShikihimeEnd()
        {
            string imageName = UnitVO.GetImageNameFromAppearanceCode(unitVO.shikihime_code);
            if (_unitMovieClip.currentTexture == imageName) return;

            if (_unitVO.in_first_order_party)
            {
                int faceIndex = _battleUnitManager.ownBattleUnitList.FindIndex((a) => { return a.unitVO.appearance_code == _unitVO.appearance_code; });
                _battleUnitManager.uiManager.faceManager.FaceSwitch(faceIndex, _unitVO.appearance_code);
            }

            SetEffect("skill_6151");
            SetMovieClip(_unitVO.chip_path);
        }

        /// <summary>
        /// Re-initialises the existing clip component with a cached asset and restarts the looping
        /// walk, mirrored as after OnInit; Update recomputes reverse on the next frame.
        /// </summary>
        private void SetMovieClip(string chipPath)
        {
            GameObject asset = BattleAssets.Instance.GetAsset<GameObject>(chipPath);
            _unitMovieClip.Initialize(asset.GetComponent<MovieClipAsset>());
            _unitMovieClip.GotoAndPlay(walkMotion, true, 1.0f);
            _unitMovieClip.reverse = true;
        }

        /// <summary>
        /// Used when the chip isn't cached. It stores assets[0] (only one path is requested) in
        /// BattleAssets under chip_path, reads it back, initialises the clip and then calls OnInit.
        /// </summary>
        private void InitMovieClip(UnitMovieClip mc, UnitVO a_unitVO)
        {

            AssetBundleManager.Instance.LoadAssetsAsync(new[]{ a_unitVO.chip_path }, ((assets) => {
                    BattleAssets.Instance.SetAsset(a_unitVO.chip_path, assets[0]);

                    GameObject asset = BattleAssets.Instance.GetAsset<GameObject>(a_unitVO.chip_path);
                    mc.Initialize(asset.GetComponent<MovieClipAsset>());

                    OnInit(mc);
                }), true);
        }

        public BattleBuffFrame buffFrame
        {
            get { return _buffFrame; }
        }

        /// <summary>
        /// PlayerBattleUnit.OnInit
        /// </summary>
        /// <param name="unitMovieClip"></param>
        public void OnInit(UnitMovieClip unitMovieClip)
        {

            // info is created first because the buff subscription below and the gauge code in
            // Start and Update read it; both skip their gauge work while info is still null.
            info = new PlayerBattleUnitInfo(this);

            BattleUnit battleUnit = _parentGO.GetComponent<BattleUnit>();
            if (battleUnit == null)
            {
                UnityEngine.Debug.unityLogger.LogError("Error", "[PlayerBattleUnit.OnInit] not found BattleUnit component");
            }
            // Subscribing to info.OnBuffNotify lets buffs forwarded by BuffNotify reach these
            // icons.
            _buffFrame = new BattleBuffFrame(_battleUnitManager.buffIconAsset, battleUnit.buffParentGO);
            info.OnBuffNotify += _buffFrame.BuffNotify;

            unitMovieClip.GotoAndPlay(walkMotion, true, 1.0f);
            unitMovieClip.reverse = true;
            
            // Hidden unless the current battle lists this unit among the active player units;
            // InSet activates it later when it enters.
            bool isActive = App.core.currentBattleVO.p_active_unitVOs.Any(activeUnitVO => activeUnitVO.id == info.id);
            gameObject.SetActive(isActive);
        }

        /// <summary>
        /// Releases the clip, buff frame and info after the base teardown; once _unitMovieClip is
        /// null, Update stops at its clip check.
        /// </summary>
        public override void Destructor()
        {
            base.Destructor();

            _unitMovieClip.Stop();
            _unitMovieClip.Dispose();
            _unitMovieClip = null;
            _unitVO = null;
            _mpGauge = null;

            
            _buffFrame.Dispose();
            _buffFrame = null;

            if (info != null)
            {
                info.Dispose();
            }

            info = null;
        }

        protected override void Start()
        {
            // Skipped while the chip is still loading and info doesn't exist yet.
            if (info == null) return;

            // Fill is current over max, e.g. 450 HP of 600 gives 0.75.
            _hpGauge.fillAmount = (float) info.battle_real_hp/(float) info.max_hp;
            _mpGauge.fillAmount = (float) info.real_mp/(float) info.max_mp;
        }

        /// <summary>
        /// Each frame it ticks the buff frame, refreshes the hate icon, advances the ATB, updates
        /// the gauges and near-death state, then sets facing.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            if (_buffFrame != null) _buffFrame.Update();

            UpdateHateIcon();

            if (battleATB != null)
            {
                battleATB.UpdateATB();
            }

            if (info != null && _hpGauge != null && _mpGauge != null)
            {
                // The HP bar shows battle_real_hp, while IsNearDeath checks real_hp, so the two
                // can differ until SyncRealHpWithBattleRealHp copies one into the other.
                _hpGauge.fillAmount = (float)info.battle_real_hp / (float)info.max_hp;
                _mpGauge.fillAmount = (float)info.real_mp / (float)info.max_mp;

                if (IsNearDeath())
                {
                    StartNearDeath();
                }
                else
                {
                    StopNearDeath();
                }
            }

            if (_unitMovieClip == null) return;

            //  自分より左にいるのが敵なら右を向く　Playerは向きが変わらないという前提で左右の位置逆転だけにしとく

            Vector3 mainCameraWorldToViewport = Camera.main.WorldToViewportPoint(transform.position);
            // With no target or a player target, a unit in the left half of the viewport (x < 0.5)
            // is mirrored. With an enemy target, the unit is mirrored when it is left of the
            // target on screen: unit x 0.3 and enemy x 0.6 give -0.3 < 0, so reverse is true.
            BattleUnitBase currentTarget = _battleUnitManager.GetComponent<TargetManager>().currentTarget;
            if (currentTarget == null)
            {
                if (mainCameraWorldToViewport.x < 0.5f)
                    _unitMovieClip.reverse = true;
                else
                    _unitMovieClip.reverse = false;
            }
            else if (currentTarget is PlayerBattleUnit)
            {
                if (mainCameraWorldToViewport.x < 0.5f)
                    _unitMovieClip.reverse = true;
                else
                    _unitMovieClip.reverse = false;
            }
            else if (currentTarget is EnemyBattleUnit)
            {
                Vector3 targetWorldToViewport = Camera.main.WorldToViewportPoint(currentTarget.transform.position);
                if (mainCameraWorldToViewport.x - targetWorldToViewport.x < 0)
                    _unitMovieClip.reverse = true;
                else
                    _unitMovieClip.reverse = false;
            }
        }

        /// <summary>
        /// ヘイト状態のアイコンを更新
        /// </summary>
        private void UpdateHateIcon()
        {
            // Runs every frame and writes the result into unitVO.hate, so while these guards pass
            // it overrides ShowHateIcon and HideHateIcon on the next frame.
            if (_battleUnitManager == null) return;
            if (unitVO == null) return;
            if (_highHateIcon == null) return;

            List<int> ids = _battleUnitManager.GetHighHateUnitIds();
            if (ids == null) return;

            // True when this unit's id appears anywhere in the list; repeated ids make no
            // difference.
            unitVO.hate = ids.Any(id => unitVO.id == id);

            // SetActive is called only when the icon's state actually changes.
            if(_highHateIcon.gameObject.activeSelf != unitVO.hate)
            {
                _highHateIcon.gameObject.SetActive(unitVO.hate);
            }
        }

        public void ShowHateIcon(){
            _highHateIcon.gameObject.SetActive(true);
        }
        public void HideHateIcon(){
            _highHateIcon.gameObject.SetActive(false);
        }

        /// <summary>
        /// 画面内にエフェクトを生成
        /// アニメーションを再生し、再生が終わったらエフェクトを削除する
        /// </summary>
        /// <param name="a_name">エフェクトのアセット名</param>
        public override void SetEffect(string a_name)
        {
            // AddEffect places the effect for this party row; a null result means nothing was
            // created.
            GameObject go = AddEffect(a_name, _partyOrder);
            if (go == null) return;

            EffectMovieClip mc = go.GetComponent<EffectMovieClip>();
            // Plays once, then clears and destroys itself, so callers never hold the effect
            // object.
            mc.GotoAndPlay(EffectMovieClip.MotionLabel, false, 1, () =>
                                                                  {
                                                                      mc.Clear();
                                                                      Object.Destroy(go);
                                                                  });
        }

        /// <summary>
        /// ユーザー情報を同期
        /// </summary>
        /// <param name="a_unit"></param>
        /// <param name="a_fromSync"></param>
        public override void SyncUnit(Info.Unit a_unit, bool a_fromSync = true)
        {
            //前回の同期から時間が経っていなければ処理しない
            if (ValiantSyncUnit(a_unit.unixTime)) return;

            // A unit whose stored battle HP is 0 but whose synced HP is positive is revived before
            // the new HP is stored: 0 → 120 calls Reraise(120).
            int hp = a_unit.real_hp;

            if (_unitVO.battle_real_hp == 0 && hp > 0)
            {
                Utils.Log("リレイズ処理 unitVO.battle_real_hp = " + _unitVO.battle_real_hp + " a_unit.real_hp = " + hp, Utils.LogLevel.INFO, false);
                Reraise(hp);
            }

            _unitVO.battle_real_hp = hp;

            // real_hp only rises here: with real_hp 80 and synced 120 it becomes 120, but with
            // real_hp 150 and synced 120 it stays 150 until SyncRealHpWithBattleRealHp lowers it.
            if (_unitVO.real_hp < _unitVO.battle_real_hp)
            {
                _unitVO.real_hp =_unitVO.battle_real_hp;
            }
            unitVO.max_hp = a_unit.max_hp;

            unitVO.real_mp = a_unit.real_mp;
            unitVO.max_mp = a_unit.max_mp;

            _unitVO.sp = a_unit.sp;

            _unitVO.until_next_turn = a_unit.until_next_turn;
            _unitVO.atb_total_msec = a_unit.atb_total_msec;

            // Runs after until_next_turn and atb_total_msec are copied, so the ATB refresh sees
            // the new values.
            if (battleATB != null)
            {
                battleATB.UpdateATBTimer();
            }

            if (a_unit.ability_info != null)
            {
                AbilityInfo(a_unit.ability_info);
            }

            // Listeners run before base.SyncUnit, so they see the copied VO values but nothing the
            // base class does afterwards.
            if (onSyncUnit != null)
            {
                onSyncUnit();
            }

            base.SyncUnit(a_unit, a_fromSync);
        }

        /// <summary>
        /// Updates cooldown and MP only for abilities the unit already has; codes with no matching
        /// ActiveAbilityVO are ignored. A non-zero left_msec gets 100 ms added and is capped at
        /// recast_sec * 1000. With recast_sec 5, 4950 becomes 5000, 3000 becomes 3100, and 0 stays
        /// 0.
        /// </summary>
        public virtual void AbilityInfo(List<Info.Ability> a_ability_infos)
        {
            foreach (Info.Ability ability_info in a_ability_infos)
            {
                int code = ability_info.code;
                ActiveAbilityVO activeAbilityVO = _unitVO.GetActiveAbilityVO(code);

                if (activeAbilityVO != null)
                {
                    int left_msec         = ability_info.left_msec;
                    int current_mp        = ability_info.current_mp;

                    if (left_msec == 0)
                    {
                        activeAbilityVO.left_msec = 0;
                    }
                    else
                    {
                        activeAbilityVO.left_msec = (left_msec + 100);
                        if (activeAbilityVO.left_msec >= (activeAbilityVO.recast_sec * 1000))
                        {
                            activeAbilityVO.left_msec = activeAbilityVO.recast_sec * 1000;
                        }
                    }
                    activeAbilityVO.current_mp = current_mp;
                }
            }
        }

        /// <summary>
        /// 行動
        /// </summary>
        /// <param name="a_info">Info.ActionInfo.</param>
        /// <param name="a_after_battle_recover"></param>
        public override void Action(Info.ActionInfo a_info, bool a_after_battle_recover)
        {
            // action_inquiry is cleared only after the base action is handled; Jump sets it to
            // true.
            base.Action(a_info, a_after_battle_recover);

            _unitVO.action_inquiry = false;
        }

        /// <summary>
        /// ターゲットに近づき始める処理を開始するか？
        /// </summary>
        /// <returns></returns>
        public override bool IsStartToWalk()
        {
            // Player units always begin the approach walk.
            return true;
        }

        /// <summary>
        /// 攻撃前に前に進む動作
        /// </summary>
        /// <param name="onFinish"></param>
        public override void WalkForward(Action onFinish)
        {
            // Steps 0.15 sideways and 0.15 in z from _basePosition over 0.1 s: +x when mirrored,
            // −x otherwise. onFinish runs when that tween completes.
            float position_x = (_unitMovieClip.reverse) ? 0.15f : -0.15f;

            GoTween twn = _unitMovieClip.transform.parent.localPositionTo(0.1f, new Vector3(_basePosition.x + position_x,
                                                                                          _basePosition.y,
                                                                                          _basePosition.z + 0.15f));

            twn.setOnCompleteHandler((tween) =>
            {
                onFinish();
            });
        }

        /// <summary>
        /// 攻撃
        /// </summary>
        /// <param name="onAttackBackFinish"></param>
        protected  override void Attack(Action onAttackBackFinish)
        {
            // Plays the attack once, then returns to the walk loop and tweens home;
            // onAttackBackFinish fires only after that return tween ends.
            _unitMovieClip.GotoAndPlay(attackMotion, false, 1.0f, () =>
                                                                    {
                                                                        _unitMovieClip.GotoAndPlay(walkMotion, true, 1.0f);
                                                                        AttackBack(onAttackBackFinish);
                                                                    });
        }

        /// <summary>
        /// 魔法
        /// </summary>
        /// <param name="onFinish"></param>
        public override void Magic(Action onFinish)
        {
            // Unlike Attack there is no return tween: onFinish runs as soon as the magic motion
            // ends.
            _unitMovieClip.GotoAndPlay(magicMotion, false, 1.0f, () =>
                                                                   {
                                                                       _unitMovieClip.GotoAndPlay(walkMotion, true, 1.0f);
                                                                       onFinish();
                                                                   });
        }

        /// <summary>
        /// アビリティ
        /// </summary>
        /// <param name="onAttackBackFinish"></param>
        public override void Ability(Action onAttackBackFinish)
        {
            // Same sequence as Attack, using the attack motion.
            _unitMovieClip.GotoAndPlay(attackMotion, false, 1.0f, () =>
                                                                    {
                                                                        _unitMovieClip.GotoAndPlay(walkMotion, true, 1.0f);
                                                                        AttackBack(onAttackBackFinish);
                                                                    });
        }

        /// <summary>
        /// 攻撃ポジションから定位置に戻る
        /// </summary>
        /// <param name="onFinish"></param>
        protected override void AttackBack(Action onFinish)
        {
            // The 0.1 s tween back to _basePosition and the walk loop start together; only
            // onFinish waits for the tween.
            GoTween twn = _unitMovieClip.transform.parent.localPositionTo(0.1f, _basePosition);
            twn.setOnCompleteHandler((tween) =>
            {
                onFinish();
            });

            _unitMovieClip.GotoAndPlay(walkMotion, true, 1.0f);
        }

        public override void Jump()
        {
            // Flags an action inquiry, which Action clears again.
            _unitVO.action_inquiry = true;
            Transform parent = _unitMovieClip.transform.parent;

            // ジャンプのチェイン
            GoTweenChain chain = new GoTweenChain();

            // The chain is a 0.1 s rise to +2 y/+1 z, then a 0.1 s drop to +2 z that switches to
            // the down motion on landing, then a 0.25 s pause. Last comes a 0.2 s launch to +10
            // y/+0.5 z, which replays magic and spawns the jump effect as it begins. The unit
            // stays up there when the chain ends, until CancelJump or AttackBack tweens it back.
            _unitMovieClip.GotoAndPlay(magicMotion, false, 10f);

            // ジャンプ上昇
            GoTween jump_first = parent.localPositionTo(0.1f, _basePosition + new Vector3(0, 2f, 1f));
            jump_first.easeType = GoEaseType.CubicOut;

            // ジャンプ落下
            GoTween jump_end_first = parent.localPositionTo(0.1f, _basePosition + new Vector3(0, 0f, 2f));
            jump_end_first.easeType = GoEaseType.CubicIn;
            jump_end_first.setOnCompleteHandler((t) =>
                                                {
                                                    _unitMovieClip.GotoAndPlay(downMotion, false, 10f);
                                                });
            
            GoTween jump_second = parent.localPositionTo(0.2f, _basePosition + new Vector3(0, 10f, 0.5f));
            jump_second.setOnBeginHandler((t) =>
                                         {
                                             _unitMovieClip.GotoAndPlay(magicMotion, false, 10f);
                                             CreateJumpEffect();
                                         });
            jump_second.easeType = GoEaseType.QuintOut;

            chain.append(jump_first);
            chain.append(jump_end_first);
            chain.appendDelay(0.25f);
            chain.append(jump_second);
            chain.play();
            // The chain destroys itself when it finishes.
            chain.setOnCompleteHandler((t) => { t.destroy(); });
        }

        /// <summary>
        /// Tweens the parent straight back to _basePosition over 0.2 s and switches to MODE.LOOP at
        /// once; the tween destroys itself when done.
        /// </summary>
        public override void CancelJump()
        {
            Transform parent = _unitMovieClip.transform.parent;

            GoTween jump_second = parent.localPositionTo(0.2f, _basePosition);
            jump_second.easeType = GoEaseType.QuintOut;

            SetMode(MODE.LOOP);

            jump_second.setOnCompleteHandler((t) => { t.destroy(); });
            jump_second.play();
        }

        private void CreateJumpEffect()
        {
            // The effect is parented to the manager, not this unit, so it stays where it spawned
            // while the unit moves.
            GameObject effect = Object.Instantiate(_battleUnitManager.effectPrefabAsset.jumpPrefab) as GameObject;
            effect.transform.SetParent(_battleUnitManager.transform, false);
            effect.transform.position = transform.position;
        }

        /// <summary>
        /// ウィンモーション
        /// </summary>
        /// <param name="onFinish">モーション終了時に呼ばれるメソッド</param>
        public override void WinMotion(Action onFinish)
        {
            // For the player character GetMotionName appends job_kind, so job_kind 2 plays
            // win_f_2; other units play win_f.
            _unitMovieClip.GotoAndPlay(GetMotionName("win_f"), false, 1.0f, onFinish);
        }

        private string GetMotionName(string a_preStr)
        {
            if (_unitVO.player_unit_flg) return a_preStr + "_" + _unitVO.job_kind;
            return a_preStr;
        }

        public override void BuffNotify(Info.Buff a_info)
        {
            base.BuffNotify(a_info);

            // Forwards to the buff frame subscribed in OnInit; nothing is forwarded before info
            // exists.
            if (info != null && info.OnBuffNotify != null) info.OnBuffNotify(a_info);
        }

        /// <summary>
        /// バトルポジションフォーメーションを編成する
        /// </summary>
        /// <param name="partyOrder">0:OwnBattleUnit 1:PartnerBattleUnit 2:FriendBattleUnit</param>
        /// <param name="partyUnitIndex"></param>
        /// <param name="mainPartyNumIsOne">メインパーティのメンバーが一人の時は中央に配置する</param>
        public void SetInitPosAndScale(int partyOrder,int partyUnitIndex, bool mainPartyNumIsOne = false)
        {
            // Slot index is partyOrder * 3 + partyUnitIndex, so partner party 1, second member 1
            // gives slot 4. A lone own-party member is moved to the middle slot 1, while its scale
            // still comes from the original index; all own slots share 3.5.
            int index = partyOrder * 3 + partyUnitIndex;
            var basePosition = _unitPositions[index];

            if (mainPartyNumIsOne && partyOrder == 0)
            {
                basePosition = _unitPositions[partyOrder * 3 + 1];
            }

            _basePosition = new Vector3(basePosition.x, basePosition.y, basePosition.z);
            transform.parent.localPosition = _basePosition;
            transform.parent.localScale = Vector3.one * _unitScales[index];

            _partyOrder = partyOrder;
            // Damage numbers pop relative to the same home position.
            _popNumEmitter.SetBasePosAndScale(_basePosition);
        }

        public override bool IsNearDeath()
        {
            // Below 30% of max counts, e.g. 179/600 ≈ 0.298 is near death but 180/600 = 0.3 is
            // not; this reads real_hp, not battle_real_hp.
            var nearDeath = (float)_unitVO.real_hp / (float)_unitVO.max_hp;
            return nearDeath < 0.3f;
        }

        /// <summary>
        /// Stone, frozen and sleep all hold the down motion in MODE.STONE_LOOP and differ only in
        /// material. Each Stop method returns to MODE.LOOP, the walk loop and the default material.
        /// </summary>
        protected override void StartStone()
        {
            _unitMovieClip.GotoAndPlay(downMotion, false);
            _unitMovieClip.SetStoneMaterial();
            SetMode(MODE.STONE_LOOP);
        }

        /// <summary>
        /// 石化解除前処理
        /// </summary>
        protected override void StopStone()
        {
            SetMode(MODE.LOOP);
            _unitMovieClip.GotoAndPlay(walkMotion, true, 1.0f);
            _unitMovieClip.SetDefaultMaterial();
        }

        protected override void StartFrozen()
        {
            _unitMovieClip.GotoAndPlay(downMotion, false);
            _unitMovieClip.SetFrozenMaterial();
            SetMode(MODE.STONE_LOOP);
        }

        protected override void StopFrozen()
        {
            SetMode(MODE.LOOP);
            _unitMovieClip.GotoAndPlay(walkMotion, true, 1.0f);
            _unitMovieClip.SetDefaultMaterial();
        }

        protected override void StartSleep()
        {
            // Resets to the default material before the down pose, so sleep carries no stone or
            // frozen tint.
            _unitMovieClip.SetDefaultMaterial();
            _unitMovieClip.GotoAndPlay(downMotion, false);
            SetMode(MODE.STONE_LOOP);
        }

        protected override void StopSleep()
        {
            SetMode(MODE.LOOP);
            _unitMovieClip.GotoAndPlay(walkMotion, true, 1.0f);
            _unitMovieClip.SetDefaultMaterial();
        }

        /// <summary>
        /// 死亡演出（半透明化する）
        /// </summary>
        protected override void DeadFadeOut(Action callback)
        {
            // Clears buff icons, hides any OwnPartyEffect and stops damage tinting, then fades the
            // mesh from opaque to half alpha over 2 s. When the fade completes, the down motion
            // plays, callback runs and the tween is destroyed.
            UnityEngine.Debug.unityLogger.LogWarning("Warning", "[PlayerBattleUnit.DeadFadeOut]" + unitVOBase.name);
            _buffFrame.Clear(true);
            var script = _parentGO.GetComponent<OwnPartyEffect>();
            if(script != null)
            {
                script.Hide();
            }

            _damageColorEffect.ResetColor();
            _damageColorEffect.enabled = false;

            GoTweenConfig config = new GoTweenConfig();
            config.setEaseType(GoEaseType.Linear);

            config.materialColor(new Color(1f, 1f, 1f, 0.5f), "_Color");
            config.onComplete((tween) =>
            {
                _unitMovieClip.GotoAndPlay(downMotion, false, 1.0f, () =>
                {
                    return;
                });
                if (callback != null)
                {
                    callback();
                }
                DestroyDeadTween();
            });

            var _meshRenderer = GetComponent<MeshRenderer>();
            // Forced to full opacity so the fade always starts at alpha 1, even after an earlier
            // partial fade.
            _meshRenderer.material.color = new Color(1f, 1f, 1f, 1f);

            _deadTween = Go.to(_meshRenderer.material, 2, config);
        }
        
        //復活
        public override void Reraise(int real_hp)
        {
            // Stops any running death fade first, so its completion can't replay the down motion
            // after the revival.
            DestroyDeadTween();
            base.Reraise(real_hp);
            var _meshRenderer = GetComponent<MeshRenderer>();
            _meshRenderer.material.color = new Color(1f, 1f, 1f, 1f);
            _unitMovieClip.GotoAndPlay(walkMotion, true, 1.0f);
            var script = _parentGO.GetComponent<OwnPartyEffect>();
            if (script != null)
            {
                script.Show();
            }

            // real_hp is set last, after the base revival has run.
            _unitVO.real_hp = real_hp;
        }

        #region 登場時の処理

        public void PlayStartMotion()
        {
            InSet();
        }

        public void InSet()
        {
            Debug.unityLogger.Log("[PlayerBattleUnit.InSet] playerName:" + _unitVO.player_name + " name:" + _unitVO.name);
            gameObject.SetActive(true);
            // Living units enter battle and play the start motion once before looping the walk.
            // Dead units are shown in the down pose at half alpha, the same look DeadFadeOut ends
            // on.
            if (unitVO.alive)
            {
                SetInBattle();
                _unitMovieClip.GotoAndPlay(startMotion, false, 1.0f, () => { _unitMovieClip.GotoAndPlay(walkMotion, true, 1.0f); });
            }
            else
            {
                _unitMovieClip.GotoAndPlay(downMotion, false, 1.0f);
                _unitMovieClip.GetComponent<MeshRenderer>().material.color = new Color(1f, 1f, 1f, 0.5f);
            }
        }

        public void OutSet()
        {
            Debug.unityLogger.Log("[PlayerBattleUnit.OutSet] playerName:" + _unitVO.player_name + " name:" + _unitVO.name);

            // Squashes the clip to zero width (x 0, y 2) while fading to transparent grey over 0.4
            // s with BackIn easing. On completion it restores scale and colour before
            // deactivating, so the next InSet starts from a normal look.
            GoTweenConfig config = new GoTweenConfig();
            config.setEaseType(GoEaseType.BackIn);
            config.scale(new Vector3(0.0f, 2.0f, 1.0f));
            config.materialColor(new Color(0.5f, 0.5f, 0.5f, 0.0f), "_Color");
            config.onComplete((tween) =>
                              {
                                  _unitMovieClip.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                                  _unitMovieClip.GetComponent<Renderer>().material.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                                  gameObject.SetActive(false);
                              });
            Go.to(_unitMovieClip.transform, 0.4f, config);
        }

        public void KnockbackSet(){
            Debug.unityLogger.Log("PlayerBattleUnit.KnockBackSet playerName:" + _unitVO.player_name + "name:" + _unitVO.name);
            // Hides at once, without OutSet's animation.
            gameObject.SetActive(false);
        }

        #endregion

        protected override void SyncRealHpWithBattleRealHp()
        {
            // Unlike SyncUnit, which only raises real_hp, this copies battle_real_hp either way
            // and then notifies listeners.
            _unitVO.real_hp = _unitVO.battle_real_hp;
            if (onSyncUnit != null) onSyncUnit();
        }

        #region キャラは真正面向いているものとする
        private bool isShowFrontChip()
        {
            // Chooses the _f or _b motion labels by world z ≥ 5, checked on each read.
            return transform.position.z >= 5f;
        }
        #endregion

    
        private void DestroyDeadTween()
        {
            // Does nothing when no fade is stored; nulling the field lets both Reraise and the
            // fade's own completion call this.
            if (_deadTween == null) return;

            _deadTween.destroy();
            _deadTween = null;
        }
    }
}
