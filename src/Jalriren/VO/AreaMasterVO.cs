/*
 * Describes one area of a region as master data: position, entry costs and conditions, mission and
 * reward codes, and the enemy pick kinds behind its encounters. Derived members resolve the rest
 * from the shared tables in MasterVO.Instance and App.core. Enemy group codes, enemy group data
 * and drops are built on first read and cached, so later edits to enemy_group_pick_kinds are not
 * seen. Entry checks branch on the region's kind and compare a progress record's current_area_code
 * with this area's code.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UniLinq;
using Jalriren.Core;

namespace Jalriren.VO {
  [Serializable]
  public class AreaMasterVO {
    /// <summary>
    /// Matches the first, second and last mission slots that AreaVO tracks.
    /// </summary>
    public const int MAX_MISSION_NUM = 3;

    public int id;
    public int code;
    public int region_code;
    public string name;
    public Vector2 pos;
    public int required_ap;
    public int required_item_code;
    public int required_item_num;
    public int required_job_code;
    public int party_num;
    public string description;
    public int mission_code;
    public int required_rarity;
    public int reward_power;
    /// <summary>
    /// Must be non-null when the enemy and drop members are first read, since they iterate it.
    /// </summary>
    public List<int> enemy_group_pick_kinds;
    public WallMasterVO wall_master;
    public int mission_reward_code;
    public int kind;
    public int story_code;
    public List<string> still_story;

    public enum KIND {
      STORY = 0,
      BATTLE,
      INSTANT_BATTLE,
      WALL,
      CLEAR_BY_LOSE,
      GARDEN_BATTTLE,
      CANNOT_SKIP_ENEMY,
    }

    List<int> _enemy_group_codes;
    /// <summary>
    /// For each pick kind in order, every matching pick row adds its enemy_group_code, so
    /// duplicates survive. Example: pick kinds [1, 2] with rows 1 to 10, 1 to 11 and 2 to 10 give
    /// [10, 11, 10].
    /// </summary>
    public List<int> enemy_group_codes {
      get {
        if (_enemy_group_codes == null) {
          _enemy_group_codes = new List<int>();
          var jalriren = enemy_group_pick_kinds;
          foreach(var pick_kind in jalriren) {
            var enemy_group_codes = MasterVO.Instance.EnemyGroupPickMasterVOs.Where(vo => vo.pick_kind == pick_kind).Select(vo => vo.enemy_group_code).ToList();
            _enemy_group_codes.AddRange(enemy_group_codes);
          }
        }
        return _enemy_group_codes;
      }
    }

    List<EnemyGroupData> _enemyGroupDataList;
    /// <summary>
    /// isRare comes from the pick row, not the group, so one group can appear once as rare and once
    /// as not.
    /// </summary>
    public struct EnemyGroupData {
      public EnemyGroupMasterVO enemyGroupMasterVO;
      public bool isRare;
    }

    public List<EnemyGroupData> GetEnemyGroupDataList() {
      if (_enemyGroupDataList == null) {
        _enemyGroupDataList = new List<EnemyGroupData>();
        var jalriren = enemy_group_pick_kinds;
        foreach (var pick_kind in jalriren) {
          var enemy_group_codes = MasterVO.Instance.EnemyGroupPickMasterVOs.Where(vo => vo.pick_kind == pick_kind).ToList();
          foreach (var item in enemy_group_codes) {
            var data = new EnemyGroupData();
            data.enemyGroupMasterVO = MasterVO.Instance.EnemyGroupMasterDic[item.enemy_group_code];
            data.isRare = item.isRareEnemy;
            _enemyGroupDataList.Add(data);
          }
        }
      }
      return _enemyGroupDataList;
    }

    List<DropItemData> _dropItemDataList;
    public struct DropItemData {
      public DropItem dropItem;
      public bool isRare;
    }

    /// <summary>
    /// Each drop inherits the isRareEnemy flag of the pick row that chose its group: a group with
    /// three drops picked by a rare row adds three rare entries.
    /// </summary>
    public List<DropItemData> GetDropItemDataList() {
      if (_dropItemDataList == null) {
        _dropItemDataList = new List<DropItemData>();
        var jalriren = enemy_group_pick_kinds;
        foreach (var pick_kind in jalriren) {
          var enemy_group_codes = MasterVO.Instance.EnemyGroupPickMasterVOs.Where(vo => vo.pick_kind == pick_kind).ToList();
          foreach (var item in enemy_group_codes) {
            var dropItems = MasterVO.Instance.EnemyGroupMasterDic[item.enemy_group_code].drop_item_array;
            foreach (var drop in dropItems) {
              var data = new DropItemData();
              data.dropItem = drop;
              data.isRare = item.isRareEnemy;
              _dropItemDataList.Add(data);
            }
          }
        }
      }
      return _dropItemDataList;
    }

    /// <summary>
    /// Falls back to NORMAL when region_code is missing; the other region-based members index
    /// regionMasterDic directly.
    /// </summary>
    public int region_kind {
      get {
        if (App.core.regionMasterDic.Keys.Contains(region_code)) {
          return App.core.regionMasterDic[region_code].kind;
        }
        return (int)RegionMasterVO.KIND.NORMAL;
      }
    }

    /// <summary>
    /// An area opens once the relevant progress pointer has reached it: in a NORMAL region with
    /// current_area_code 105, codes up to 105 open and 106 does not.
    /// </summary>
    public bool ableToEnter {
      get {
        RegionMasterVO region = App.core.regionMasterDic[region_code];
        var jalriren = region.kind;
        switch (jalriren) {
          case (int)RegionMasterVO.KIND.NORMAL:
            return (App.core.playerVO.current_area_code >= code);
          case (int)RegionMasterVO.KIND.UNIT:
            // ステージを解放するのに必須の職業コードを満たしているか
            UnitVO unit = App.core.unitVOs.Find((vo) => vo.shikihime_code == region.required_shikihime_code);
            // The unit's job_code must reach required_job_code, and the per-region progress in
            // charRegions must have reached this area.
            if (unit != null) {
              if (required_job_code <= unit.job_code) {
                RegionVO regionVO = App.core.playerVO.charRegions.FirstOrDefault((vo) => vo.region_code == region_code);
                if (regionVO.current_area_code >= code) {
                  return true;
                }
              }
            }
            return false;
          // The region's last area, taken in AreaMasterDic value order, is refused once the
          // tower's current area already appears in the player's areas list.
          case (int)RegionMasterVO.KIND.TOWER: {
              if (!App.core.playerVO.towers.Keys.Contains(region.tower_code)) {
                return false;
              }
              TowerVO tower = App.core.playerVO.towers[region.tower_code];
              var areaMasters = MasterVO.Instance.AreaMasterDic.Values.Where(vo => vo.region_code == region_code).ToList();
              var lastArea = areaMasters.Last().code;
              if (lastArea == code) {
                var areaCodes = App.core.playerVO.areas.Select(area => area.area_code);
                if (areaCodes.Contains(tower.current_area_code)) {
                  return false;
                }
              }
              return (tower.current_area_code >= code);
            }
          case (int)RegionMasterVO.KIND.EVENT: {
              if (!App.core.playerVO.events.Keys.Contains(region.event_code)) {
                return false;
              }
              EventVO eventVO = App.core.playerVO.events[region.event_code];
              return (eventVO.current_area_code >= code);
            }
          case (int)RegionMasterVO.KIND.SUBSTORY: {
              if (!App.core.playerVO.sub_stories.Keys.Contains(region.sub_story_code)) {
                return false;
              }
              SubStoryVO substoryVO = App.core.playerVO.sub_stories[region.sub_story_code];
              return (substoryVO.current_area_code >= code);
            }
          // Any other region kind denies entry.
          default:
            return false;
        }
      }
    }

    /// <summary>
    /// A single-area region is both first and last; each read scans all of areaMasterDic.
    /// </summary>
    public bool isEndOfRegion {
      get {
        return App.core.areaMasterDic.Count(vo => vo.Value.region_code == region_code && vo.Value.code > code) == 0;
      }
    }
    public bool isFirstOfRegion {
      get {
        return App.core.areaMasterDic.Count(vo => vo.Value.region_code == region_code && vo.Value.code < code) == 0;
      }
    }
    public bool isInstantBattleArea {
      get {
        return kind == (int)KIND.INSTANT_BATTLE || kind == (int)KIND.CLEAR_BY_LOSE || kind == (int)KIND.GARDEN_BATTTLE;
      }
    }

    public bool isTowerArea {
      get {
        var region = App.core.regionMasterDic[region_code];
        return (region.kind == (int)RegionMasterVO.KIND.TOWER);
      }
    }

    /// <summary>
    /// 進行条件を満たさなかった場合は、必要なレアリティ
    /// 条件を満たしているか職業条件がない場合は、-1
    /// </summary>
    public int CheckRequiredJobCode {
      get {
        RegionMasterVO region = App.core.regionMasterDic[region_code];
        var required_unit_rarity = -1;
        // Only UNIT regions can fail; NORMAL and every other kind stay at -1. Example:
        // required_job_code 3 with a unit at job_code 2 returns required_rarity.
        switch (region.kind) {
          case ((int)RegionMasterVO.KIND.NORMAL):
            break;
          case ((int)RegionMasterVO.KIND.UNIT):
            // ステージを解放するのに必須の職業コードを満たしているか
            UnitVO unit = App.core.unitVOs.FirstOrDefault(vo => vo.shikihime_code == region.required_shikihime_code);
            // A player who owns no unit of the required kind does not meet the condition.
            if (unit == null || required_job_code > unit.job_code) {
              required_unit_rarity = required_rarity;
            }
            break;
        }
        return required_unit_rarity;
      }
    }

    /// <summary>
    /// This is a 1-based position by code order, and codes need not be contiguous: in a region with
    /// codes 201, 202 and 205, area 205 gives 2 + 1 = 3.
    /// </summary>
    public int areaNum {
      get {
        return App.core.areaMasterDic.Count(vo => vo.Value.region_code == region_code && vo.Value.code < code) + 1;
      }
    }
  }
}
