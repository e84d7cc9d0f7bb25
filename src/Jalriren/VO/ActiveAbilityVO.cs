/*
 * Represents one instance of an ability. Its code selects the master entry, and left_msec and
 * current_mp hold per-instance state, while every other property forwards to that master. The
 * master is fetched lazily from the core dictionary and cached; UpdateCode clears the cache so the
 * next read loads the new entry.
 */
using System.Collections.Generic;
using LitJson;
using Jalriren.Core.AssetBundle;
using UnityEngine;
using Jalriren.Core;

namespace Jalriren.VO {
    public class ActiveAbilityVO {
        public int code;
        ActiveAbilityMasterVO _masterVO;
        public int left_msec;
        public int current_mp;
        public string name {
            get {
                return master.name;
            }
        }
        public string description {
            get {
                return master.description;
            }
        }
        public int kind {
            get {
                return master.kind;
            }
        }
        public int mp {
            get {
                return master.mp;
            }
        }
        public int recast_sec {
            get {
                return master.recast_sec;
            }
        }
        public List<int> bonus1_attrs {
            get {
                return master.bonus1_attrs;
            }
        }
        public List<int> bonus2_attrs {
            get {
                return master.bonus2_attrs;
            }
        }
        public List<int> bonus3_attrs {
            get {
                return master.bonus3_attrs;
            }
        }
        public List<int> attack_attrs {
            get {
                return master.attack_attrs;
            }
        }
        public bool sp_enable {
            get {
                return master.sp_enable;
            }
        }
        public bool magic_flg {
            get {
                return master.magic_flg;
            }
        }
        public int ability_kind {
            get {
                return master.ability_kind;
            }
        }
        public int target_kind {
            get {
                return master.target_kind;
            }
        }
        public int charge_type {
            get {
                return master.charge_type;
            }
        }

        public string icon_image_path {
            get {
                return master.icon_image_path;
            }
        }

        public int level {
            get {
                return master.level;
            }
        }

        public List<int> switch_target_codes {
            get {
                return master.switch_target_codes;
            }
        }

        public int switch_destination_code {
            get {
                return master.switch_destination_code;
            }
        }

        /// <summary>
        /// Clearing the cached master is needed here; without it, the forwarding properties would
        /// keep returning the previous ability's data after the code changes.
        /// </summary>
        public void UpdateCode(int a_code) {
            code = a_code;
            _masterVO = null;
        }

        public ActiveAbilityMasterVO master {
            get {
                // Looks up activeAbilityMasterDic only on the first read after construction or
                // UpdateCode. For example, after UpdateCode(5) the first read fetches key 5, and
                // later reads reuse that entry.
                return _masterVO = _masterVO ?? App.core.activeAbilityMasterDic[code];
            }
        }

        /// <summary>
        /// Resets the cooldown to zero and refills current_mp from the master's mp, so code must
        /// already be set because mp goes through the master lookup.
        /// </summary>
        public void Init() {
            left_msec = 0;
            current_mp = mp;
        }
        public string ability_target_label() {
            // Indexes kind_target by target_kind, so the label depends on that table covering
            // every target_kind in use.
            return ActiveAbilityDef.kind_target[target_kind];
        }

        public bool IsAllyTargetKind() {
            // Kinds 1-4, 6 and 7 count as ally targets, and 10 and 11 do not; any other value,
            // such as 5, logs an error and returns false.
            switch (target_kind) {
                case 1:
                case 2:
                case 3:
                case 4:
                case 6:
                case 7:
                    return true;
                case 10:
                case 11:
                    return false;
            }
            Debug.unityLogger.LogError("Error", "[TaretSelector.IsAllyTargetKind] target_kind is unknown");
            return false;
        }
    }
}
