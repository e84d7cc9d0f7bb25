/*
 * Keeps poison, burn, mask and hit flags and rebuilds the material color from them on every
 * change. Only the hit flash needs Update, which counts HIT_SEC down and redraws once when the
 * flash ends. ResetColor clears every flag at once.
 */
using UnityEngine;

namespace Jalriren.Battle.Unit
{
	/// <summary>
	/// ユニットの色で状態を見せる（毒・火傷・被弾・ターゲット外のマスク）。
	/// 色は状態が変わった時だけマテリアルに書き、被弾の点滅だけ Update で戻す。
	/// </summary>
	public class DamageColorEffect : MonoBehaviour
	{
		static readonly Color POISON_COLOR	= new Color(0.7f, 0.4f, 1.0f);	// 毒
		static readonly Color BURN_COLOR	= new Color(1.0f, 0.5f, 0.3f);	// 火傷
		static readonly Color HIT_COLOR		= new Color(1.0f, 0.3f, 0.3f);	// 被弾
		const float MASK_RATE	= 0.5f;		// マスク中の明るさ
		const float HIT_SEC		= 0.15f;	// 被弾の色を出しておく時間

		bool	_poison;
		bool	_burn;
		bool	_mask;
		float	_hitLeftSec;

		public void StartPoison()
		{
			_poison = true;
			ApplyColor();
		}

		public void StopPoison()
		{
			_poison = false;
			ApplyColor();
		}

		public void StartBurn()
		{
			_burn = true;
			ApplyColor();
		}

		public void StopBurn()
		{
			_burn = false;
			ApplyColor();
		}

		public void StartMask()
		{
			_mask = true;
			ApplyColor();
		}

		public void StopMask()
		{
			_mask = false;
			ApplyColor();
		}

		public void StartHit()
		{
			// A new hit restarts the full 0.15 s flash instead of adding to one already running.
			_hitLeftSec = HIT_SEC;
			ApplyColor();
		}

		/// <summary>
		/// すべての色を消して元の色に戻す
		/// </summary>
		public void ResetColor()
		{
			_poison = false;
			_burn = false;
			_mask = false;
			_hitLeftSec = 0f;
			ApplyColor();
		}

		void Update()
		{
			if (_hitLeftSec <= 0f)
			{
				return;
			}
			_hitLeftSec -= Time.deltaTime;
			if (_hitLeftSec <= 0f)
			{
				ApplyColor();
			}
		}

		/// <summary>
		/// 被弾、毒、火傷の順に優先。マスクは明るさを落とす。透明度はそのまま残す。
		/// </summary>
		void ApplyColor()
		{
			// Without a Renderer the flags still change, but no color is drawn.
			Renderer unitRenderer = GetComponent<Renderer>();
			if (unitRenderer == null)
			{
				return;
			}

			Color color = Color.white;
			if (_hitLeftSec > 0f)
			{
				color = HIT_COLOR;
			}
			else if (_poison)
			{
				color = POISON_COLOR;
			}
			else if (_burn)
			{
				color = BURN_COLOR;
			}

			if (_mask)
			{
				// The mask darkens whichever color won; for example, poison with the mask gives
				// (0.35, 0.2, 0.5).
				color = new Color(color.r * MASK_RATE, color.g * MASK_RATE, color.b * MASK_RATE);
			}

			// Alpha is copied from the material, so fades set elsewhere on the same renderer, such
			// as the enemy's appear and defeat fades, are not undone.
			color.a = unitRenderer.material.color.a;
			unitRenderer.material.color = color;
		}
	}
}
