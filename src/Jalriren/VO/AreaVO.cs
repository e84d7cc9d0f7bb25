/*
 * Tracks a player's progress in one area: reward and mission times, where DateTime.MinValue means
 * not yet, plus wall_hp. The three *_now flags mark missions newly finished by the latest update;
 * SetMissionFinishedNow derives them by comparing a new snapshot with the previous one and writes
 * them onto this instance.
 */
using UnityEngine;
using System;
using Jalriren.Core;

namespace Jalriren.VO {
  public class AreaVO {
    public int area_code;
    public DateTime reward_received_at;
    public DateTime first_mission_finished_at;
    public DateTime second_mission_finished_at;
    public DateTime last_mission_finished_at;
    public int wall_hp;

    /// <summary>
    /// SetMissionFinishedNow assigns all three flags together.
    /// </summary>
    public bool first_mission_finished_now { get; set; }
    public bool second_mission_finished_now { get; set; }
    public bool last_mission_finished_now { get; set; }

    public bool is_received_reward {
      get {
        return reward_received_at != DateTime.MinValue;
      }
    }

    public bool is_finished_first_mission {
      get {
        return first_mission_finished_at != DateTime.MinValue;
      }
    }
    public bool is_finished_second_mission {
      get {
        return second_mission_finished_at != DateTime.MinValue;
      }
    }
    public bool is_finished_last_mission {
      get {
        return last_mission_finished_at != DateTime.MinValue;
      }
    }

    public AreaMasterVO master {
      get {
        return App.core.areaMasterDic[area_code];
      }
    }

    /// <summary>
    /// The mission index is 1-based: 1, 2 and 3 map to first, second and last, and any other value
    /// returns false.
    /// </summary>
    public bool IsFinishedMission(int index) {
      switch (index) {
        case 1:
          return is_finished_first_mission;
        case 2:
          return is_finished_second_mission;
        case 3:
          return is_finished_last_mission;
        default:
          break;
      }
      return false;
    }

    public bool IsFinishedAllMission() {
      return is_finished_first_mission && is_finished_second_mission && is_finished_last_mission;
    }

    public bool HasMissionFinishedNow() {
      return first_mission_finished_now || second_mission_finished_now || last_mission_finished_now;
    }

    public bool AllMissionFinishedNow() {
      return first_mission_finished_now && second_mission_finished_now && last_mission_finished_now;
    }

    /// <summary>
    /// Strict missions count every finished mission as new unless the previous snapshot had already
    /// finished all three. Otherwise only false-to-true changes count, and with no previous
    /// snapshot every finished mission counts. Example: before has missions 1 and 2 done and new
    /// has all three; strict sets all three flags, non-strict sets only the last.
    /// </summary>
    public void SetMissionFinishedNow(AreaVO newAreaVO, AreaVO beforeAreaVO = null) {
      bool _first = false, _second = false, _last = false;
      if (MasterVO.Instance.MissionMasterDic.ContainsKey(newAreaVO.master.mission_code) &&
         MasterVO.Instance.MissionMasterDic[newAreaVO.master.mission_code].strictly) {
        // 厳選
        _first = newAreaVO.is_finished_first_mission && (beforeAreaVO == null || !beforeAreaVO.IsFinishedAllMission());
        _second = newAreaVO.is_finished_second_mission && (beforeAreaVO == null || !beforeAreaVO.IsFinishedAllMission());
        _last = newAreaVO.is_finished_last_mission && (beforeAreaVO == null || !beforeAreaVO.IsFinishedAllMission());
      } else if (beforeAreaVO != null) {
        if (newAreaVO.is_finished_first_mission && !beforeAreaVO.is_finished_first_mission) {
          _first = true;
        }
        if (newAreaVO.is_finished_second_mission && !beforeAreaVO.is_finished_second_mission) {
          _second = true;
        }
        if (newAreaVO.is_finished_last_mission && !beforeAreaVO.is_finished_last_mission) {
          _last = true;
        }
      } else {
        _first = newAreaVO.is_finished_first_mission;
        _second = newAreaVO.is_finished_second_mission;
        _last = newAreaVO.is_finished_last_mission;
      }
      first_mission_finished_now = _first;
      second_mission_finished_now = _second;
      last_mission_finished_now = _last;
    }
    }
}
