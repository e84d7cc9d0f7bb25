/*
 * Battle-time state of one enemy: slot, code, current and maximum HP, MP and barrier. Static data
 * comes from master, which is fetched from App.core.enemyUnitMasterDic by code on first read and
 * cached, so code must be set first and later changes to code do not refresh it. Attack effect
 * names and barrier presence are both derived from that master.
 */
using UnityEngine;
using UniLinq;
using Jalriren.Core;

namespace Jalriren.VO
{
	/// <summary>
	/// ゲーム中のエネミーユニットのVO
	/// </summary>
	public class EnemyUnitVO : UnitVOBase
	{
		// master
		private EnemyUnitMasterVO _master;

        /// <summary>配置位置「1～6」</summary>
        public int          pos = 1;

        /// <summary>マスターから取得するモンスター固有の識別コード</summary>
        public int          code;

        /// <summary>チップ切り取り画像パス</summary>
        public string       chip_path;

        /// <summary>全体エネミー用</summary>
        public string       thumb_small_path;

        /// <summary>エネミーボス用</summary>
        public string       thumb_large_path;

        /// <summary>イメージ名</summary>
        public string       graphic;

        /// <summary>モンスターサイズ「s:小型,l:大型」</summary>
        public string       size;

        /// <summary>現在残りＨＰ</summary>
        public int          real_hp;

        /// <summary>現在残りＭＰ</summary>
        public int          real_mp;

        /// <summary>最大ＨＰ</summary>
        public int          max_hp;

        /// <summary>最大ＭＰ</summary>
        public int          max_mp;

        public int          real_barrier_hp;

        public int          max_barrier_hp;

        /// <summary>ヘイト値を持っている味方Player[ID]</summary>
        public int          hate_unit_id;


		public EnemyUnitMasterVO master {
			get {
				return _master ?? (_master = App.core.enemyUnitMasterDic [code]);
			}
		}

		/// <summary>攻撃ごとのエフェクト</summary>
		protected override System.Collections.Generic.IEnumerable<string> EffectNames()
		{
			// Yields one effect name per attack in master.attacks order; Select is deferred, so
			// the list is read when enumerated.
			return master.attacks.Select(a => a.effect_name);
		}

		/// <summary>
		/// バリアを持っているかどうか
		/// </summary>
		public bool hasBarrier
		{
			get {
				// Needs both a positive barrier HP and a nonzero kind: HP 500 with kind 0 gives
				// false.
				if(master.attribute_barrier_hp > 0 && master.attribute_barrier_kind != 0) {
					return true;
				}
				return false;
			}
		}

	}

}
