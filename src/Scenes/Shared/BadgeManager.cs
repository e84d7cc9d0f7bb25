/*
 * Keeps one BadgeData per BadgeType in sync with the reactive properties of a BadgeVO.
 * SetSubscribes gives each type an icon and subscribes to its property, and every change updates
 * that entry's alpha, count or text. The change is pushed to the entry's BadgeModule if one has
 * registered. A module registering through SetBadgeModule receives the current data at once, so it
 * shows the current state whether it registers before or after values arrive. Awake must run first
 * because it creates every dictionary entry.
 */
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using System;
using System.Collections.Generic;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

namespace Scenes.Shared
{
  /// <summary>
  /// One instance per badge type, held both in the manager's dictionary and by the registered
  /// module.
  /// </summary>
  public class BadgeData
  {
    public BadgeModule badgeModule;
    public float alpha;
    public Sprite icon;
    public int num;
    public string text;
  }

  public class BadgeManager : MonoBehaviour
  {

    public enum BadgeType
    {
      UNIT,
      GACHA,
      QUEST,
      PRESENT,
      TOWER,
      INFORMATION,
      RAID_EVENT,
      RAID_TODAY,
      BINGO,
      TITLE,
      SCRATCH,
      LOTTERY
    };

    public Sprite _icon_new;
    public Sprite _icon_red;
    public Sprite _icon_event;
    public Sprite _icon_timer;

    private BadgeVO _badgeVO;

    /// <summary>
    /// Filled on first access by searching App's object hierarchy for a "BadgeManager" object,
    /// ignoring case.
    /// </summary>
    private static BadgeManager _instance;
    private Dictionary<BadgeType, BadgeData> _badgeDataDic = new Dictionary<BadgeType, BadgeData>();

    public static BadgeManager Instance
    {
      get
      {
        if (_instance == null)
        {
          _instance = App.Instance.gameObject.FindDeep("BadgeManager", ignoreCase: true).GetComponent<BadgeManager>();
        }
        return _instance;
      }
    }

    private void Awake()
    {
      // Adds one entry per enum value, so indexing by any BadgeType in the methods below finds an
      // entry.
      foreach (BadgeType badgeType in Enum.GetValues(typeof(BadgeType)))
      {
        _badgeDataDic.Add(badgeType, new BadgeData());
      }
    }

    public void SetSubscribes(BadgeVO badgeVO)
    {
      _badgeVO = badgeVO;

      // The icon also decides how values are read in Subscribe: the red icon treats ints as
      // counts, and the timer icon treats strings as text.
      Subscribe(BadgeType.UNIT, _badgeVO.nav_unit_property, _icon_new);
      Subscribe(BadgeType.GACHA, _badgeVO.nav_gacha_property, _icon_new);
      Subscribe(BadgeType.QUEST, _badgeVO.nav_quest_property, _icon_red);
      Subscribe(BadgeType.PRESENT, _badgeVO.home_present_property, _icon_red);
      Subscribe(BadgeType.TOWER, _badgeVO.home_tower_property, _icon_red);
      Subscribe(BadgeType.INFORMATION, _badgeVO.home_information_property, _icon_new);
      Subscribe(BadgeType.RAID_EVENT, _badgeVO.home_event_raid_property, _icon_event);
      Subscribe(BadgeType.RAID_TODAY, _badgeVO.home_todays_raid_property, _icon_timer);
      Subscribe(BadgeType.BINGO, _badgeVO.home_bingo_property, _icon_red);
      Subscribe(BadgeType.TITLE, _badgeVO.home_title_property, _icon_red);
      Subscribe(BadgeType.SCRATCH, _badgeVO.home_scratch_property, _icon_red);
      Subscribe(BadgeType.LOTTERY, _badgeVO.home_lottery_property, _icon_new);
    }

    /// <summary>
    /// Showing sets alpha to 1 but overwrites num only when it is nonzero and text only when it is
    /// non-null, so earlier values are kept. Hiding sets alpha to 0 and leaves num and text as they
    /// were.
    /// </summary>
    private void IconSet(bool isDisp, BadgeType badgeType, int num = 0, string text = null)
    {
      if (isDisp)
      {
        _badgeDataDic[badgeType].alpha = 1f;
        if (num != 0)
        {
          _badgeDataDic[badgeType].num = num;
        }
        if (text != null)
        {
          _badgeDataDic[badgeType].text = text;
        }
      }
      else
      {
        _badgeDataDic[badgeType].alpha = 0f;
      }

      if (_badgeDataDic[badgeType].badgeModule != null)
        _badgeDataDic[badgeType].badgeModule.SetManagerData(_badgeDataDic[badgeType]);
    }

    private void Subscribe<T>(BadgeType badgeType, ReactiveProperty<T> property, Sprite sprite)
    {
      _badgeDataDic[badgeType].icon = sprite;

      // Visible means the value differs from default(T), which is 0 for int, false for bool and
      // null for string.
      bool isDisp = !(EqualityComparer<T>.Default.Equals(property.Value, default(T)));
      if (!isDisp)
      {
        _badgeDataDic[badgeType].alpha = 0f;
      }

      property.Subscribe(x =>
      {
        bool isDisp_ = !(EqualityComparer<T>.Default.Equals(x, default(T)));
        // For example, an int 3 on QUEST gives alpha 1 and num 3. A later 0 gives alpha 0 but
        // leaves num at 3.
        if (x is int && sprite == _icon_red)
        {
          var x_ = (int)(object)x;
          IconSet(isDisp_, badgeType, num: x_);
        }
        else if (x is string && sprite == _icon_timer)
        {
          var x_ = (string)(object)x;
          IconSet(isDisp_, badgeType, text: x_);
        }
        else if (x is string && sprite == _icon_red)
        {
          var x_ = (string)(object)x;
          // An empty string with the red icon skips IconSet entirely, so neither the visibility
          // nor the text changes.
          if (x_ != string.Empty)
            IconSet(isDisp_, badgeType, text: x_);
        }
        else
        {
          IconSet(isDisp_, badgeType);
        }
      });
    }

    /// <summary>
    /// Keyed by the module's own _badgeType, so a later module of the same type replaces the
    /// earlier one.
    /// </summary>
    public void SetBadgeModule(BadgeModule badgeModule)
    {
      _badgeDataDic[badgeModule._badgeType].badgeModule = badgeModule;
      badgeModule.SetManagerData(_badgeDataDic[badgeModule._badgeType]);
    }
  }
}
