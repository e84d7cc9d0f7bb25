/*
 * A player's owned avatar with its stats and a drop bonus that lasts while App.Now is at or before
 * bonus_period.
 */
using System;
using Jalriren.Core;

namespace Jalriren.VO {
  public class AvatarVO {
    public int id;
    public int avatar_code;
    public int appearance_code;
    public int level;
    public int power; 
    public int physical_offence;
    public int physical_defence;
    public int magical_offence;
    public int magical_defence;
    public int hp;
    public int mp;
    public int mind; 
    public int agility; 
    public int double_ratio;
    public DateTime bonus_period;

    public AvatarMasterVO master {
      get {
        return MasterVO.Instance.AvatarMasterDic[avatar_code];
      }
    }

    public bool has_drop_bonus {
      get {
        return App.Now <= bonus_period;
      }
    }

    public int bonus_remain_day_count {
      get {
        if (!has_drop_bonus) return 0;

        // TimeSpan.Days truncates, so less than one day left gives 0 while the bonus is still
        // active.
        return (bonus_period - App.Now).Days;
      }
    }

    public int bonus_level {
      get {
        if (!has_drop_bonus) return 0;

        // Percentage rounded up: level 7 at ratio 30 gives 210 / 100 = 2.1, so 3.
        return (int)System.Math.Ceiling((float)(level * master.bonus_ratio) / 100);
      }
    }
  }
}
