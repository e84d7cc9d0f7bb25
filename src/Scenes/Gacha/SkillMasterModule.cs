/*
 * Fills a row of skill slots from a list of active-ability records and shows the name, level and
 * description of one selected ability. Initialize stores the list and calls the inherited Dispose.
 * It then fills the slots in list order through SetSkillListItem and selects the first entry.
 * SetDesctiption can be called again later to switch the selection, which also moves the cursor
 * onto that slot's icon.
 */
using Jalriren.VO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Scenes.UnitMenu;
using Jalriren.Core;

namespace Scenes.Gacha
{
  public class SkillMasterModule : SkillIconBase
  {

    [SerializeField]
    private GameObject[] _skillGOs;
    [SerializeField]
    private Text _titleText;
    [SerializeField]
    private Text _descriptionText;
    [SerializeField]
    private ScrollRect _descriptionScroll;
    [SerializeField]
    private GameObject _selectedCursor;

    private List<ActiveAbilityMasterVO> _abilityList = new List<ActiveAbilityMasterVO>();

    public void Initialize(List<ActiveAbilityMasterVO> abilityList)
    {
      _abilityList = abilityList;
      Dispose();

      if (_abilityList == null)
      {
        return;
      }

      int i = 0;

      // The i-th ability goes into the i-th slot, so the list must not be longer than _skillGOs;
      // for example, three abilities fill slots 0 to 2.
      foreach (ActiveAbilityMasterVO vo in _abilityList)
      {
        SetSkillListItem(_skillGOs[i], vo);
        i++;
      }

      //——　先頭要素を表示
      if (_abilityList.Count > 0)
      {
        SetDesctiption(0);
      }
    }

    /// <summary>
    /// The index must be valid for both _abilityList and _skillGOs. A null entry leaves the title,
    /// description and cursor unchanged.
    /// </summary>
    public void SetDesctiption(int index)
    {
      if (_abilityList[index] != null)
      {
        SetCursor(index);
        _titleText.text = _abilityList[index].name + " Lv." + _abilityList[index].level.ToString();
        // A ScrollRect vertical position of 1 is the top, so each new description starts scrolled
        // to its first line.
        _descriptionScroll.verticalNormalizedPosition = 1f;
        // Sets the text rect's height to the Text's flexibleHeight and keeps its width, before the
        // new text is assigned.
        _descriptionText.GetRectTransform().sizeDelta = new Vector2(_descriptionText.GetRectTransform().sizeDelta.x, _descriptionText.flexibleHeight);
        _descriptionText.text = _abilityList[index].description;
      }
    }

    private void SetCursor(int index)
    {
      // Passing false for worldPositionStays keeps the cursor's local layout under the slot's deep
      // "SkillIcon" child, and the zero anchoredPosition then pins it to that icon's anchor.
      _selectedCursor.transform.SetParent(_skillGOs[index].FindDeep("SkillIcon").transform, false);
      _selectedCursor.GetRectTransform().anchoredPosition = Vector3.zero;
    }
  }
}
