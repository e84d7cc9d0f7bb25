/*
 * Instantiates full-screen effect prefabs, plays their motion through EffectMovieClip and keeps
 * every instance in one shared static list, so ClearAllEffects can destroy them all at once.
 * Effects are never removed from the list one by one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Jalriren.SwfMovieClip;

namespace Jalriren.Effect
{
	/// <summary>
	/// 画面全体に出す演出（負け、時間切れなど）を出し、まとめて消す。
	/// </summary>
	public static class EffectManager
	{
		private static readonly List<GameObject> _effects = new List<GameObject>();

		/// <summary>
		/// prefab を出して再生し、終わったら onComplete を呼ぶ。出した演出は ClearAllEffects まで残る。
		/// loop なら繰り返し再生する。
		/// </summary>
		public static void PlayEffect(GameObject prefab, Action onComplete, bool loop)
		{
			var effect = UnityEngine.Object.Instantiate(prefab);
			_effects.Add(effect);

			var mc = effect.GetComponent<EffectMovieClip>();
			if (mc == null)
			{
				// ムービークリップを持たない演出は出した時点で終わり
				if (onComplete != null) onComplete();
				return;
			}
			mc.GotoAndPlay(EffectMovieClip.MotionLabel, loop, 1.0f, () =>
			{
				if (onComplete != null) onComplete();
			});
		}

		public static void ClearAllEffects()
		{
			_effects.ForEach(effect =>
			{
				// Skips entries already destroyed elsewhere, which Unity's null check reports as
				// null.
				if (effect != null)
				{
					UnityEngine.Object.Destroy(effect);
				}
			});
			_effects.Clear();
		}
	}
}
