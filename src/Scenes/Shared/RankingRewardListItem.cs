/*
 * Builds one row of the ranking reward list: a rank range label, a trophy and background chosen by
 * index, and a horizontal strip of reward items. If the strip is wider than its parent, Initialize
 * builds a second copy of the strip and places it just to the right of the first. Update then
 * moves both copies left every frame. Once a copy passes _basePosition, it jumps to 100 units past
 * the other copy's end, which makes the strip loop. Update only scrolls while the second copy is
 * active, which Initialize sets when the strip overflows.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;

namespace Scenes.Shared
{
  public class RankingRewardListItem : MonoBehaviour
  {
    [SerializeField] GameObject _trophyGroupGO = null;
    [SerializeField] Text _rankRange = null;
    [SerializeField] LayoutElement _layoutElement = null;
    [SerializeField] Image _rangeBg = null;
    [SerializeField] Image _bg = null;
    [SerializeField] Transform _rewardList = null;
    [SerializeField] GameObject _rewardListItemGO = null;
    [SerializeField] Sprite _bgGold = null;
    [SerializeField] Sprite _bgSilver = null;
    [SerializeField] Sprite _bgBronze = null;
    [SerializeField] Sprite _bgNormal = null;
    [SerializeField] float _scrollSpeed = 0f;
    [SerializeField] RectTransform _secondRewardRect = null;

    /// <summary>
    /// Left limit for scrolling: the first strip's starting x minus its width. For example, x 0 and
    /// width 500 give -500.
    /// </summary>
    Vector2 _basePosition = Vector2.zero;

	  /// <summary>
	  /// The index is 0-based: 0, 1 and 2 get gold, silver and bronze, and any other index gets the
	  /// normal background with no trophy.
	  /// </summary>
	  public void Initialize(RankingRewardMasterVO masterVO, int index)
    {
      _rankRange.text = masterVO.rank_renge;
      SetRank(index);
      if(SetRewardList(masterVO.items, _rewardList))
      {
        _secondRewardRect.gameObject.SetActive(true);
        // Read after the first SetRewardList, so sizeDelta already holds the computed strip width.
        RectTransform rectTransform = _rewardList.GetRectTransform();
        _basePosition = new Vector2(rectTransform.anchoredPosition.x - rectTransform.sizeDelta.x, rectTransform.anchoredPosition.y);
        SetRewardList(masterVO.items, _secondRewardRect.transform);
        // Places the second copy right after the first: its x becomes the first strip's x plus its
        // own width plus 100.
        SetPosition(_secondRewardRect, rectTransform.anchoredPosition.x);
      }
    }

    void SetRank(int index)
    {
      Sprite tempSprite;
      switch (index)
      {
        case 0:
          // Trophy children are only switched on here, never off, so this relies on a fresh row
          // instance.
          _trophyGroupGO.FindDeep("Gold", true).SetActive(true);
          _rangeBg.sprite = tempSprite = _bgGold;
          _bg.sprite = tempSprite;
          break;
        case 1:
          _trophyGroupGO.FindDeep("Silver", true).SetActive(true);
          _rangeBg.sprite = tempSprite = _bgSilver;
          _bg.sprite = tempSprite;
          break;
        case 2:
          _trophyGroupGO.FindDeep("Bronze", true).SetActive(true);
          _rangeBg.sprite = tempSprite = _bgBronze;
          _bg.sprite = tempSprite;
          break;
        default:
          _rangeBg.sprite = tempSprite = _bgNormal;
          _bg.sprite = tempSprite;
          break;
      }
    }

    bool SetRewardList(List<RankingRewardItemMasterVO> itemVOs, Transform parentList)
    {
      // Starts with 10 units of padding, then adds the width of each item that is shown.
      float listWidth = 10;
      for (int i = 0; i < itemVOs.Count; i++)
      {
        // Items with no entry in itemMasters are skipped and add no width.
        if (!Jalriren.Core.App.core.itemMasters.ContainsKey(itemVOs[i].item_code))
        {
          continue;
        }
        var itemMasterVO = Jalriren.Core.App.core.itemMasters[itemVOs[i].item_code];

        var listItemGO = GameObject.Instantiate(_rewardListItemGO, parentList, false);
        listItemGO.SetActive(true);
        listItemGO.FindDeep("ItemIcon").GetComponent<ItemIcon>().Initialize(itemMasterVO, null);
        // The last entry gets no separator and the others end with "、". The test uses the list
        // index, so if the final item is skipped, the previous entry keeps its separator.
        if (i + 1 >= itemVOs.Count)
        {
          listItemGO.FindDeep("Amount").GetComponent<Text>().text = itemVOs[i].amount + "個";
        }
        else
        {
          listItemGO.FindDeep("Amount").GetComponent<Text>().text = itemVOs[i].amount + "個、";
        }

        // Entry width is the text's preferred width plus the icon width; for example, 40 + 60 =
        // 100.
        float PanelWidth = listItemGO.FindDeep("Amount").GetComponent<Text>().preferredWidth + listItemGO.FindDeep("ItemIcon").GetComponent<RectTransform>().sizeDelta.x;
        listWidth += PanelWidth;

        listItemGO.GetComponent<RectTransform>().sizeDelta = new Vector2(PanelWidth, listItemGO.GetComponent<RectTransform>().sizeDelta.y);
      }
      // The height comes from this row's own RectTransform.
      parentList.GetComponent<RectTransform>().sizeDelta = new Vector2(listWidth, this.GetComponent<RectTransform>().sizeDelta.y);
      // Always compares with the parent of _rewardList, whichever list was built. Initialize
      // ignores the result of the second call.
      return listWidth > _rewardList.parent.GetRectTransform().sizeDelta.x;
    }

    void Update()
    {
      if (_secondRewardRect.gameObject.activeSelf)
      {
        RectTransform rectTransform = _rewardList.GetComponent<RectTransform>();
        // Both copies move by _scrollSpeed * deltaTime; for example, speed 50 over 0.02 s moves 1
        // unit.
        rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x - _scrollSpeed * Time.deltaTime, rectTransform.anchoredPosition.y);
        _secondRewardRect.anchoredPosition = new Vector2(_secondRewardRect.anchoredPosition.x - _scrollSpeed * Time.deltaTime, _secondRewardRect.anchoredPosition.y);
        // At most one copy is moved per frame, and the first strip is checked first.
        if (rectTransform.anchoredPosition.x < _basePosition.x)
        {
          SetPosition(rectTransform, _secondRewardRect.anchoredPosition.x);
        }
        else if (_secondRewardRect.anchoredPosition.x < _basePosition.x)
        {
          SetPosition(_secondRewardRect, rectTransform.anchoredPosition.x);
        }
      }
    }

    /// <summary>
    /// Moves the rect to resetPos plus its own width plus a 100-unit gap, at the base y. For
    /// example, resetPos 200 and width 500 give 800.
    /// </summary>
    void SetPosition(RectTransform rectTransform, float resetPos)
    {
      float afterPos = resetPos + rectTransform.sizeDelta.x + 100;
      rectTransform.anchoredPosition = new Vector2(afterPos, _basePosition.y);
    }
  }
}
