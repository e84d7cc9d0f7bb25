/*
 * Models one party in the current battle: its owner, units, position indices and status flags.
 * Instance methods summarize unit states, while static helpers search
 * App.core.currentBattleVO.battle_partyVOs for the player's own party, another player's, or the
 * party holding a battle index. FromBattleServerJoin copies server-sent unit values onto the
 * matching UnitVOs by battle_index.
 */
using System;
using System.Collections.Generic;
using Jalriren.Battle;
using BattleInfo = Jalriren.Battle.BattleInfo;
using UnityEngine;
using Jalriren.Core;
using Jalriren.Util;
using UniLinq;

namespace Jalriren.VO {
  public class BattlePartyVO {
    /// <summary>
    /// Holds one of the CHANGE_PARTY_* values; in_out_status likewise holds an IN_OUT_STATUS_*
    /// value.
    /// </summary>
    public int changeParty = CHANGE_PARTY_NONE;
    public const int CHANGE_PARTY_NONE = 0;
    public const int CHANGE_PARTY_OUT = 1;
    public const int CHANGE_PARTY_IN = 2;
    public int player_id;
    public string player_name;
    public int player_rank;
    /// <summary>
    /// -1 means no position yet; InBattle compares party_index with BattleData.PARTY.FRIEND.
    /// </summary>
    public int party_index = -1;
    public int old_party_index = -1;
    public int all_party_order = -1;
    public List<UnitVO> unitVOs = new List<UnitVO>();
    public int favorite_appearance_code;
    public bool knockback = false;

    public int in_out_status = IN_OUT_STATUS_NONE;
    public const int IN_OUT_STATUS_NONE = 0;
    public const int IN_OUT_STATUS_OUT = 1;
    public const int IN_OUT_STATUS_IN = 2;
    /// <summary>
    /// Shared by every instance; BattleIn refreshes it on each call.
    /// </summary>
    public static bool battle_in;

    public bool ghost = false;
    public bool bBattleJoinParty = true;

    // パーティーメンバーを味方最前から順に並び替え
    public void SortPartyUnitIndexAscending() {
      // OrderBy is stable. For another player's party the key is each unit's current list
      // position, so the order stays as it is; only the local player's party is reordered by
      // party_unit_index.
      unitVOs = unitVOs.OrderBy(GetIndexFor).ToList();
    }

    public int GetIndexFor(UnitVO unitVO) {
      if (App.core.playerVO.id == player_id) {
        // 自分のパーティメンバー情報はpartyからもらう
        return unitVO.party_unit_index;
      }
      return unitVOs.IndexOf(unitVO);
    }

    // バトルインデックス頼りにUnitVOを探してみる?
    public UnitVO SearchUnitFromBattleIndex(int a_battle_index) {
      // Linear scan; the first unit with the index wins, and null is returned when none matches.
      for(int a_i = 0; a_i < unitVOs.Count; a_i++) {
        if(unitVOs[a_i].battle_index == a_battle_index) {
          return unitVOs[a_i];
        }
      }
      return null;
    }

    // beginやnextのデータを使ってバトルに反映
    public void FromBattleServerJoin(List<BattleInfo.Unit> a_units) {
      // Server units with no local match are logged and skipped; battle_real_hp and real_hp both
      // take the server's real_hp.
      foreach(var a_unit in a_units) {
        var battle_index = a_unit.battle_index;
        var unitVO = SearchUnitFromBattleIndex(battle_index);
        if(unitVO == null) {
          Utils.LogWarning("fromBattleServerJoin: unit not found " + battle_index);
          continue;
        }
        unitVO.battle_real_hp = a_unit.real_hp;
        unitVO.real_hp = a_unit.real_hp;
        unitVO.real_mp = a_unit.real_mp;
        unitVO.sp = a_unit.sp;
        unitVO.until_next_turn = a_unit.until_next_turn;
      }
    }

    /// <summary>
    /// そのパーティーがバトル中かどうか
    /// </summary>
    public bool InBattle() {
      return party_index >= (int)BattleData.PARTY.FRIEND;
    }

    /// <summary>
    /// True when no unit is alive, including an empty party.
    /// </summary>
    public bool IsDestruction() {
      foreach (var unit in unitVOs) {
        if (unit.alive) {
          return false;
        }
      }
      return true;
    }

    public bool IsTargeted() {
      foreach (var unit in unitVOs) {
        if (unit.hate && unit.alive) {
          return true;
        }
      }
      return false;
    }

    public bool IsBinded() {
      foreach (var unit in unitVOs) {
        if (unit.hasBind && unit.alive) {
          return true;
        }
      }
      return false;
    }
    
    // 他プレイヤーのPartyVO
    public static BattlePartyVO FindByPlayerId(int player_id) {
      foreach (var vo in  App.core.currentBattleVO.battle_partyVOs) {
        if (vo.player_id == player_id) {
          return vo;
        }
      }
      return null;
    }

    // battle_indexからユニットの配置パーティを探す
    public static BattlePartyVO FindByBattleIndex(int battle_index) {
      // Returns the party of the first unit with this battle_index, searching parties in list
      // order, or null.
      foreach (var vo in App.core.currentBattleVO.battle_partyVOs) {
        foreach (var unitVO in vo.unitVOs) {
          if (unitVO.battle_index == battle_index) {
            return vo;
          }
        }
      }
      return null;
    }

    // 自分のPartyVO
    public static BattlePartyVO FindMyParty() {
      foreach (var vo in  App.core.currentBattleVO.battle_partyVOs) {
        if (vo.player_id == App.core.playerVO.id) {
          return vo;
        }
      }
      return null;
    }

    /// <summary>
    ///  自分がバトル中かどうか
    /// </summary>
    public static bool BattleIn() {
      var myParty = FindMyParty();
      if (myParty == null) {
        battle_in = false;
        return battle_in;
      }
      if (myParty.InBattle()) {
        battle_in = true;
      } else {
        battle_in = false;
      }
      return battle_in;
    }

    //通常選択からの行動選択
    public static void DisableActionInquiry() {
      // Clears action_inquiry on every unit of the local player's party; does nothing when that
      // party is absent.
      var myParty = BattlePartyVO.FindMyParty();
      if (myParty == null) {
        return;
      }
      foreach (var unit in myParty.unitVOs) {
        unit.action_inquiry = false;
      }
    }
  }
}
