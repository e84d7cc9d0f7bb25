/*
 * Holds one enemy's static master record and turns it into a fresh battle-time EnemyUnitVO. Asset
 * paths are built by prefixing graphic with an AssetBundlePaths folder. BuildEnemyUnitVO copies
 * name, code, chip path, size and HP, starts current HP and barrier at their maxima and MP at
 * zero, then calls SetEffects.
 */
using System;
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.Core.AssetBundle;
using UniLinq;
using UnityEngine;

namespace Jalriren.VO
{
	/// <summary>
	/// マスター/エネミーユニットのVO
	/// </summary>
	[Serializable]
	public class EnemyUnitMasterVO  
	{
		public int          code;
		public string       graphic;
		public string       size;
		public string       name;
		public string       description;
		public int resistance_attr1;
		public int resistance_attr2;
		public int resistance_attr3;
		public int resistance_attr10;
		public int resistance_attr11;
		public int resistance_attr12;
		public int resistance_attr20;
		public int resistance_attr21;
		public int max_hp;
		public List<Attack> attacks;
		public int attribute_barrier_kind;
		public int attribute_barrier_hp;
		public int tribe_kind;

		public string icon_path {
            get {
                return AssetBundlePaths.monster_small_icon_path + graphic;
            }
        }

		public string chip_path {
            get {
                // Only size "l" picks the boss folder; any other value, including null, uses the
                // enemy folder.
                switch (size) {
                    case "l": return AssetBundlePaths.boss_chip_path + graphic;
                    default: return AssetBundlePaths.enemy_chip_path + graphic;
                }
            }
            // Assignments are accepted and discarded, so the value is always rebuilt from size and
            // graphic.
            set {}
        }

		/// <summary>
		/// EnemyUnitVO に値を入れて返す
		/// </summary>
		public EnemyUnitVO BuildEnemyUnitVO()
		{
			var enemyUnitVO = new EnemyUnitVO();

			enemyUnitVO.name            = this.name;
			enemyUnitVO.code            = this.code;
			enemyUnitVO.chip_path       = this.chip_path;
			enemyUnitVO.size            = this.size;
			enemyUnitVO.max_hp          = enemyUnitVO.real_hp = this.max_hp;
			// master is looked up by code, so this must stay after code is assigned; the barrier
			// value comes from the dictionary entry for code, not from this instance.
			enemyUnitVO.real_barrier_hp = enemyUnitVO.max_barrier_hp = enemyUnitVO.master.attribute_barrier_hp;
			enemyUnitVO.max_mp = enemyUnitVO.real_mp = 0;

			enemyUnitVO.SetEffects();


			return enemyUnitVO;
		}

	}

}
