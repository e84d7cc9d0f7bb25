/*
 * Holds the fixed definition of one active ability as plain serializable fields, which
 * ActiveAbilityVO reads by its code. The icon path is derived rather than stored: it appends the
 * numeric kind to a shared base path.
 */
using System;
using System.Collections.Generic;
using LitJson;
using Jalriren.Core.AssetBundle;
using UnityEngine;

namespace Jalriren.VO {
    [Serializable]
    public class ActiveAbilityMasterVO {
        public int    code;
        public string name;
        public string description;
        public int    level;
        public int    kind;
        public int    mp;
        public int    recast_sec;
        public bool   sp_enable;
        public bool   magic_flg;
        public int    ability_kind;
        public int    charge_type;
        public List<int> bonus1_attrs = new List<int>();
        public List<int> bonus2_attrs = new List<int>();
        public List<int> bonus3_attrs = new List<int>();
        public List<int> attack_attrs = new List<int>();
        /// <summary>
        /// Defaults to 1, which ActiveAbilityVO.IsAllyTargetKind treats as an ally target when no
        /// value is set.
        /// </summary>
        public int target_kind = 1;
        public List<int> switch_target_codes = new List<int>();
        public int switch_destination_code;
        public int switch_shikihime_code;
        public string     effect;

        public string icon_image_path {
            get {
                return AssetBundlePaths.skill_icon_path + kind;
            }
        }

    }
}
