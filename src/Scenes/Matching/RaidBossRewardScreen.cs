/*
 * Shows what a raid boss drops at one difficulty and what starting the raid costs, then hands the
 * choice to a callback supplied by the caller. Initialize picks the enemy group for the
 * difficulty, merges its drop entries into two lists and fills one row per entry. The Next and
 * secret room buttons both run CheckAbleToBattle before going on.
 */
using UniRx;

using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using Jalriren.Util;

using Scenes.Shared;

namespace Scenes.Matching
{
  public class RaidBossRewardScreen : ScreenBase
  {
    [SerializeField]
    private Text _bossNameText;
    [SerializeField]
    private Text _tribeText;
    [SerializeField]
    private Text _requireNumText;
    [SerializeField]
    private GameObject _requireAPIcon;
    [SerializeField]
    private ItemIcon _requireItemIcon;
    [SerializeField]
    private RawImage _difficulutyImage;
    [SerializeField]
    private EnemyUnitAssignment _enemyUnitAssignment;
    [SerializeField]
    private EnemyUnitIcon _enemyBossIcon;
    [SerializeField]
    private Material _alphaMaterial;
    [SerializeField]
    private Material _textAlphaMaterial;

    [SerializeField]
    private GameObject _dropListItem;

    [SerializeField]
    private GameObject _secretRoomKeyScreenPrefab;

    [SerializeField]
    private Transform _organizerDropListParent;

    [SerializeField]
    private Transform _participantDropListParent;

    private int _difficulty;
    private bool _displayAvatarBonus;
    private RaidMasterVO _raidMasterVO;

    /// <summary>
    /// Called with the raid, difficulty, bonus flag and a key string. The Next button passes an
    /// empty string, and the secret room screen is handed the callback itself.
    /// </summary>
    private System.Action<RaidMasterVO, int, bool, string> _onClickNextButtonCallBack;

    /// <summary>
    /// difficulty is used directly as the icon index and enum value, but minus one as the group
    /// code index. So 1 picks easy_enemy_group_code, and the value must stay within 1 to 6.
    /// </summary>
    public void Initialize(RaidMasterVO raidMasterVO, int difficulty, System.Action<RaidMasterVO, int, bool, string> onClickNextButtonCallBack)
    {
      _difficulty = difficulty;
      _raidMasterVO = raidMasterVO;
      _onClickNextButtonCallBack = onClickNextButtonCallBack;


      int[] enemyGroupCodeArray =
      {
        _raidMasterVO.easy_enemy_group_code,
        _raidMasterVO.normal_enemy_group_code,
        _raidMasterVO.hard_enemy_group_code,
        _raidMasterVO.very_hard_enemy_group_code,
        _raidMasterVO.super_hard_enemy_group_code,
        _raidMasterVO.extreme_hard_enemy_group_code
      };

      _enemyUnitAssignment.SetData(_raidMasterVO.EnemyUnitMasterFromDifficulty((RaidMasterVO.Difficulty)(difficulty)));
      _bossNameText.text = _raidMasterVO.enemyUnitMaster.name;
      _difficulutyImage.texture = SceneLoader.Instance.uiAssets._raidDifficultyIcons[difficulty];

      _enemyBossIcon.Initialize(_raidMasterVO.enemyUnitMaster);

      UpdateRequiredItem();

      var enemyGroupMasterVO = App.core.enemyGroupMasterVOs[enemyGroupCodeArray[difficulty - 1]];
      _displayAvatarBonus = enemyGroupMasterVO.hasBonusDropItem();
      List<DropItem> dropItems = new List<DropItem>();
      List<DropItem> organizerDropItems = new List<DropItem>();
      // Common and organizer entries are merged by item_code, keeping the higher ratio: common
      // entries for item 10 at 200 and then 350 become one row at 350. Bonus entries go into both
      // lists unmerged.
      foreach (var drop_item in enemyGroupMasterVO.drop_item_array)
      {
        // Stays true until an earlier entry with the same item_code is found.
        bool continue_flg = true;

        switch (drop_item.drop_type)
        {
          case DropItem.TYPE_COMMON:
            foreach (var base_item in dropItems)
            {
              if (base_item.item_code == drop_item.item_code)
              {
                if(base_item.drop_ratio < drop_item.drop_ratio)
                {
                  // The kept entry is the master's own DropItem, so its drop_ratio is raised in
                  // place.
                  base_item.drop_ratio = drop_item.drop_ratio;
                }
                continue_flg = false;
              }
            }  
            if(continue_flg){
              dropItems.Add(drop_item);
            }
            break;
          case DropItem.TYPE_ORGANIZER:
            foreach (var base_item in organizerDropItems)
            {
              if (base_item.item_code == drop_item.item_code)
              {
                if(base_item.drop_ratio < drop_item.drop_ratio)
                {
                  base_item.drop_ratio = drop_item.drop_ratio;
                }
                continue_flg = false;
              }
            }  
            if(continue_flg){
              organizerDropItems.Add(drop_item);
            }
            break;
          case DropItem.TYPE_BONUS:
            dropItems.Add(drop_item);
            organizerDropItems.Add(drop_item);
            break;
          default:
            break;
        }
      }

      // The second sort is stable and decides first, so bonus items lead and ties keep item_code
      // descending. For example, bonus 5, common 9 and common 3 come out in that order.
      foreach (var drop_item in dropItems.OrderByDescending (a => a.item_code).OrderByDescending (__ => __.drop_type == DropItem.TYPE_BONUS)) {
        Transform listItem = Instantiate (_dropListItem).transform;
        listItem.GetComponent<DropListItem> ().Initialize (drop_item, _alphaMaterial, _textAlphaMaterial);
        listItem.SetParent (_organizerDropListParent, false);
      }

      foreach (var drop_item in organizerDropItems.OrderByDescending (a => a.item_code).OrderByDescending (__ => __.drop_type == DropItem.TYPE_BONUS)) {
        Transform listItem = Instantiate (_dropListItem).transform;
        listItem.GetComponent<DropListItem> ().Initialize (drop_item, _alphaMaterial, _textAlphaMaterial);
        listItem.SetParent (_participantDropListParent, false);
      }

    }

    /// <summary>
    /// Item raids show the item count and item icon; other raids show the AP cost with the AP icon.
    /// </summary>
    private void UpdateRequiredItem()
    {
      if (_raidMasterVO.able_to_use_item)
      {
        _requireNumText.text = _raidMasterVO.required_item_num.ToString();
        _requireAPIcon.SetActive(false);
        _requireItemIcon.SetItemIcon(App.core.itemMasters[_raidMasterVO.required_item_code].asset_bundle_icon_path);
        _requireItemIcon.gameObject.SetActive(true);
      }
      else 
      {
        _requireNumText.text = _raidMasterVO.required_ap.ToString();
        _requireAPIcon.SetActive(true);
        _requireItemIcon.gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// Shows a message and returns false when a kind 1 raid is no longer playable, or when a
    /// non-item raid needs more AP than the player has. Item counts are not checked here.
    /// </summary>
    public bool CheckAbleToBattle()
    {
      if (!_raidMasterVO.playable && _raidMasterVO.kind == 1)
      {
        ConfirmWindow window = ConfirmWindow.Build("確認", "本日はこれ以上挑戦できません", null, "閉じる");
        WindowManager.OpenWithModal(window);
        return false;
      }

      if(!_raidMasterVO.able_to_use_item && _raidMasterVO.required_ap > App.core.playerVO.ap)
      {
        ConfirmWindow window = ConfirmWindow.Build("確認", "募集に必要な行動力が足りません", null, "閉じる");
        WindowManager.OpenWithModal(window);
        return false;
      }
      return true;
    }

    public void OnClickNextButton() {  
      if (!CheckAbleToBattle()) return;
      _onClickNextButtonCallBack.Invoke(_raidMasterVO, _difficulty, _displayAvatarBonus, string.Empty);
    }

    public void OnClickSecretRoomButton() {
      if (!CheckAbleToBattle()) return;

      // The secret room screen gets the same raid data and callback and is opened through
      // ScreenManager.
      SecretRoomKeyScreen screen = Instantiate(_secretRoomKeyScreenPrefab).GetComponent<SecretRoomKeyScreen>();
      screen.InitializeAsOwner(_raidMasterVO, _difficulty, _displayAvatarBonus, _onClickNextButtonCallBack);
      ScreenManager.Open(screen, false, true, true, true);
    }

  }
}
