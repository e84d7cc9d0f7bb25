/*
 * Edits one party of a given kind. The kind depends on which of raid code, tower, speed run or
 * hunting data Initialize received, and the party is looked up by kind and index in
 * App.core.partyVOs. Every change goes through UpdateData, which redraws the party strip and
 * rebuilds the paged grid of owned units from the current filter and sort. Clicking a grid icon
 * adds or removes that unit. The decide button sends the party through partyProxy.UpdateParty and,
 * in its callback, reconciles other parties of the same kind and replaces the stored entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniLinq;
using Jalriren.UI;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.SceneController;
using Scenes.Shared;

namespace Scenes.WorldMap
{
  /// <summary>
  /// パーティ編成画面
  /// </summary>
  public class PartyEditScreen : ScreenBase
  {
    const int UNIT_NUM_PER_PAGE = 18; // １ページに表示するユニットの数
    /// <summary>
    /// Current page, counted from 1; the navigation guards keep it between 1 and _totalPage.
    /// </summary>
    ReactiveProperty<int> _page = new ReactiveProperty<int>(1);
    ReactiveProperty<int> _totalPage = new ReactiveProperty<int>(1);
    PartyVO _partyVO;
    [SerializeField] PartyListItem _selectPartyListItem;
    [SerializeField] GameObject _sortWindowPrefab;
    [SerializeField] UnitFilterList _filterList;
    [SerializeField] GameObject _unitFaceIconPrefab;
    [SerializeField] GameObject _partyStatePrefab;
    [SerializeField] Transform _unitFaceIconParent;
    [SerializeField] RawImage _modalImage;
    [SerializeField] Button _rightPageButton;
    [SerializeField] Button _leftPageButton;
    [SerializeField] Text _sortText;
    [SerializeField] Text _ascendingText;
    List<UnitVO> _unitVOList = new List<UnitVO>();
    int _raidGroupCode;
    TowerVO _towerVO;
    SpeedRunVO _speedRunVO;
    HuntingVO _huntingVO;
    bool _displayAvatarBonus;
    Action _onDecideCallBack;
    /// <summary>
    /// 編成の種類
    /// </summary>
    int partyKind => _raidGroupCode != 0
      ? _raidGroupCode
      : _towerVO != null
        ? 1  // 塔
        : _speedRunVO != null
          ? 2
          : _huntingVO != null
            ? 3  // ハント
            : 0;


    /// <summary>
    /// Must run before any other member, because it sets the mode fields that partyKind and the
    /// icon builders read. Example: raidGroupCode 0, towerVO null and speedRunVO set give kind 2; a
    /// nonzero raidGroupCode takes precedence and is used as the kind itself.
    /// </summary>
    public void Initialize(int partyIndex, int raidGroupCode, TowerVO towerVO, SpeedRunVO speedRunVO, HuntingVO huntingVO, Action onDecideCallBack, bool displayAvatarBonus = false)
    {
      _onDecideCallBack = onDecideCallBack;
      _raidGroupCode = raidGroupCode;
      _towerVO = towerVO;
      _speedRunVO = speedRunVO;
      _huntingVO = huntingVO;
      _displayAvatarBonus = displayAvatarBonus;

      // Any filter change rebuilds the grid from page 1.
      _filterList.Initialize(() =>
      {
        CreateUnitFaceIcons();
        
      });

      // 指定した番号のパーティを表示
      var partyVO = App.core.partyVOs.FirstOrDefault(a => a.kind == partyKind && a.index == partyIndex);
      // When no stored party matches, a new empty PartyVO with this kind and index is edited, and
      // deciding will then add a new entry.
      if (partyVO != null)
        partyVO = partyVO.Clone();
      else
        partyVO = new PartyVO { kind = partyKind, index = partyIndex };

      // UpdateData receives the result of Clone rather than the entry in App.core.partyVOs, so
      // edits stay off the stored list until the decide callback puts _partyVO in its place.
      UpdateData(partyVO.Clone());


      // Speed runs use the raid modal background, as raid groups do.
      bool isRaidScene = _raidGroupCode != 0 || _speedRunVO != null;
      if (isRaidScene)
      {
        // モーダルをレイドのものにする
        _modalImage.texture = SceneLoader.Instance.uiAssets._raidMenuModal;
        _modalImage.color = Color.white;
      }
    }

    /// <summary>
    /// ユニット所持一覧・編成パーティを更新する
    /// </summary>
    void UpdateData(PartyVO partyVO, int page = 1)
    {
      _partyVO = partyVO;
      // Face icon clicks in the party strip are routed to OnClickFaceIconInParty, which removes
      // that unit.
      _selectPartyListItem.SetPartyData(partyVO, OnClickFaceIconInParty, _towerVO, _huntingVO, _displayAvatarBonus);
      
      CreateUnitFaceIcons(page);
    }

    /// <summary>
    /// 所持ユニットアイコンを生成する
    /// </summary>
    void CreateUnitFaceIcons(int page = 1)
    {
      ClearUnitFaceIcons();
      _unitVOList = GetUnitList();
      if(_unitVOList.Count > 0) {
        // Ceiling division: 37 units give 36/18+1 = 3 pages and 18 units give 17/18+1 = 1. An
        // empty list still counts as one page, so the page buttons stay hidden.
        _totalPage.Value = (_unitVOList.Count - 1) / UNIT_NUM_PER_PAGE + 1; //ユニットの数から割り出す
      } else {
        _totalPage.Value = 1;
      }
      UpdateUnitFaceIconsPage(page);
    }

    public void OnClickSortAcsendingButton()
    {
      UnitSortWindow.SortAcsendingChange();
      // Changing the sort order restarts the grid at page 1.
      CreateUnitFaceIcons();
    }


    void UpdateUnitFaceIconsPage(int page)
    {
      ClearUnitFaceIcons();
      // The page must be set before the button checks run, because both checks compare against it.
      _page.Value = page;

      _leftPageButton.gameObject.SetActive(AbleToLeftButton());
      _rightPageButton.gameObject.SetActive(AbleToRightButton());

      // Page 2 shows list items 18 to 35.
      var unitVOs = _unitVOList
                      .Skip((page - 1) * UNIT_NUM_PER_PAGE)
                      .Take(UNIT_NUM_PER_PAGE);

      foreach (var unitVO in unitVOs)
      {
        TowerUnitVO towerUnitVO = null;
        HuntingUnitVO huntingUnitVO = null;
        // Units with no saved tower or hunting entry get state converted from their UnitVO, so
        // every icon in these modes receives a state object. The tower check comes first, so
        // hunting data is ignored when tower data is present.
        if (_towerVO != null)
        { // 塔の場合は残りHP・SPに合わせる。
          towerUnitVO = _towerVO.units.FirstOrDefault(a => a.unit_id == unitVO.id);
          if (towerUnitVO == null)
            towerUnitVO = TowerUnitVO.ConvertFromUnitVO(unitVO);
        }
        else if(_huntingVO != null) {
          huntingUnitVO = _huntingVO.units.FirstOrDefault(a => a.unit_id == unitVO.id);
          if (huntingUnitVO == null)
            huntingUnitVO = HuntingUnitVO.ConvertFromUnitVO(unitVO);
        }

        var unitFaceIcon = GameObject.Instantiate(_unitFaceIconPrefab).GetComponent<UnitFaceIcon>();
        // The saved sort type is passed to every icon.
        unitFaceIcon.Initialize(unitVO, (SortType)SavableSingleton<SortStatus>.Instance.unit_sort_type, OnClickFaceIconInPage, towerUnitVO, huntingUnitVO, _displayAvatarBonus);
        unitFaceIcon.transform.SetParent(_unitFaceIconParent, false);

        // カラーリングの処理
        if (_towerVO != null && _towerVO.isDeadUnit(unitVO.id))
        { // 死んでたらグレーで表示
          unitFaceIcon.SetIconColor(Color.gray);
        }
        else if (_huntingVO != null && _huntingVO.isUsedUnit(unitVO.id))
        {
          unitFaceIcon.SetIconColor(Color.gray);
        }
        else
        {
          // 編成対象外のパーティの情報を取得
          var otherParties = App.core.partyVOs.Where(a => a.id != _partyVO.id && a.kind == partyKind);
          var otherPartyVOs = otherParties.ToList();
          otherPartyVOs.Add(_partyVO); // 編成中のパーティも検索対象にする
          var selectedIndex = otherPartyVOs.Find(delegate (PartyVO a)
          {
            return a.partyUnitVOs.Exists(delegate (PartyUnitVO partyUnitVO)
            {
              return partyUnitVO.unit_id == unitVO.id;
            });
          });

          //通常の編成で選ばれているユニットにパーティ番号のオーバーレイを表示する。
          var partyState = GameObject.Instantiate(_partyStatePrefab).GetComponent<PartyState>();
          partyState.transform.SetParent(unitFaceIcon.transform, false);
          // The other-party number overlay appears only when the holding party has a different
          // index from the one being edited.
          if (selectedIndex != null && selectedIndex.index != _partyVO.index)
          {
            partyState.SetOtherIndexIcon(selectedIndex.index);
          }

          //通常の編成で選ばれたユニットの色を指定
          var isPrior = _partyVO.partyUnitVOs.Find(delegate (PartyUnitVO a)
          {
            return a.unit_id == unitVO.id;
          });

          if (isPrior == null)
          {
            // カラーリングの処理　自パーティで組み込まれているもの以外は白
            unitFaceIcon.SetIconColor(Color.white);
          }
          else
          {
            // 自パーティで組み込まれているべきユニットのもの
            partyState.transform.SetParent(unitFaceIcon.transform, false);
            // Sibling index 1 places the frame directly after the icon's first child.
            partyState.transform.SetSiblingIndex(1);
            partyState.SetPartyFrame(_partyVO.index);

          }
        }
      }
    }

    void OnClickFaceIconInPage(UnitVO unitVO)
    {
      // Clicking a unit that is already in the party works as a toggle and removes it.
      var unit = _partyVO.unitVOs.FirstOrDefault(a => a.id == unitVO.id);
      if (unit != null)
      { // パーティに登録済のユニットの場合は編成から外す
        OnClickFaceIconInParty(unit);
        return;
      }
      // ユニットが3体編成されてたら以下処理を行わない
      if (_partyVO.partyUnitVOs.Count >= 3)
      {
        return;
      }
      // すでに倒されているユニットの場合は処理を行わない
      if (_towerVO != null && _towerVO.isDeadUnit(unitVO.id))
      {
        return;
      }
      // クエストで使用中の場合は処理をおこなわない
      if (_huntingVO != null && _huntingVO.isUsedUnit(unitVO.id))
      {
        return;
      }

      _partyVO.AddUnitVO(unitVO);
      // The redraw keeps the current page, so the grid does not jump back to page 1 after each
      // click.
      UpdateData(_partyVO, _page.Value);
    }

    void OnClickFaceIconInParty(UnitVO unitVO)
    {
      _partyVO.RemoveUnitVO(unitVO);
      UpdateData(_partyVO,  _page.Value);
    }

    void ClearUnitFaceIcons()
    {
      // Destroy takes effect at the end of the frame, so the removed icons stay under the parent
      // until then.
      foreach (Transform t in _unitFaceIconParent)
      {
        GameObject.Destroy(t.gameObject);
      }
    }

    List<UnitVO> GetUnitList()
    {
      // Refreshes the sort labels, then filters all owned units and sorts the filtered list.
      UnitSortWindow.SetSortText(_sortText,_ascendingText , isMenu:false);
      var filteredOwnUnitList = _filterList.GetFilteredList(App.core.unitVOs);
      
      var sortedList = UnitSortWindow.GetSortedList(filteredOwnUnitList );

      return sortedList;
    }

    /// <summary>
    /// 決定ボタン
    /// </summary>
    public void OnClickDecideButton()
    {
      // Local party data changes only inside the UpdateParty completion callback.
      App.proxy.partyProxy.UpdateParty(_partyVO, () =>
      {
        // memory is the stored version of this party from before editing. Its units that the
        // edited party dropped become garbageItems: a stored A,B edited to A,C gives garbage [B].
        var memory = App.core.partyVOs.FirstOrDefault(a => a.kind == partyKind && a.index == _partyVO.index);
        
        // この時点でmemoryにpartyUnitIdを保存しておく
        var garbageItems = memory == null
          ? new List<PartyUnitVO>()
          : memory.partyUnitVOs.FindAll(a => _partyVO.unitIds.Contains(a.unit_id) == false).ToList();
        
        // 自分のPartyVOに登録された全partyUnitVOに対して
        foreach (var partyUnitVO in _partyVO.partyUnitVOs)
        {
          // 全PartyVOのうち、partyUnitVOのunit_idを登録しているPartyVOを検索して取得する。
          var otherParty = App.core.partyVOs.FirstOrDefault(a => a.kind == partyKind && a.index != _partyVO.index && a.unitIds.Contains(partyUnitVO.unit_id));
          // When another party of the same kind holds the unit, its slot receives the next dropped
          // unit. So with garbage [B] and party 2 holding C, party 2's slot becomes B. Once the
          // garbage runs out, the unit is removed from that party instead.
          if (otherParty != null)
          { // 他にpartyUnitVOのunit_idを登録しているPartyVOがあった場合、一時保存してあったgarbageと交換する
                int usedPartyUnitIndex = otherParty.partyUnitVOs.FindIndex(a => a.unit_id == partyUnitVO.unit_id);
            if (garbageItems.Count != 0)
            {
              otherParty.partyUnitVOs[usedPartyUnitIndex].unit_id = garbageItems[0].unit_id;
              garbageItems.RemoveAt(0);
            }
            else
            {
              otherParty.RemoveUnitVO(otherParty.partyUnitVOs[usedPartyUnitIndex].unitVO);
              if (otherParty.partyUnitVOs.Count == 0)
              {
                // パーティから該当ユニットを削除した結果、そのパーティが0人編成になるなら削除する。
                App.core.selectedPartyVOs.Remove(otherParty);
              }
            }
          }
        }

        if (memory != null)
        {
          // Removing memory before adding _partyVO leaves a single entry for this kind and index.
          App.core.partyVOs.Remove(memory);
        }
        //_partyVOがあるかどうかを調べて削除　AddするとgameVOにあるほうを書き換える
        App.core.partyVOs.Add(_partyVO);

        // The caller's callback runs only after the stored list has been updated.
        _onDecideCallBack?.Invoke();
      });
    }

    /// <summary>
    /// キャンセルボタン
    /// </summary>
    public void OnClickCnacelButton()
    {
      ScreenManager.Return();
    }

    /// <summary>
    /// 右ページ送りボタン
    /// </summary>
    public void OnClickRightButton()
    {
      // The guard keeps _page at or below _totalPage.
      if (!AbleToRightButton())
      {
        return;
      }
      _page.Value++;
      UpdateUnitFaceIconsPage(_page.Value);
    }

    /// <summary>
    /// 左ページ送りボタン
    /// </summary>
    public void OnClickLeftButton()
    {
      if (!AbleToLeftButton())
      {
        return;
      }
      _page.Value--;
      UpdateUnitFaceIconsPage(_page.Value);
    }

    
    /// <summary>
    /// 右ページ送りができるかどうか
    /// </summary>
    bool AbleToRightButton()
    {
      return _totalPage.Value > _page.Value;
    }
    
    /// <summary>
    /// 左ページ送りができるかどうか
    /// </summary>
    bool AbleToLeftButton()
    {
      return _page.Value > 1;
    }

    /// <summary>
    /// ソート窓を開く
    /// </summary>
    public void OnClickSortButton()
    {
      // Confirming the sort window rebuilds the grid from page 1.
      var window = GameObject.Instantiate(_sortWindowPrefab).GetComponent<UnitSortWindow>();
      window.Initialize(() =>
      {
        CreateUnitFaceIcons();
      
      });
      window.SetCenter();
      WindowManager.OpenWithModal(window);
    }
  }
}
