/*
 * Shows one party as a row: a label, colour and texture chosen by party index, three face slots
 * and the summed power. Initialize stores the row and edit button callbacks, then calls
 * SetPartyData. PartyEditScreen also calls SetPartyData directly, with a face click handler, to
 * redraw after each change. Tower and hunting data, when given, supply saved unit state to each
 * face icon.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Scenes.Shared;
using Jalriren.VO;
using UniLinq;
using Jalriren.UI;
using Jalriren.Core;

namespace Scenes.WorldMap
{
  /// <summary>
  /// ワールドマップ編成リスト１項目
  /// </summary>
  public class PartyListItem : MonoBehaviour
  {
    PartyVO _partyVO;
    System.Action<PartyVO> _onClickEditButton;
    System.Action<PartyVO> _onClickListItem;
    TowerVO _towerVO = null;
    HuntingVO _huntingVO = null;
    bool _displayAvatarBonus;
    [SerializeField] private Text _partyText;
    [SerializeField] private Image _powerFrameImage;
    [SerializeField] private RawImage _partyTextFrame;
    [SerializeField] private GameObject _unitFaceIconPrefab;
    [SerializeField] private GameObject _freeUnitFaceIconPrefab;
    [SerializeField] private Transform _unitFaceIconParent;
    [SerializeField] private Text _totalPowerText;
    public void Initialize(PartyVO partyVO, System.Action<PartyVO> onClickListItem, System.Action<PartyVO> onClickEditButton, TowerVO towerVO = null, HuntingVO huntingVO = null, bool displayAvatarBonus = false)
    {
      _onClickEditButton = onClickEditButton;
      _onClickListItem = onClickListItem;
      
      _displayAvatarBonus = displayAvatarBonus;

      // No face click handler is passed here, so the icons in a plain list row get a null onClick.
      SetPartyData(partyVO, towerVO: towerVO, huntingVO:huntingVO, displayAvatarBonus: _displayAvatarBonus);
    }

    public void SetPartyData(PartyVO partyVO, System.Action<UnitVO> onClickUnitFaceIcon = null, TowerVO towerVO = null, HuntingVO huntingVO = null,  bool displayAvatarBonus = false)
    {
      _partyVO = partyVO;
      _towerVO = towerVO;
      _huntingVO = huntingVO;
      _displayAvatarBonus = displayAvatarBonus;

      var index = _partyVO.index;
      // The party index is used directly as an index into the label table and the colour table, so
      // it must fall within both tables.
      _partyText.text = UIConstValues.PARTY_NUM_TEXT[index];
      SetFrameColor(index);

      CreateUnitFaceIcons(onClickUnitFaceIcon);

      // 合計戦闘力を表示
      var totalPower = _partyVO.unitVOs.Sum(a => a.power);
      _totalPowerText.text = totalPower.ToString();
    }

    void SetFrameColor(int index)
    {
      var uiAsset = SceneLoader.Instance.uiAssets;
      Color color;
      ColorUtility.TryParseHtmlString(UIConstValues.PARTY_POWR_COLOR_TABLE[index], out color);
      _powerFrameImage.color = color;
      // The texture index wraps by modulo: with 4 textures, party index 5 uses texture 1.
      _partyTextFrame.texture = uiAsset.partyBase[index % uiAsset.partyBase.Length];
    }

    void CreateUnitFaceIcons(System.Action<UnitVO> onClickUnitFaceIcon)
    {
      ClearList();

      //登録順でできた子要素順しかかわらないため、UnitVOListを作って顔写真を貼り付けていく必要性がある
      var unitVOs = _partyVO.partyUnitVOs.OrderBy(a => a.unit_index).Select(a => a.unitVO).ToList();
      // There are always three slots: a two-unit party draws two faces in unit_index order and one
      // free icon.
      for (int i = 0; i < 3; i++)
      {
         
        if (i < unitVOs.Count)
        {
          var unitVO = unitVOs[i];

          TowerUnitVO towerUnitVO = null;
          HuntingUnitVO huntingUnitVO = null;
          // Unlike in PartyEditScreen, the tower and hunting lookups here are not exclusive, so
          // both are filled when both are set.
          if (_towerVO != null)
          {
            towerUnitVO = _towerVO.units.FirstOrDefault(a => a.unit_id == unitVO.id);
            if (towerUnitVO == null)
              towerUnitVO = TowerUnitVO.ConvertFromUnitVO(unitVO);
          }
          if (_huntingVO != null)
          {
            huntingUnitVO = _huntingVO.units.FirstOrDefault(a => a.unit_id == unitVO.id);
            if (huntingUnitVO == null)
              huntingUnitVO = HuntingUnitVO.ConvertFromUnitVO(unitVO);
          }

          var unitFaceIcon = GameObject.Instantiate(_unitFaceIconPrefab).GetComponent<UnitFaceIcon>();
          unitFaceIcon.Initialize(unitVO, onClick: onClickUnitFaceIcon, towerUnitVO: towerUnitVO, huntingUnitVO: huntingUnitVO, displayAvatarBonus: _displayAvatarBonus);
          unitFaceIcon.transform.SetParent(_unitFaceIconParent, false);
          // Only hunting use turns a face gray here; tower state is passed to the icon but does
          // not change its colour.
          if (_huntingVO != null && _huntingVO.isUsedUnit(unitVO.id)) {
            unitFaceIcon.SetIconColor(Color.gray);
          }
        }
        else
        {
          // ユニットが無い場合はフリーユニットを表示する
          var freeUnitIcon = GameObject.Instantiate(_freeUnitFaceIconPrefab);
          freeUnitIcon.transform.SetParent(_unitFaceIconParent, false);
        }
      }
    }

    public void OnClickThis()
    {
      _onClickListItem?.Invoke(_partyVO); //null条件演算子
    }

    public void OnClickEditButton()
    {
      _onClickEditButton?.Invoke(_partyVO);
    }

    void ClearList()
    {
      foreach (Transform t in _unitFaceIconParent)
      {
        GameObject.Destroy(t.gameObject);
      }
    }
  }
}
