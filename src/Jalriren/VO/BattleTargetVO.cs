/*
 * Records how one effect landed on one battle target, built from a server BattleInfo.Unit together
 * with the names of the acting unit and its player.
 */
using System.Collections.Generic;
using Jalriren.Battle;
using BattleInfo = Jalriren.Battle.BattleInfo;
using Jalriren.Core;

namespace Jalriren.VO {
  public class BattleTargetVO  {
    public int unit_type;
    public int battle_index;
    public string effectName;
    public int hp_type;
    public List<int> hp_value;
    public int mp_type;
    public List<int> mp_value;
    public List<int> barrier_hp_value;
    public string fromName;
    public string fromPlayerName;
    public int ability_kind;
    public bool miss;
    public bool critical;
    public bool double_flag;
    public bool counter_flag;
    public bool cover_flg;
    public bool after_battle_recover;

    /// <summary>
    /// The hp, mp and barrier values are copied element by element into new lists, so later changes
    /// to the server unit's lists do not reach this object; effect_info and those three lists must
    /// be non-null. The effect name, flags and ability_kind are taken straight from effect_info.
    /// </summary>
    public BattleTargetVO(BattleInfo.Unit a_target, string a_fromName, string a_fromPlayerName,bool a_after_battle_recover) {
      unit_type = a_target.unit_type;
      battle_index = a_target.battle_index;
      hp_value = new List<int>();
      foreach(var a in a_target.effect_info.hp_value){
        hp_value.Add(a);
      }
      mp_value = new List<int>();
      foreach(var a in a_target.effect_info.mp_value){
        mp_value.Add(a);
      }
      barrier_hp_value = new List<int>();
      foreach(var a in a_target.effect_info.barrier_hp_value){
        barrier_hp_value.Add(a);
      }
      hp_type = a_target.effect_info.hp_type;
      mp_type = a_target.effect_info.mp_type;
      critical = a_target.effect_info.critical;
      double_flag = a_target.effect_info.double_flg;
      counter_flag = a_target.effect_info.counter_flg;
      cover_flg = a_target.effect_info.cover_flg;
      miss = a_target.effect_info.miss;
      fromName = a_fromName;
      fromPlayerName = a_fromPlayerName;
      effectName = a_target.effect_info.effect_name;
      ability_kind = a_target.effect_info.ability_kind;
      after_battle_recover = a_after_battle_recover;
    }
  }
}
