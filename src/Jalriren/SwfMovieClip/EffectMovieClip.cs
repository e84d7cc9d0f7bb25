using Jalriren.Battle;
using Jalriren.Core;

namespace Jalriren.SwfMovieClip
{
	/// <summary>
	/// Clip player of a battle or full-screen effect. An effect is one motion: MotionLabel plays
	/// every frame of the clip.
	/// </summary>
	public class EffectMovieClip : MovieClip
	{
		public const string MotionLabel = "motion";

		/// <summary>
		/// Shows the effect's clip and plays its sound. Effects of the parties after the first
		/// one draw behind the characters, as those parties' units do.
		/// </summary>
		public void Initialize(BattleEffect effect, int partyIndex)
		{
			Initialize(effect.asset);
			var renderer = GetComponent<UnityEngine.Renderer>();
			if (renderer != null && partyIndex > 0)
			{
				renderer.sortingLayerName = "BehindCharacter";
			}
			if (!string.IsNullOrEmpty(effect.se))
			{
				SoundManager.Instance.PlaySE(effect.se);
			}
		}

		protected override MovieClipAsset.Label FindLabel(string label)
		{
			if (label == MotionLabel && _asset != null)
			{
				var found = _asset.FindLabel(label);
				if (found != null) return found;
				var whole = new MovieClipAsset.Label();
				whole.name = MotionLabel;
				whole.startFrame = 0;
				whole.frameCount = _asset.frames.Count;
				return whole;
			}
			return base.FindLabel(label);
		}
	}
}
