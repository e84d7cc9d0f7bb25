/*
 * Holds badge counts and flags for navigation and the home screen, each mirrored by a UniRx
 * ReactiveProperty that views can observe. The constructor creates every property from its field's
 * current value and then hands the instance to BadgeManager. Server JSON goes through UpdateBy,
 * which writes only the keys present and sets field and property together; the guild invitation
 * and information badges also have their own updaters.
 */
using System.Collections.Generic;
using Scenes.Shared;
using UniRx;
using LitJson;
using Jalriren.Core;
namespace Jalriren.VO {
  public class BadgeVO {
    public bool nav_unit;
    public int nav_quest;
    public int nav_gacha;
    public int home_present;
    public int home_tower;
    public bool home_event_raid;
    public string home_todays_raid;
    public bool home_guild_invitation;
    public int home_bingo;
    public int home_title;
    public string home_scratch;
    public bool home_lottery;

    /// <summary>
    /// Each property mirrors the field of the same name; every update in this class assigns both in
    /// one statement.
    /// </summary>
    public ReactiveProperty<bool> nav_unit_property;
    public ReactiveProperty<int> nav_quest_property;
    public ReactiveProperty<int> nav_gacha_property;
    public ReactiveProperty<int> home_present_property;
    public ReactiveProperty<int> home_tower_property;
    public ReactiveProperty<bool> home_event_raid_property;
    public ReactiveProperty<string> home_todays_raid_property;
    public ReactiveProperty<bool> home_guild_invitation_property;
    public ReactiveProperty<int> home_bingo_property;
    public ReactiveProperty<int> home_title_property;
    public ReactiveProperty<string> home_scratch_property;
    public ReactiveProperty<bool> home_lottery_property;

    public bool home_information;
    public ReactiveProperty<bool> home_information_property;

    /// <summary>
    /// At construction the fields still hold their defaults (false, 0 or null), so the properties
    /// start from those.
    /// </summary>
    public BadgeVO() {
      SetProperties();
    }

    private void SetProperties() {
      nav_unit_property = new ReactiveProperty<bool>(nav_unit);
      nav_quest_property = new ReactiveProperty<int>(nav_quest);
      nav_gacha_property = new ReactiveProperty<int>(nav_gacha);
      home_present_property = new ReactiveProperty<int>(home_present);
      home_tower_property = new ReactiveProperty<int>(home_tower);
      home_event_raid_property = new ReactiveProperty<bool>(home_event_raid);
      home_information_property = new ReactiveProperty<bool>(home_information);
      home_todays_raid_property = new ReactiveProperty<string>(home_todays_raid);
      home_guild_invitation_property = new ReactiveProperty<bool>(home_guild_invitation);
      home_bingo_property = new ReactiveProperty<int>(home_bingo);
      home_title_property = new ReactiveProperty<int>(home_title);
      home_scratch_property = new ReactiveProperty<string>(home_scratch);
      home_lottery_property = new ReactiveProperty<bool>(home_lottery);
      // Runs after every property has been created, so none is null when the manager receives this
      // instance.
      BadgeManager.Instance.SetSubscribes(this);
    }

    /// <summary>
    /// Keys absent from the JSON leave their badge unchanged; home_information is not read here and
    /// only changes through UpdateHomeInformation.
    /// </summary>
    public void UpdateBy(JsonData json) {
      ICollection<string> keys = json.Keys;
      if (keys.Contains("nav_unit")) {
        // The field is assigned first and its value then goes to the property; a UniRx
        // ReactiveProperty notifies subscribers only when the value differs from its current one.
        nav_unit_property.Value = nav_unit = (bool)json["nav_unit"];
      }
      if (keys.Contains("nav_quest")) {
        nav_quest_property.Value = nav_quest = (int)json["nav_quest"];
      }
      if (keys.Contains("nav_gacha")) {
        nav_gacha_property.Value = nav_gacha = (int)json["nav_gacha"];
      }
      if (keys.Contains("home_present")) {
        home_present_property.Value = home_present = (int)json["home_present"];
      }
      if (keys.Contains("home_tower")) {
        home_tower_property.Value = home_tower = (int)json["home_tower"];
      }
      if (keys.Contains("home_event_raid")) {
        home_event_raid_property.Value = home_event_raid = (bool)json["home_event_raid"];
      }
      if (keys.Contains("home_todays_raid")) {
        home_todays_raid_property.Value = home_todays_raid = (string)json["home_todays_raid"];
      }
      if (keys.Contains("home_guild_invitation")) {
        UpdateHomeGuildInvitation((bool)json["home_guild_invitation"]);
      }
      if (keys.Contains("home_bingo")) {
        home_bingo_property.Value = home_bingo = (int)json["home_bingo"];
      }
      if (keys.Contains("home_title")) {
        home_title_property.Value = home_title = (int)json["home_title"];
      }
      if (keys.Contains("home_scratch")) {
        home_scratch_property.Value = home_scratch = (string)json["home_scratch"];
      }
      if (keys.Contains("home_lottery")) {
        home_lottery_property.Value = home_lottery = (bool)json["home_lottery"];
      }
    }

    public void UpdateHomeGuildInvitation(bool invitation) {
      home_guild_invitation_property.Value = home_guild_invitation = invitation;
    }

    /// <summary>
    /// Shows the badge when information was never seen or was last seen before the given update
    /// time. Example: seen at 10:00 and updated at 11:00 gives true. Called without an argument,
    /// the update time is DateTime.MinValue, so only the never-seen case gives true.
    /// </summary>
    public void UpdateHomeInformation(System.DateTime lastUpdatedInformationAt = default(System.DateTime)) {
      var logined = LoginID.Instance;
      var lastSeenInformationAt = logined.lastSeenInformationAt;
      var result = (lastSeenInformationAt == default(System.DateTime) || lastSeenInformationAt < lastUpdatedInformationAt);
      home_information_property.Value = home_information = result;
    }
  }
}
