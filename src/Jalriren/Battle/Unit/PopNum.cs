/*
 * Shows a battle number as one sprite child per digit that pops in, rises, fades and then destroys
 * its host object. Init must come first: it stores the sprite asset and builds the single material
 * that all digits share. After that, a Set*Num call rebuilds the digits and AnimTranslate moves
 * and fades them. Fading goes through Alpha, whose subscription writes each value into that shared
 * material's alpha, so every digit fades together. Tween times read the BattleSpeed double-speed
 * flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Scenes.ExpeditionMenu.Battle;
using Jalriren.Core;

namespace Jalriren.Battle.Unit
{
	/// <summary>
	/// 数字エフェクト.
	/// </summary>
	public class PopNum : MonoBehaviour
	{
		public enum NumType {
			None,
			AllyNormal,
			AllyCritical,
			EnemyNormal,
			EnemyCritical,
			EnemyMagic,
			RecoverHP,
			RecoverMP,
			Poison
		}
		
		const float ANIM_TIME				= 1f;
		const float ANIM_DISTANCE			= 1f;
		
		BattleNumAsset	_asset;

		public int							num { get; private set; }
		public Material						material { get; private set; }
		public ReactiveProperty<float>		Alpha;
		List<AbstractGoTween>       		_tweens;
		Coroutine							_animCoroutine;

		void Awake() 
		{
			this._tweens = new List<AbstractGoTween>();
			this.Alpha = new ReactiveProperty<float>(1f);
			// Subscribe pushes the current value at once, but material is null until Init, so only
			// later fades reach the colour.
			this.Alpha.Subscribe((alpha) => {
				if (this.material != null) {
					var color = material.color;
					color.a = alpha;
					this.material.color = color;
				}
			});
		}

		void OnDestroy()
		{
			// Removing the registered chains keeps Go from driving them after this object is gone.
			foreach (var tween in this._tweens) {
				Go.removeTween(tween);
			}
			this._tweens.Clear();
		}

		/// <summary>
		/// Returns digit sprites indexed by digit value. Normal and critical hits share one array
		/// per side, and None falls back to the ally damage array.
		/// </summary>
		Sprite[] GetNumSprites(NumType a_type)
		{
			switch (a_type)
			{
			case NumType.AllyNormal:
				return this._asset.dm;
			case NumType.AllyCritical:
				return this._asset.dm;
			case NumType.EnemyNormal:
				return this._asset.o_dm;
			case NumType.EnemyCritical:
				return this._asset.o_dm;
			case NumType.EnemyMagic:
				return this._asset.o_mp;
			case NumType.RecoverHP:
				return this._asset.hl;
			case NumType.RecoverMP:
				return this._asset.hl_mp;
			case NumType.Poison:
				return this._asset.o_po;
			}
			return this._asset.dm;
		}

		void ClearGOs()
		{
			foreach (Transform tf in this.gameObject.transform) {
				Destroy(tf.gameObject);
			}
		}

		void CreateNumGOs(int a_num, NumType a_type)
		{
			var fLocalPosX = 0.0f;
			var fAllLength = 0.0f;
			var sprites = GetNumSprites(a_type);
			var strNum = a_num.ToString();

			var tweenFlow = new GoTweenFlow();
			// More digits pop larger: three digits give 1 + 2 × 0.1 = 1.2.
			var scale = 1f + (strNum.Length-1) * 0.1f;

			for (var i = 0; i < strNum.Length; ++i) {
				var num = int.Parse(strNum.Substring(i, 1));
				var go = new GameObject("num");
				go.transform.SetParent(this.transform, false);
				var spRenderer = go.AddComponent<SpriteRenderer>();
				var sprite = sprites[num];

				spRenderer.sprite = sprite;
				spRenderer.sortingLayerName = "UI";
				// This is two above the a_num × 10 given to the critical background, so value 25
				// draws its digits at 252 over a background at 250.
				spRenderer.sortingOrder = a_num * 10 + 2;
				spRenderer.material = material;

				if (i == 0)
				{
					var rect = sprite.textureRect;
					fLocalPosX = (rect.width / sprite.pixelsPerUnit) / 2.0f;
				}
				// Each digit advances three quarters of its width, so digits overlap. With
				// 40-pixel digits at 100 pixels per unit, the start offset is 0.2 and each step is
				// 0.3, placing three digits at 0.1, 0.4 and 0.7 with fAllLength 0.9, taking this
				// object's local x as 0.
				fAllLength += (sprite.textureRect.width * 0.75f / sprite.pixelsPerUnit);

				//ダメージエフェクトを作るだけだったのでダミー座標を入れていたのですが、
				//個別に設定しないといけなくなったので左に集めます。
				go.transform.localPosition = new Vector3( transform.localPosition.x - fLocalPosX + fAllLength, 0);
				go.transform.localScale = Vector3.zero;
				var s = (SavableSingleton<BattleSpeed>.Instance.is_speedx2) ? 2f : 1f;
				var time = (float)i * 0.1f * s;
				// Digits grow from zero with a 0.1 s stagger and a one-second duration, and both
				// double at double speed.
				tweenFlow.insert(time, go.transform.scaleTo(s, new Vector3(scale, scale, 1f), GoEaseType.ElasticOut));
				tweenFlow.setOnCompleteHandler(t => {
					tweenFlow.destroy();
				});
			}
			tweenFlow.play();

			//足しまったX分を計算し引く
			foreach(var tf in GetComponentsInChildren<Transform>())
			{
				//名前にnumが入っていないものは処理しない
				if(tf.gameObject.name != "num")
					continue;
				
				// Shifting each digit left by half the row length centres the row: the example
				// ends at -0.35, -0.05 and 0.25.
				tf.localPosition = new Vector3( tf.localPosition.x - fAllLength / 2.0f, 0);
			}
		}

		SpriteRenderer AddSprite(GameObject go, Sprite bgSprite)
		{
			var sr = go.AddComponent<SpriteRenderer>();
			sr.sprite = bgSprite;
			sr.material = material;
			sr.sortingLayerName = "UI";
			sr.sortingOrder = 1;	
			return sr;
		}

		public void Init(BattleNumAsset a_asset)
		{
			this._asset = a_asset;
			// The digits and Alpha both depend on the material created here.
			var shader = Shader.Find("Sprites/Default");
			this.material = new Material(shader);
		}

		public void SetNum(int a_num, bool a_critical, bool a_self, bool a_mpDamage)
		{
			this.num = a_num;
			ClearGOs( );
			CreateNumGOs( this.num, GetFontType(a_critical, a_mpDamage, a_self) );
		}

		public void SetHpNum(int a_num)
		{
			this.num = a_num;
			ClearGOs( );
			CreateNumGOs( this.num, NumType.RecoverHP);
		}

		public void SetMpNum(int a_num)
		{
			this.num = a_num;
			ClearGOs( );
			CreateNumGOs( this.num, NumType.RecoverMP);
		}

		public void SetPoisonNum(int a_num)
		{
			this.num = a_num;
			ClearGOs( );
			CreateNumGOs( this.num, NumType.Poison);
		}

		public void SetInitPos(Vector3 pos)
		{
			transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
			transform.localPosition = pos;
		}

		public void SetInitPosRecovery(bool a_player, Vector3 pos)
		{
			// Player-side numbers stay at pos at scale 0.6; others use 0.7 and start 1.5 units
			// higher.
			if (a_player) {
				transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
				transform.localPosition = pos;
				return;
			}
			transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
			transform.localPosition = pos + new Vector3(0, 1.5f, 0f);
		}

		public void SetInitScale(bool a_player)
		{
			if (a_player) {
				transform.localScale = new Vector3(0.6f, 0.6f, 1f);
				return;
			}
			transform.localScale = new Vector3(0.7f, 0.7f, 1f);
		}

		public void SetBgSprite(int a_num, bool a_critical, bool a_self)
		{
			if (a_critical) {
				this.SetCriticalBg(a_self, a_num * 10);
			}
		}

		public void Dispose()
		{
			if (this._animCoroutine != null) {
				StopCoroutine(_animCoroutine);
			}
			this._animCoroutine = null;
			this._asset			= null;

			this.ClearGOs();
			this.material		= null;
		}

		/// <summary>
		/// 移動アニメーション
		/// </summary>
		public void AnimTranslate(float dispRatio, float moveRatio, GoEaseType type=GoEaseType.Linear, bool shake=false )
		{
			float s = (SavableSingleton<BattleSpeed>.Instance.is_speedx2) ? 2f : 1f;
			// dispRatio 0.6 at normal speed gives 1.2 s.
			float time = 2F * dispRatio * s;			
			var goConfig = new GoTweenConfig();

			if( !shake )
			{
				goConfig.setEaseType(type);
				goConfig.localPosition(new Vector3(0, 1f/moveRatio, 0), true);
	
				var chain = new GoTweenChain();
				var tween0 = Go.to(transform, time, goConfig);
				// Animating Alpha's Value reaches the material through the Awake subscription, and
				// the chain destroys this object when it is done.
				var tween1 = new GoTween(this.Alpha, 0.5f, new GoTweenConfig().floatProp("Value", 0.0f, false)
					.setEaseType(GoEaseType.QuintOut));
				chain.append(tween0);
				chain.append(tween1);
				chain.setOnCompleteHandler( tween => {
					Destroy (gameObject);
					chain.destroy();
				});
				chain.play();
			
			}else{
				goConfig.setEaseType(type);
				goConfig.localPosition(new Vector3(0, 1f/moveRatio, 0), true);
				// The rise is s seconds shorter than the whole: dispRatio 1 at normal speed gives
				// time 2 and a 1 s rise.
				float tween0Time = time-( 1.0f*s );
				var tween0 = new GoTween(transform, tween0Time, goConfig);
				
				// ダメージが出る時に揺らす
				goConfig = new GoTweenConfig();
				goConfig.shake(new Vector3(0.5f, 0.25f, 0f), GoShakeType.Position, 1, true);
				float tween1Time = 0.25f*s;
				var tween1 = new GoTween(transform, tween1Time, goConfig);

				// The order is shake, pause, rise: with s 1 and time 2 the shake runs from 0 to
				// 0.25 s and the rise from 0.75 to 1.75 s, when the object is destroyed.
				var moveChain = new GoTweenChain()
					.append(tween1)
						.appendDelay(0.5f*s)
					.append(tween0);
				moveChain.setOnCompleteHandler(t => {
					Destroy (gameObject);
					moveChain.destroy();
				});
				moveChain.play();

				// フワッと消えるのも連結する
				_tweens.Add(moveChain);
				
				var tween2 = new GoTween(this.Alpha, 0.5f*s, new GoTweenConfig()
					.floatProp("Value", 0f, false)
					.setEaseType(GoEaseType.QuintOut));
				// The fade starts tween0Time from now, not after the rise, so in the example it
				// runs from 1.0 to 1.5 s.
				var wipeChain = new GoTweenChain()
				.appendDelay(tween0Time)
				.append(tween2);
				wipeChain.play();
				wipeChain.setOnCompleteHandler(t => {
					wipeChain.destroy();
				});
				_tweens.Add(wipeChain);
			}
		}

		void AnimAlphaColor(float a_time)
		{
			var goConfig = new GoTweenConfig();
			goConfig.setEaseType(GoEaseType.QuintIn);
			goConfig.colorProp("color", Color.clear, false);
			Go.to(this.material, a_time, goConfig);
		}

		/// <summary>
		/// Combo index 0 fades over 1 s at once. Index 2 stays hidden for 0.34 s, turns white, then
		/// fades over the remaining 0.66 s.
		/// </summary>
		IEnumerator StartAnimAlphaColor(int a_comboIndex)
		{
			if (a_comboIndex == 0) {
				AnimAlphaColor(1f);
				yield break;
			}

			this.material.color = Color.clear;
			var delayTime = a_comboIndex * 0.17f;

			yield return new WaitForSeconds(delayTime);
			this.material.color = Color.white;
			var remainingTime = 1f - delayTime;

			AnimAlphaColor(remainingTime);
			yield return null;
		}
		
		void AnimBgSprite(SpriteRenderer a_sr, float time)
		{
			var goConfig = new GoTweenConfig();
			goConfig.setEaseType(GoEaseType.ElasticOut);
			goConfig.scale(new Vector3(2,2,2),false);
			Go.to(a_sr.transform, 1f, goConfig);
		}
		
		void SetCriticalBg(bool a_self, int num) {
			var go		= GameObject.Instantiate(_asset.criticalBg) as GameObject;
			go.transform.SetParent(transform, false);
			go.transform.localScale = new Vector3(3f, 3f, 3f);
			SetParticlesSortingOrder(go.transform, num);
		}

		/// <summary>
		/// Recurses through the whole hierarchy, setting the order only on objects that carry a
		/// ParticleSystem.
		/// </summary>
		void SetParticlesSortingOrder(Transform tr, int num)
		{
			var particle = tr.gameObject.GetComponent<ParticleSystem>();
			if(particle != null)
			{
				var renderer = particle.GetComponent<Renderer>();
				if(renderer != null)
					renderer.sortingOrder = num;
			}
			foreach(Transform childTr in tr)
			{
				SetParticlesSortingOrder(childTr, num);
			}
		}

		/// <summary>
		/// MP damage outranks critical, and a_self picks the ally arrays: critical without self or
		/// MP gives EnemyCritical.
		/// </summary>
		NumType GetFontType(bool a_critical, bool a_mpDamage, bool a_self) {
			//色変えるところ
			if (a_mpDamage) {
				return NumType.EnemyMagic;
			} else if (a_critical) {
				if (!a_self) {
					return NumType.EnemyCritical;
				}
				return NumType.AllyCritical;
			}
			if (!a_self) {
				return NumType.EnemyNormal;
			}
			return NumType.AllyNormal;
		}
	}
}
