/*
 * Spawns PopNum objects under a shared parent for damage, recovery and poison, choosing placement,
 * scale and motion from the value and the side. Init must supply the sprite asset and the parent
 * before any pop call, or the call throws. Start records this object's world position and x scale
 * as the base that offsets, sizes and rise distances scale from. Damage runs as a coroutine that
 * spawns one number per hit, 0.125 s apart, with the gap doubled at double speed.
 */
using System.Collections;
using System.Collections.Generic;
using Jalriren.Core;
using UnityEngine;
using Scenes.ExpeditionMenu.Battle;

namespace Jalriren.Battle.Unit
{
	public class PopNumEmitter : MonoBehaviour
	{
		BattleNumAsset _asset;
		Transform		_damagePopParent;
		Vector3			_basePos;
		float			_baseScale;

		/// <summary>
		/// 初期化
		/// </summary>
		public void Init(BattleNumAsset a_asset, Transform a_damagePopParent)
		{
			this._asset = a_asset;
			this._damagePopParent = a_damagePopParent;

		}

		void Start()
		{
			this.SetBasePosAndScale(transform.position);
		}
		
		public void SetBasePosAndScale(Vector3 pos) {
			this._basePos = pos;
			this._baseScale = transform.lossyScale.x;
		}
		
		public IEnumerator PopDamage(List<int> damages, bool a_critical, bool a_double, bool a_counter, bool a_chase, bool a_player, bool a_self, bool a_mpDamage)
		{
			if( this._asset == null )
			{
				throw new System.Exception("[PopNumEmitter.PopDamage] _asset == null");
			}

			// This offset is drawn once per call, so every hit and the attack labels share it.
			Vector3 basePos = new Vector3(
				Random.Range(-0.6f, 0.5f),
				Random.Range(0.6f, 2f),
				0
			);

			for (int i=0; i<damages.Count; i++) {
				var damageGO		= new GameObject("Damage");
				var damageNum		= damageGO.AddComponent<PopNum>( );
				var damage			= System.Math.Abs(damages[i]);
				damageNum.Init( _asset);
				damageNum.SetNum(damage, a_critical, a_self, a_mpDamage);
				damageNum.transform.SetParent(this._damagePopParent, false);
				// (int)damage^0.1 is 0 for 0, 1 for 1 to 1023, and 2 from 1024 to 59048.
				var damageDigit		= (int)Mathf.Pow(damage, 0.1f);
				// Off the player side, odd hits move right by 0.5 + 0.3 × that digit and each hit
				// rises 0.25 more, all scaled by the base scale. Player hits all stack at the base
				// position.
				damageNum.SetInitPos(this._basePos + (!a_player ? (basePos + new Vector3((i % 2 == 0) ? 0 : (0.5f + 0.3f * damageDigit), 0.25f * i, 0f)) * this._baseScale : Vector3.zero));
				damageNum.transform.localScale *= GetScaleRatio(damage, a_player);
				bool criticalFlg = false;
				if (a_double) {
					// The critical background goes on the first hit, and for double attacks on the
					// last as well: three double critical hits mark hits 0 and 2.
					criticalFlg = a_critical && ((i == 0) || (i == damages.Count - 1));
				} else {
					criticalFlg = a_critical && (i == 0);
				}
				damageNum.SetBgSprite(damage, criticalFlg, a_self);
				// 移動
				if (a_player) {
					// Player numbers rise baseScale / 1.65 units without shaking, or 1 / 1.65 when
					// the base scale is zero.
					damageNum.AnimTranslate(0.6f, _baseScale != 0 ? 1.65f/_baseScale : 1.65f, GoEaseType.QuartOut, false);
				} else {
					float dispRatio, moveRatio;
					GetAnimationRatio(damage, a_player, out dispRatio, out moveRatio);
					damageNum.AnimTranslate(dispRatio, moveRatio, GoEaseType.Linear, true);
				}

				if(i==0)
				{
					if (a_double)
						CreateDoubleAttackEffect(this._basePos + basePos);
					if (a_counter)
						CreateCounterAttackAttackEffect(this._basePos + basePos);
					if (a_chase)
						CreateChaseAttackEffect(this._basePos + basePos);
				}
				float ratio = (SavableSingleton<BattleSpeed>.Instance.is_speedx2) ? 2f : 1f;
				yield return new WaitForSeconds(0.125f * ratio);
			}
		}

		void CreateDoubleAttackEffect(Vector3 pos)
		{
			var go		= new GameObject("DoubleAttackEffect");
			var effect	= go.AddComponent<SpecialAttackEffect>();
			// Each label gets its sprite and a fixed inner offset, then sits at the shared hit
			// position under the pop parent.
			effect.Init(this._asset.doubleAttack, new Vector3(-0.5f, 0.5f, 0), this._baseScale);
			go.transform.SetParent(this._damagePopParent, false);
			go.transform.localPosition = pos;
		}

		void CreateCounterAttackAttackEffect(Vector3 pos)
		{
			var go		= new GameObject("CounterAttackEffect");
			var effect	= go.AddComponent<SpecialAttackEffect>();
			effect.Init(this._asset.counterAttack, new Vector3(-1f, 0, 0), this._baseScale);
			go.transform.SetParent(this._damagePopParent, false);
			go.transform.localPosition = pos;
		}

		void CreateChaseAttackEffect(Vector3 pos)
		{
			var go		= new GameObject("ChaseAttackEffect");
			var effect	= go.AddComponent<SpecialAttackEffect>();
			effect.Init(this._asset.chaseAttack, new Vector3(-0.5f, -0.5f, 0), this._baseScale);
			go.transform.SetParent(this._damagePopParent, false);
			go.transform.localPosition = pos;
		}
		
		public void PopRecoveryHP(int a_value, bool a_player)
		{
			if( this._asset == null )
			{
				throw new System.Exception("[PopNumEmitter.PopRecoveryHP] _asset == null");
			}

			var hpGO		= new GameObject("RecoverHP");
			var hpNum		= hpGO.AddComponent<PopNum>( );
			hpNum.Init(this._asset);
			hpNum.SetHpNum(a_value);
			hpNum.transform.SetParent(this._damagePopParent, false);
			hpNum.SetInitPosRecovery(a_player, this._basePos);
			hpNum.transform.localScale *= GetScaleRatio(a_value, a_player);
			// HP recovery uses one rise for both sides: baseScale / 1.5 over 1.2 s at normal
			// speed.
			hpNum.AnimTranslate(0.6f, _baseScale != 0 ? 1.5f/_baseScale : 1.5f, GoEaseType.QuartOut, false);
		}

		public void PopRecoveryMP(int a_value, bool a_player)
		{
			if( this._asset == null )
			{
				throw new System.Exception("[PopNumEmitter.PopRecoveryMP] _asset == null");
			}

			var mpGO		= new GameObject("RecoverMP");
			var mpNum		= mpGO.AddComponent<PopNum>( );
			mpNum.Init(this._asset);
			mpNum.SetMpNum(a_value);
			mpNum.transform.SetParent(this._damagePopParent, false);
			mpNum.SetInitPos(_basePos);
			// MP numbers scale by the base scale alone, not by GetScaleRatio.
			mpNum.transform.localScale *= _baseScale;
			mpNum.AnimTranslate(1f, _baseScale != 0 ? 1f/_baseScale : 1f, GoEaseType.Linear, false);
		}

		public void PopPoison(int a_value, bool a_player)
		{
			if( this._asset == null )
			{
				throw new System.Exception("[PopNumEmitter.PopPoison] _asset == null");
			}
			
			var damageGO		= new GameObject("Poison");
			var damageNum		= damageGO.AddComponent<PopNum>( );
			var damage			= System.Math.Abs(a_value);
			damageNum.Init( _asset);
			damageNum.SetPoisonNum(damage);
			damageNum.transform.SetParent(this._damagePopParent, false);
			damageNum.SetInitPosRecovery(a_player, _basePos);
			damageNum.transform.localScale *= GetScaleRatio(damage, a_player);
			if (a_player) {
				damageNum.AnimTranslate(0.6f, _baseScale!=0 ? 1.65f/_baseScale : 1.65f, GoEaseType.QuartOut, false);
			} else {
				float dispRatio, moveRatio;
				GetAnimationRatio(damage, a_player, out dispRatio, out moveRatio);
				damageNum.AnimTranslate(dispRatio, moveRatio, GoEaseType.Linear, false);
			}	
		}

		/// <summary>
		/// The side factor is 0.7 for the player and 1.2 otherwise. It is multiplied by a tier of
		/// 1.0 up to 99, 1.1 up to 499, 1.15 up to 999 and 1.3 beyond, so 600 off the player side
		/// at base scale 1 gives 1.38.
		/// </summary>
		float GetScaleRatio(int damage, bool a_player)
		{
			float ration = (a_player) ? 0.7f : 1.2f;
			if (damage <= 9) {
				return 1.0f * ration *_baseScale;
			}
			if (damage <= 99) {
				return 1.0f * ration * _baseScale;
			}
			if (damage <= 499) {
				return 1.1f * ration * _baseScale;
			}
			if (damage <= 999) {
				return 1.15f * ration * _baseScale;
			}
			return 1.3f * ration * _baseScale;
		}

		void GetAnimationRatio(int damage, bool a_player, out float dispRatio, out float moveRatio)
		{
			if (!a_player) {
				// Bigger values stay longer and rise less. A value of 500 gives ratio 0.5,
				// dispRatio 1.075 (2.15 s at normal speed) and moveRatio 1.5, for a rise of
				// baseScale / 1.5. Values are clamped to the range 0 to 1000.
				float ratio = Mathf.Clamp((float)damage, 0, 1000) / 1000;
				dispRatio = Mathf.Lerp(0.65f, 1.5f, ratio);
				moveRatio = Mathf.Lerp(1.0f, 2.0f, ratio);
				if ( _baseScale != 0)
				{
					moveRatio = moveRatio/_baseScale;
				}
			} else {
				dispRatio = 1.0f;
				moveRatio = 1.0f;
				if ( _baseScale != 0)
				{
					moveRatio = moveRatio/_baseScale;
				}
			}
		}

		/// <summary>
		/// 過去のPopNumを外す
		/// </summary>
		public void Dispose()
		{
			// Only direct children of this emitter's own transform are checked. Each PopNum found
			// is disposed and its component destroyed, while its GameObject is kept.
			foreach (Transform childTr in this.transform) {
				var popNum = childTr.GetComponent<PopNum>();
				if (popNum != null) {
					popNum.Dispose();
					GameObject.Destroy(popNum);
				}
			}
		}
	}
}
