/*
 * Base component for a battle unit that shows server-driven actions, status effects and damage
 * numbers. Outside callers feed it through Action, SyncUnit and BuffNotify and call onEnterFrame
 * each frame. onEnterFrame advances a private mode field one step per call, walking, attacking or
 * casting and reporting hits to the BattleUnitManager. Buff kinds are kept in buffList, copied
 * into the unitVOBase flags by BuffCheck, and drive color effects and material swaps. Subclasses
 * fill in the hooks for motions, walking, stone, frozen, sleep and death fades.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.SwfMovieClip;
using Jalriren.Util;
using Jalriren.VO;
using Jalriren.Battle.BattleInfo;

namespace Jalriren.Battle.Unit
{
	[RequireComponent(typeof(PopNumEmitter))]
	public abstract class BattleUnitBase : MonoBehaviour
	{
		#region 定数
		
		/// <summary>
		/// Sort orders for the unit's render layers, ascending from the canvas up to the second
		/// target cursor; SORT_ORDER_MAX is one above the highest.
		/// </summary>
		public const int SORT_ORDER_BATTLE_UNIT_CANVAS = 1;
		public const int SORT_ORDER_CHARA_MOVIE_CLIP = 2;
		public const int SORT_ORDER_EFFECT_MOVIE_CLIP = 3;
		public const int SORT_ORDER_TARGET_CURSOR_1 = 4;
		public const int SORT_ORDER_TARGET_CURSOR_2 = 5;
		public const int SORT_ORDER_MAX = 6;
			
		#endregion
		
		#region プロパティ
		
		/// <summary>
		/// States read by onEnterFrame. Each *_WAIT and *_LOOP state either waits for a callback to
		/// set the next state or polls CheckDead.
		/// </summary>
		protected enum MODE: int
		{
			NONE = 0,
			LOOP,
			BATTLE_IN,
			BATTLE_IN_WAIT,
			BATTLE_START,
			BATTLE_START_WAIT,
			ATTACK_WALK,
			ATTACK,
			ATTACK_LOOP,
			WALK_FORWARD,
			ABILITY_WALK,
			ABILITY,
			ABILITY_LOOP,
			MAGIC,
			MAGIC_LOOP,
			BATTLE_DEAD,
			BATTLE_DEAD_WAIT,
			BATTLE_DEAD_END,
			BATTLE_WIN,
			BATTLE_WIN_WAIT,
			BATTLE_OUT,
			BATTLE_OUT_WAIT,
			BATTLE_KNOCKBACK,
			BATTLE_KNOCKBACK_WAIT,
			JUMP,
			JUMP_LOOP,
			STONE_LOOP,
			FINISH,
		};
		
		private MODE mode;
		public string GetModeName(){return mode.ToString();}
		protected void SetMode(MODE a_mode){mode = a_mode;}
		
		protected UnitMovieClip _unitMovieClip;
		
		/// <summary>
		/// Copied from the last Action; when true, Action removes any stance effect left by
		/// StancePrepare.
		/// </summary>
		private bool _stance; 
		
		protected string _abilityName;
		protected int _abilityKind;
		
		/// <summary>
		/// Targets of the current action, filled by Action and handed to AttackTargets; SetInBattle
		/// clears it.
		/// </summary>
		private List<BattleTargetVO> _battleTargets = new List<BattleTargetVO>();
		
		/// <summary>
		/// Returns the player VO name, the enemy VO name, or the GameObject name when the unit is
		/// neither subclass.
		/// </summary>
		public string GetUnitName()
		{
			if( this is PlayerBattleUnit ){
				var playerBattleUnit = (PlayerBattleUnit)this;
				return playerBattleUnit.unitVO.name;
			}
			if( this is EnemyBattleUnit ){
				var enemyBattleUnit = (EnemyBattleUnit)this;
				return enemyBattleUnit.enemyUnitVO.name;
			}
			return name;
		}

		public UnitVOBase unitVOBase {get; protected set;}
		
		protected GameObject _parentGO;
		
		protected BattleUnitManager _battleUnitManager;
		protected BattleSkillWord _battleSkillWord;
			
		protected PopNumEmitter _popNumEmitter;
		protected DamageColorEffect _damageColorEffect;

		protected Image _hpGauge;
		protected Image _mpGauge;
		private Material _nearDeathMaterial;
		
		protected GameObject _targetCursorGO;
		
		protected Image _highHateIcon;
		
		protected bool _useUICanvasSkillWord;
		
		protected List<int> _buffList;
		/// <summary>
		/// Created on first read, so the getter never returns null unless the setter stored null.
		/// StartBuff keeps entries unique.
		/// </summary>
		public List<int> buffList
		{
			get {
				if( _buffList == null ){
					_buffList = new List<int>();
				}
				return _buffList;
			}
			set {
				_buffList = value;
			}
		}
		
		protected bool _self;
		
		/// <summary>
		/// Highest unixTime accepted by ValiantSyncUnit; starts at 0.
		/// </summary>
		private double latestSyncUnixTime;

		#endregion
		
		#region メソッド
		
		protected virtual void Awake()
		{
			// Requires a HpGauge child holding a GaugeImage with an Image component.
			_hpGauge = transform.FindDeep ("HpGauge").FindDeep("GaugeImage").GetComponent<Image>() ;
		}

		/// <summary>
		/// In the shown code _popNumEmitter is assigned only here, so call this before any
		/// SetDamageNum, SetDamageNums or SetRecovery* call.
		/// </summary>
		public void InitPopNumEmmiter()
		{
			_popNumEmitter = GetComponent<PopNumEmitter>();
		}
			
		// Use this for initialization
		protected virtual void Start ()
		{
		}
		
		// Update is called once per frame
		protected virtual void Update ()
		{
		}
		
		/// <summary>
		/// Disposes the emitter and destroys any looping stance effect. The caller must invoke it;
		/// Unity does not.
		/// </summary>
		public virtual void Destructor()
		{
			PopNumEmitter popNumEmitter = GetComponent<PopNumEmitter>();
			if( popNumEmitter != null ){
				popNumEmitter.Dispose();
			}

			if (_stanceEffect != null) {
				DeleteStanceEffect ();
			}
		}
		
		public virtual void OnMotionFinish()
		{
			SetMode(MODE.LOOP);
		}
		
		
		/// <summary>
		/// Records an action for onEnterFrame to play. "attack" starts at ATTACK_WALK; "ability"
		/// starts at MAGIC when magic_flg is set, else ABILITY_WALK. Other actions leave the mode
		/// unchanged.
		/// </summary>
		public virtual void Action( ActionInfo a_info, bool a_after_battle_recover )
		{
			switch( a_info.action.action )
			{
				case "attack":
					SetMode(MODE.ATTACK_WALK);
					break;
				case "ability":
					if(a_info.action.magic_flg){
						SetMode(MODE.MAGIC);
					}
					else{
						SetMode(MODE.ABILITY_WALK);
					}
					break;
			}
			
			// Targets from an action that was not played are dropped with a warning, so hits are
			// never sent twice.
			if( _battleTargets.Count > 0 )
			{
				Debug.unityLogger.LogWarning("Warning", "[BattleUnitBase.Action] " + unitVOBase.name + " _battleTargets.Count > 0");
				_battleTargets.Clear();
			}

			foreach( var target in a_info.targets )
			{
				var battleTargetVO = new BattleTargetVO(target, string.Empty, string.Empty, a_after_battle_recover);
				_battleTargets.Add( battleTargetVO );
			}
			
			_stance = a_info.action.stance;
			
			if (_stance) {
				DeleteStanceEffect ();
			}

			_abilityName = a_info.action.name;
			_abilityKind = a_info.action.ability_kind;
			
			ActionDebugPrint( a_info );
		}
		
		/// <summary>
		/// Logs one line per target. It stops at the first target the manager cannot resolve, so
		/// later targets are not logged.
		/// </summary>
		private void ActionDebugPrint(ActionInfo a_info)
		{
			foreach( var battleTargetVO in _battleTargets )
			{
				var targetUnit = _battleUnitManager.GetBattleUnit( battleTargetVO.unit_type, battleTargetVO.battle_index );
				if( targetUnit == null ){
					return;
				}
				
				string a_unitName = unitVOBase.name + "(battle_index:" + unitVOBase.battle_index + ")";
				string a_targetName = targetUnit.unitVOBase.name + "(battle_index:" + targetUnit.unitVOBase.battle_index + ")";
				string actionStr;
				switch( a_info.action.action ) {
					case "attack":
						actionStr = string.Empty;
						battleTargetVO.hp_value.ForEach( i=> {actionStr = actionStr + i.ToString() + " ";} );
						actionStr += "ダメージ";
						break;
					case "item":
						actionStr = a_info.action.name + "使用";
						break;
					case "ability":
						actionStr = a_info.action.name + "発動";
						break;
					default:
						actionStr = string.Empty;
						break;
				}
				Debug.unityLogger.Log( a_unitName + "が" + a_targetName + "に" + actionStr );
			}
		}
		
		/// <summary>
		/// Ignores snapshots older than the last one accepted. Otherwise it replays each buff
		/// through BuffNotify and derives alive from battle_real_hp, e.g. 0 gives false, which
		/// CheckDead turns into BATTLE_DEAD.
		/// </summary>
		public virtual void SyncUnit( BattleInfo.Unit a_unit, bool a_fromSync = true )
		{
			if( ValiantSyncUnit(a_unit.unixTime) ){
				return;
			}
			if( a_unit.buffs != null ){
				foreach( Buff buff in a_unit.buffs ){
					BuffNotify( buff );
				}
			}
			unitVOBase.alive = (unitVOBase.battle_real_hp > 0);
		}
		
		/// <summary>
		/// Returns true for a stale snapshot. With latestSyncUnixTime at 100, time 99 is rejected,
		/// while 100 or 101 is accepted and stored.
		/// </summary>
		protected bool ValiantSyncUnit(double unixTime)
		{
			if( latestSyncUnixTime > unixTime ){
				return true;
			}
			latestSyncUnixTime = unixTime;
			return false;
		}
		
		protected abstract void SyncRealHpWithBattleRealHp();

		/// <summary>
		/// Flags are refreshed only after Start/EndBuff, so inside those methods the
		/// hasFrozen/hasStun/hasSleep checks still show the state before this notification.
		/// </summary>
		public virtual void BuffNotify( Buff a_info )
		{
			if( a_info.start ){
				StartBuff( a_info );
			}
			else{
				EndBuff( a_info );
			}
			
			BuffCheck();
		}
		
		/// <summary>
		/// With 2051 already active, a start of kind 14 adds 14 to buffList, but hasFrozen is still
		/// true, so StartStone is skipped.
		/// </summary>
		private void StartBuff( Buff a_info )
		{
			if( buffList.Contains( a_info.ability_kind ) == false ){
				buffList.Add( a_info.ability_kind );
			}
			
			switch( a_info.ability_kind ){
				case 12:
					if( _damageColorEffect != null ){
						_damageColorEffect.StartPoison();
					}
					break;
					
				case 2050:
					if( _damageColorEffect != null ){
						_damageColorEffect.StartBurn();
					}
					break;
				
				case 14:
					if( unitVOBase.hasFrozen==false && unitVOBase.hasStun==false && unitVOBase.hasSleep==false ){
						StartStone();
					}
					break;
					
				case 2051:
					if( unitVOBase.hasFrozen==false && unitVOBase.hasStun==false && unitVOBase.hasSleep==false ){
						StartFrozen();
					}
					break;
					
				// These three kinds notify the panel manager. The switch hook runs only when a
				// positive switch_shikihime_code comes with the buff.
				case 2077:
				case 2078:
				case 2005:
					_battleUnitManager.uiManager.panelManager.OnStartSwitchBuff(a_info);
					if( a_info.switch_shikihime_code > 0 )
					{
						ActionSwitchShikihimeStart( a_info.switch_shikihime_code );
					}
					break;

				case 2088:
					if( unitVOBase.hasFrozen == false && unitVOBase.hasStun == false && unitVOBase.hasSleep == false ){
						StartSleep();
					}
					break;
					
				// Enters JUMP once; repeat notifications while in JUMP or JUMP_LOOP do not restart
				// it.
				case 37:
					if( mode != MODE.JUMP && mode != MODE.JUMP_LOOP ){
						SetMode( MODE.JUMP );
					}
					break;
			}
		}
		
		protected virtual void ActionSwitchShikihimeStart(int shikihime_code)
		{
			
		}
		
		protected virtual void ActionSwitchShikihimeEnd()
		{
			
		}
		
		/// <summary>
		/// When one of 14, 2051 or 2088 ends while another is still listed, the remaining one's
		/// material is applied instead of the stop hook. When none is left, the stop hook runs and
		/// a listed poison (12) or, failing that, burn (2050) color effect is restarted.
		/// </summary>
		private void EndBuff( Buff a_info )
		{
			if( buffList.Contains( a_info.ability_kind ) == true ){
				buffList.Remove( a_info.ability_kind );
			}
			
			switch( a_info.ability_kind ){
				case 12:
					if( _damageColorEffect != null ){
						_damageColorEffect.StopPoison();
					}
					break;
					
				case 2050:
					if( _damageColorEffect != null ){
						_damageColorEffect.StopBurn();
					}
					break;
				
				case 14:
					if( buffList.Contains( 2051 ) ){
						_unitMovieClip.SetFrozenMaterial();
					}
					else if( buffList.Contains( 2088 ) ){
						_unitMovieClip.SetSleepMaterial();
					}
					else{
						StopStone();
						if( buffList.Contains( 12 ) ){
							if( _damageColorEffect != null ){
								_damageColorEffect.StartPoison();
							}
						} else if( buffList.Contains( 2050 ) ){
							if( _damageColorEffect != null ){
								_damageColorEffect.StartBurn();
							}
						}
					}
					break;
					
				case 2051:
					if( buffList.Contains( 14 ) ){
						_unitMovieClip.SetStoneMaterial();
					}
					else if( buffList.Contains( 2088 ) ){
						_unitMovieClip.SetSleepMaterial();
					}
					else{
						StopFrozen();
						if( buffList.Contains( 12 ) ){
							if( _damageColorEffect != null ){
								_damageColorEffect.StartPoison();
							}
						} else if( buffList.Contains( 2050 ) ){
							if( _damageColorEffect != null ){
								_damageColorEffect.StartBurn();
							}
						}
					}
					break;
					
				case 2077:
				case 2078:
				case 2005:
					_battleUnitManager.uiManager.panelManager.OnEndSwitchBuff(a_info);
					ActionSwitchShikihimeEnd();
					break;

				case 2088:
					if( buffList.Contains( 14 ) ){
						_unitMovieClip.SetStoneMaterial();
					}
					else if( buffList.Contains( 2051 ) ){
						_unitMovieClip.SetFrozenMaterial();
					}
					else{
						StopSleep();
						if( buffList.Contains( 12 ) ){
							if( _damageColorEffect != null ){
								_damageColorEffect.StartPoison();
							}
						} else if( buffList.Contains( 2050 ) ){
							if( _damageColorEffect != null ){
								_damageColorEffect.StartBurn();
							}
						}
					}
					break;
			}
		}

		protected virtual void StartStone()
		{
		}
		
		protected virtual void StopStone()
		{
		}
		
		protected virtual void StartFrozen()
		{
		}
		
		protected virtual void StopFrozen()
		{
		}
		
		protected virtual void StartSleep()
		{
		}
		
		protected virtual void StopSleep()
		{
		}
		
		/// <summary>
		/// Rewrites every has* flag from buffList, so a flag is true exactly when its kind is
		/// listed.
		/// </summary>
		public virtual void BuffCheck()
		{
			Stink();
			Stun();
			Sleep();
			Berserker();
			Poison();
			Silence();
			Bind();
			Frozen();
			Burn();
			Wind();
		}
		
		public bool HasBuff( int a_buff )
		{
			return (buffList.Contains( a_buff ));
		}
		
		private void Stink()
		{
			if( HasBuff( 15 )==true ){
				unitVOBase.hasStink = true;
			} else {
				unitVOBase.hasStink = false;
			}
		}
		
		private void Stun()
		{
			if( HasBuff( 14 )==true ){
				unitVOBase.hasStun = true;
			} else {
				unitVOBase.hasStun = false;
			}
		}
		
		private void Frozen()
		{
			if( HasBuff( 2051 )==true ){
				unitVOBase.hasFrozen = true;
			} else {
				unitVOBase.hasFrozen = false;
			}
		}
		
		private void Sleep()
		{
			if( HasBuff( 2088 )==true ){
				unitVOBase.hasSleep = true;
			} else {
				unitVOBase.hasSleep = false;
			}
		}
		
		private void Berserker()
		{
			if( HasBuff( 17 )==true ){
				unitVOBase.hasBerserker = true;
			} else {
				unitVOBase.hasBerserker = false;
			}
		}
		
		private void Poison()
		{
			if( HasBuff( 12 )==true ){
				unitVOBase.hasPoison = true;
			} else {
				unitVOBase.hasPoison = false;
			}
		}
		
		private void Burn()
		{
			if( HasBuff( 2050 )==true ){
				unitVOBase.hasBurn = true;
			} else {
				unitVOBase.hasBurn = false;
			}
		}
		
		private void Wind()
		{
			if( HasBuff( 2052 )==true ){
				unitVOBase.hasWind = true;
			} else {
				unitVOBase.hasWind = false;
			}
		}
		
		private void Silence()
		{
			if( HasBuff( 18 )==true ){
				unitVOBase.hasSilence = true;
			} else {
				unitVOBase.hasSilence = false;
			}
		}
		
		private void Bind()
		{
			if( HasBuff( 23 )==true ){
				unitVOBase.hasBind = true;
			} else {
				unitVOBase.hasBind = false;
			}
		}

		/// <summary>
		/// Attaches the looping stance effect and shows the stance name, on the UI canvas or on the
		/// unit's skill word depending on _useUICanvasSkillWord.
		/// </summary>
		public void StancePrepare( StancePrepareInfo a_info )
		{
			var effect = AddStanceEffect ();
			if( _useUICanvasSkillWord ){
				_battleUnitManager.uiManager.ShowSkillWord(a_info.name, 0, effect);
			}
			else {
				_battleSkillWord.ShowAndFadeOut(a_info.name, 0, effect, false);
			}
			Utils.Log("[BattleUnitChar.StancePrepare] name:" + a_info.name, Utils.LogLevel.INFO, false );
		}

		/// <summary>
		/// Plays an effect once, then clears and destroys its object in the completion callback.
		/// Nothing happens when AddEffect returns null.
		/// </summary>
		public virtual void SetEffect( string a_name )
		{
            GameObject go = AddEffect( a_name, 0 );
			if (go == null) {
				return;
			}
			var mc = go.GetComponent<EffectMovieClip> ();
			mc.GotoAndPlay (EffectMovieClip.MotionLabel, false, 1.0f, () => {
				mc.Clear ();
				Destroy (go);
			});
		}

		/// <summary>
		/// Looks the effect up in the current battle's effects. A missing non-empty name is
		/// registered with effects.Add and null is returned, so the first request for a name shows
		/// nothing. On success a quad child carries an EffectMovieClip, doubled in scale for
		/// enemies.
		/// </summary>
		protected GameObject AddEffect( string a_name, int a_party_index )
		{
			BattleEffects effects = App.core.currentBattle.effects;
			var effect = effects.Find( a_name );
			
			if( effect == null ){
				if( a_name.Length > 0 ){
					effects.Add( a_name );
				} else {
					Debug.unityLogger.LogWarning("Warning", "0 Length Effect Name!");
				}
				return null;
			}
			
			var go = GameObject.CreatePrimitive(PrimitiveType.Quad);
			go.name = "Effect_" + a_name;
			go.transform.SetParent( transform, false );
			var mc = go.AddComponent<EffectMovieClip>();
			mc.Initialize( effect, a_party_index );
			if (this is EnemyBattleUnit) {
				mc.transform.localScale *= 2.0f;
			}

			return go;
		}

		/// <summary>
		/// The one stance effect this unit tracks; AddStanceEffect replaces it and
		/// DeleteStanceEffect clears it.
		/// </summary>
		private EffectMovieClip _stanceEffect;
		
		/// <summary>
		/// The old stance effect is removed only when the new one was created, so a failed lookup
		/// keeps the current one. Returns null in that case.
		/// </summary>
		public GameObject AddStanceEffect()
		{
			GameObject effect = AddEffect ("00_enemystance", 0);
			if (effect != null) {
				DeleteStanceEffect ();
				_stanceEffect = effect.GetComponent<EffectMovieClip> ();
				_stanceEffect.GotoAndPlay (EffectMovieClip.MotionLabel, true, 1.0f, null);
			}
			
			return effect;
		}
		
		public void DeleteStanceEffect()
		{
			if (_stanceEffect != null) {
				_stanceEffect.Stop ();
				_stanceEffect.Clear ();
				Destroy (_stanceEffect.gameObject);
				_stanceEffect = null;
			}
		}

		/// <summary>
		/// Forwards to the color effect, to a BattleUnit on the parent transform and to a
		/// LargeEnemyBattleUnit on this object. The parent transform must exist.
		/// </summary>
		public virtual void StartMask()
		{
			if( _damageColorEffect != null ){
				_damageColorEffect.StartMask();
			}
			var battleUnit = transform.parent.GetComponent<BattleUnit>();
			if( battleUnit != null ){
				battleUnit.StartMask();
			}
			var largeEnemyBattleUnit = GetComponent<LargeEnemyBattleUnit>();
			if( largeEnemyBattleUnit != null ){
				largeEnemyBattleUnit.StartMask();
			}
		}
		
		public virtual void StopMask()
		{
			if( _damageColorEffect != null ){
				_damageColorEffect.StopMask();
			}
			var battleUnit = transform.parent.GetComponent<BattleUnit>();
			if( battleUnit != null ){
				battleUnit.StopMask();
			}
			var largeEnemyBattleUnit = GetComponent<LargeEnemyBattleUnit>();
			if( largeEnemyBattleUnit != null ){
				largeEnemyBattleUnit.StopMask();
			}
		}
		
		public virtual void StartShake()
		{
		}
		
		/// <summary>
		/// Does nothing until the movie clip is ready. Kind 12 pops a poison number; any other kind
		/// pops one damage value through a coroutine. The critical sound plays for critical,
		/// double, counter or cover.
		/// </summary>
		public void SetDamageNum( int a_value, string a_fromName, string a_toName, int a_ability_kind, bool a_player, 
		                         int a_comboCnt, int a_comboIndex, bool a_critical, bool a_double, bool a_couter, bool a_cover, bool a_self, bool a_dot, bool a_mpDamage )
		{
			if( ReadyCheck() == false ){
				return;
			}
			
			if( a_ability_kind == 12 ){
				_popNumEmitter.PopPoison( a_value, a_player );
			}
			else{
				var valueList = new List<int>();
				valueList.Add( a_value );
				StartCoroutine( _popNumEmitter.PopDamage( valueList, a_critical, a_double, a_couter, a_cover, a_player, a_self, a_mpDamage ) );
			}
			
			if( a_critical || a_double || a_couter || a_cover ){
				SoundManager.Instance.PlaySE("critical");
			}
		}
		
		/// <summary>
		/// Starts two damage pops, one for HP values and one for barrier values. Cover does not
		/// trigger the critical sound here, unlike SetDamageNum.
		/// </summary>
		public void SetDamageNums( string a_fromName, string a_toName, BattleTargetVO a_battleTargetVO, bool a_player, bool a_self )
		{
			if( ReadyCheck() == false ){
				return;
			}
			
			List<int> valueList = a_battleTargetVO.hp_value;
			StartCoroutine( _popNumEmitter.PopDamage( valueList, a_battleTargetVO.critical, a_battleTargetVO.double_flag, a_battleTargetVO.counter_flag, a_battleTargetVO.cover_flg, a_player, a_self, false ) );
			
			var barrier_valueList = a_battleTargetVO.barrier_hp_value;
			StartCoroutine( _popNumEmitter.PopDamage( barrier_valueList, a_battleTargetVO.critical, a_battleTargetVO.double_flag, a_battleTargetVO.counter_flag, a_battleTargetVO.cover_flg, a_player, a_self, false ) );
			
			if( a_battleTargetVO.critical || a_battleTargetVO.counter_flag || a_battleTargetVO.double_flag ){
				SoundManager.Instance.PlaySE("critical");
				Utils.Log("クリティカル！", Utils.LogLevel.INFO, false );
			}
		}
		
		public void SetRecoveryHpNum( int a_value, string a_fromName, string a_toName, int a_ability_kind, bool a_player )
		{
			if( ReadyCheck() == false ){
				return;
			}

			_popNumEmitter.PopRecoveryHP( a_value, a_player );
		}
		
		public void SetRecoveryMpNum( int a_value, string a_fromName, string a_toName, int a_ability_kind, bool a_player )
		{
			if( ReadyCheck() == false ){
				return;
			}
			
			_popNumEmitter.PopRecoveryMP( a_value, a_player );
		}
			
		public virtual bool IsNearDeath()
		{
			return false;
		}
		
		public virtual bool IsStartToWalk()
		{
			return false;
		}
		
		/// <summary>
		/// Going back to BATTLE_IN replays the entry steps, reaching LOOP after four onEnterFrame
		/// calls.
		/// </summary>
		public virtual void Reraise( int real_hp )
		{
			SetMode(MODE.BATTLE_IN);
		}
		
		/// <summary>
		/// Each default motion calls onFinish at once, so onEnterFrame's next-mode callback runs
		/// during the call.
		/// </summary>
		public virtual void WalkForward(System.Action onFinish)
		{
			onFinish();
		}

		protected virtual void Attack(System.Action onFinish)
		{
			onFinish();
		}

		protected virtual void AttackBack(System.Action onFinish)
		{
			onFinish();
		}

		public virtual void Magic(System.Action onFinish)
		{
			onFinish();
		}

		public virtual void Ability(System.Action onFinish)
		{
			onFinish();
		}

		public virtual void Jump()
		{
			
		}
		
		public virtual void CancelJump()
		{
			
		}
		
		public virtual void WinMotion(System.Action onFinish)
		{
			onFinish();
		}
		
		/// <summary>
		/// False when there is no movie clip or it reports not ready; every number pop checks this
		/// first.
		/// </summary>
		public bool ReadyCheck()
		{
			if( _unitMovieClip == null ){
				return false;
			}
			
			if( _unitMovieClip.IsReadyCheck() == false ){
				return false;
			}
			
			return true;
		}
		
		public void AutoRecoveryHPEffect()
		{
			SetEffect( "hp_auto_recovery" );
		}
		
		public void AutoRecoveryMPEffect()
		{
			SetEffect( "mp_auto_recovery" );
		}
		
		public void PlayMissEffect()
		{
		}

		/// <summary>
		/// Switches the HP gauge to or from the near-death material. Skipped when there is no color
		/// effect.
		/// </summary>
		public void PlusHPEffect()
		{
			if (_damageColorEffect == null) {
				return;
			}
			if( IsNearDeath() ){
				StartNearDeath();
			} else {
				StopNearDeath();
			}
		}

		/// <summary>
		/// The shake runs even without a color effect; the hit flash and near-death update need
		/// one.
		/// </summary>
		public void MinusHPEffect()
		{
            StartShake();
			if (_damageColorEffect == null) {
				return;
			}
			_damageColorEffect.StartHit();
			if( IsNearDeath() ){
				StartNearDeath();
			} else {
				StopNearDeath();
			}
		}
		
		public void PlusMPEffect()
		{
		}
		
		public void MinusMPEffect()
		{
		}
			
		public void SetTargetButtonDisable( bool a_disable )
		{
		}
		
		public void SetTargetButtonSelect( bool a_select )
		{
		}
		
		public void TargetButtonUpdate()
		{
		}
		
		/// <summary>
		/// Polled in LOOP and in the attack, magic and ability loop states; alive comes from
		/// SyncUnit.
		/// </summary>
		public void CheckDead()
		{
			if( unitVOBase.alive == false ){
				Debug.unityLogger.LogWarning( "Warning", "SetMode( MODE.BATTLE_DEAD unit.name:" + unitVOBase.name );
				SetMode(MODE.BATTLE_DEAD);
			}
		}
		
		protected virtual void DeadFadeOut( System.Action callback )
		{
		}
		
		/// <summary>
		/// A unit that never started (NONE) or has finished dying stays put; any other unit
		/// restores its default material and plays the win motion.
		/// </summary>
		public virtual void Won()
		{
			if( mode == MODE.NONE || mode == MODE.BATTLE_DEAD_END ) {
				return;
			}
			
			_unitMovieClip.SetDefaultMaterial();
			SetMode(MODE.BATTLE_WIN);
		}
		
		/// <summary>
		/// True in the idle and end states: NONE, LOOP, BATTLE_DEAD_END and FINISH.
		/// </summary>
		public virtual bool IsFinish()
		{
			switch (mode) {
				case MODE.NONE:
				case MODE.LOOP:
				case MODE.BATTLE_DEAD_END:
				case MODE.FINISH:
					return true;
			}
			return false;
		}
		
		public void PrepareToFinish()
		{
			if( mode == MODE.JUMP_LOOP ){
				CancelJump();
			}
		}
	
		/// <summary>
		/// HP display is synced every call, then the mode takes one step. From NONE it reaches LOOP
		/// on the fifth call: BATTLE_IN, BATTLE_IN_WAIT, BATTLE_START, BATTLE_START_WAIT, LOOP.
		/// </summary>
		public void onEnterFrame()
		{
			SyncRealHpWithBattleRealHp();
			
			switch( mode ){
				case MODE.NONE:
					SetMode( MODE.BATTLE_IN );
					break;
					
				case MODE.BATTLE_IN:
					SetMode( MODE.BATTLE_IN_WAIT );
					break;
					
				case MODE.BATTLE_IN_WAIT:
					SetMode( MODE.BATTLE_START );
					break;
			
				case MODE.BATTLE_START:
					SetMode( MODE.BATTLE_START_WAIT );
					break;
					
				case MODE.BATTLE_START_WAIT:
					SetMode(MODE.LOOP);
					break;
				
				case MODE.LOOP:
					CheckDead();
					
					break;
				
				case MODE.ATTACK_WALK:
					if( IsStartToWalk() == true ){
						// WALK_FORWARD is set before the call, so a callback that sets ATTACK,
						// even during the call, is not overwritten.
						SetMode( MODE.WALK_FORWARD );
						WalkForward( ()=>{
							SetMode( MODE.ATTACK );
						} );
					} else {
						SetMode( MODE.ATTACK );
					}
					break;
					
				case MODE.WALK_FORWARD:
					break;
					
				case MODE.ATTACK:
					// Hits go to the manager before the motion starts. ATTACK_LOOP is set after
					// Attack returns, so a LOOP set by the callback during the call is replaced by
					// ATTACK_LOOP.
					_battleUnitManager.AttackTargets( _battleTargets, _self );
					Attack( ()=>{
						SetMode( MODE.LOOP );
					} );
					SetMode( MODE.ATTACK_LOOP );
					break;
					
				case MODE.ATTACK_LOOP:
					CheckDead();
					break;
					
				case MODE.MAGIC:
					SetEffect("00_magic");
					// The skill name is shown only for a non-empty name. The UI canvas path passes
					// 0 instead of _abilityKind.
					if( _abilityName != string.Empty ){
						if( _useUICanvasSkillWord){
							_battleUnitManager.uiManager.ShowSkillWord(_abilityName, 0, null);
						}
						else {
							_battleSkillWord.ShowAndFadeOut(_abilityName, _abilityKind, null, false);
						}
					}
					_battleUnitManager.AttackTargets( _battleTargets, _self );
					Magic(()=>{
						SetMode( MODE.LOOP );
					});
					SetMode( MODE.MAGIC_LOOP );
					break;
				case MODE.MAGIC_LOOP:
					CheckDead();
					break;
					
				case MODE.ABILITY_WALK:
					if( IsStartToWalk() == true ){
						SetMode( MODE.WALK_FORWARD );
						WalkForward( ()=>{
							SetMode( MODE.ABILITY );
						} );
					} else {
						SetMode( MODE.ABILITY );
					}
					break;
					
				case MODE.ABILITY:
					SetEffect("00_ws");
					_battleUnitManager.AttackTargets( _battleTargets, _self );
					if( _abilityName != string.Empty ){
						if( _useUICanvasSkillWord ){
							_battleUnitManager.uiManager.ShowSkillWord(_abilityName, 0, null);
						}
						else
						{
							_battleSkillWord.ShowAndFadeOut(_abilityName, _abilityKind, null, false);
						}
					}
					Ability( ()=>{
						SetMode( MODE.LOOP );
					});
					SetMode( MODE.ABILITY_LOOP );
					break;
					
				case MODE.ABILITY_LOOP:
					CheckDead();
					break;
					
				case MODE.BATTLE_DEAD:
					// BATTLE_DEAD_WAIT is set after DeadFadeOut returns. The base DeadFadeOut
					// never calls back, so BATTLE_DEAD_END depends on a subclass.
					_unitMovieClip.Stop();
					DeadFadeOut( ()=>{
						SetMode(MODE.BATTLE_DEAD_END);
					});
					SetMode(MODE.BATTLE_DEAD_WAIT);
					break;
				
				case MODE.BATTLE_DEAD_WAIT:
					break;
					
				case MODE.BATTLE_DEAD_END:
					break;
					
				case MODE.BATTLE_WIN:
					// FINISH comes only from the callback; a callback run during the call is
					// replaced by BATTLE_WIN_WAIT.
					WinMotion(()=>{
						SetMode(MODE.FINISH);
					});
					SetMode(MODE.BATTLE_WIN_WAIT);
					break;
					
				case MODE.BATTLE_WIN_WAIT:
					break;
					
				case MODE.BATTLE_OUT:
					break;
				
				case MODE.BATTLE_OUT_WAIT:
					break;
					
				case MODE.BATTLE_KNOCKBACK:
					break;
					
				case MODE.BATTLE_KNOCKBACK_WAIT:
					break;
					
				case MODE.JUMP:
					// JUMP_LOOP holds until something else changes the mode; PrepareToFinish
					// cancels the jump in that state.
					Jump();
					SetMode( MODE.JUMP_LOOP );
					break;
					
				case MODE.JUMP_LOOP:
					break;
					
				case MODE.STONE_LOOP:
					break;
					
				case MODE.FINISH:
					break;
			}
		}
		
		/// <summary>
		/// Jumps to LOOP without the entry steps and drops any unplayed targets.
		/// </summary>
		protected void SetInBattle()
		{
			SetMode( MODE.LOOP );
			if( _battleTargets.Count > 0 ){
				_battleTargets.Clear();
			}
		}
		
		protected void StartNearDeath()
		{
			if( _hpGauge != null ){
				// The material is created once and reused while near death. When the shader is not
				// found, the gauge keeps its current material.
				var shader = Shader.Find("Custom/Red");
				if( shader != null ){
					if( _nearDeathMaterial == null ) _nearDeathMaterial = new Material(shader);
					_hpGauge.material = _nearDeathMaterial;
				}
			}
		}
		
		protected void StopNearDeath()
		{
			if( _hpGauge != null ){
				// Restores the Image's default material, undoing StartNearDeath's shared red
				// material.
				_hpGauge.material = _hpGauge.defaultMaterial;
			}
		}
		
		#endregion
	}
}
