/*
 * Holds the identity, battle position and status-ailment flags shared by allies and enemies, and
 * collects the effect names that each subclass reports through EffectNames.
 */
using System.Collections.Generic;
using UniLinq;

namespace Jalriren.VO
{
	/// <summary>
	/// バトルに出る味方（UnitVO）と敵（EnemyUnitVO）に共通のVO
	/// </summary>
	public abstract class UnitVOBase
	{
		public int id;
		public string name;

		/// <summary>バトル中の位置。0は行動不能</summary>
		public int battle_index;
		public int battle_real_hp;
		public bool alive = true;

		/// <summary>状態異常</summary>
		public bool hasStun;
		public bool hasFrozen;
		public bool hasSleep;
		public bool hasPoison;
		public bool hasBurn;
		public bool hasWind;
		public bool hasStink;
		public bool hasBerserker;
		public bool hasSilence;
		public bool hasBind;

		/// <summary>バトル前に読み込んでおくエフェクト名。SetEffectsまでは null</summary>
		public List<string> effects;

		/// <summary>
		/// 使うエフェクト名を重複なしで集める。空の名前は除く。
		/// </summary>
		public void SetEffects()
		{
			// Takes a snapshot of the names once, so later ability changes are not seen until
			// SetEffects runs again; for example, a, empty, a gives [a].
			effects = EffectNames().Where(name => !string.IsNullOrEmpty(name)).Distinct().ToList();
		}

		protected abstract IEnumerable<string> EffectNames();
	}
}
