/*
 * Runs the gacha menu screen. It lists the open, visible gachas and shows the selected one's
 * banner, rotating featured items, currency and single or ten-shot price buttons. It sends pulls
 * to the gacha proxy and then plays a result movie. The selection is stored through
 * selectedGachaCode, whose setter clears the cached master and currency lookups; the
 * currentGachaMaster and currentCurrencyItemMaster getters then refill those caches lazily.
 * Initialize runs before the scene is entered and builds the list first, because the button and
 * info refreshes that follow it read the selected master. Update polls the free-pull countdown
 * every frame and, while _switchCharMove is set, advances the featured item every CHANGE_VIEW_TIME
 * seconds; asset loads are collected in _loadSubscriptions and disposed on each item change and on
 * teardown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.UI;
using Jalriren.VO;
using Jalriren.Core;
using Scenes.Gacha;
using Scenes.Shared;
using Scenes.Shop;

namespace Jalriren.SceneController {
  /// <summary>
  /// Scene controller for the "GachaMenu" scene. Nearly all of its state depends on the selected
  /// gacha code.
  /// </summary>
  public class GachaMenuSceneController : SceneControllerBase {
    /// <summary>能力表示数</summary>
    public const int ABILITY_NUM = 3;
    /// <summary>トークをシフトさせる時間</summary>
    public const int CHANGE_VIEW_TIME = 5;

    /// <summary>ガチャチュートリアルコード</summary>
    private const int GACHA_TUTORIAL_CODE = 107;
    /// <summary>ガチャ種別：ショップ</summary>
    private const int GACHA_KIND_SHOP = 2;
    /// <summary>アイテム種別：鍵輪</summary>
    private const int ITEM_KIND_KEY_RING = 1;
    /// <summary>アイテム種別：マルチラピス</summary>
    private const int ITEM_KIND_MULTI_LAPIS = 3;
    /// <summary>アイテム種別：ラピス</summary>
    private const int ITEM_KIND_LAPIS = 6;
    /// <summary>アイテム種別：レイドキー</summary>
    private const int ITEM_KIND_RAID_KEY = 13;
    /// <summary>アイテム種別：色neki本体</summary>
    private const int ITEM_KIND_SHIKIHIME_PIECE = 120;
    /// <summary>アイテム種別：アバター</summary>
    private const int ITEM_KIND_AVATAR = 130;

    [SerializeField] private GameObject _gachaItemInfoGO;
    [SerializeField] private GameObject _unitInfoGO;
    [SerializeField] private GameObject _avatarInfoGO;
    [SerializeField] private GameObject _keyRingInfoGO;
    [SerializeField] private GameObject _singleGachaGroupGO;
    [SerializeField] private GameObject _chainGachaGroupGO;
    [SerializeField] private GameObject _unitViewGO;
    [SerializeField] private GameObject _unitShadowViewGO;
    [SerializeField] private GameObject _rarityGO;
    /// <summary>アイテム情報</summary>
    [SerializeField] private GameObject _itemInfo;
    [SerializeField] private Text _gachaCatalogButtonText;
    /// <summary>確率一覧ボタン</summary>
    [SerializeField] private GameObject _gachaCatalogButtonGO;
    /// <summary>ガチャリストアイテムプレハブ</summary>
    [SerializeField] private GameObject _gachaListItemPrefab;
    /// <summary>ガチャリストコンテンツ</summary>
    [SerializeField] private GameObject _gachaListContent;
    /// <summary>ムービープレハブ</summary>
    [SerializeField] private GameObject _gachaMoviePrefab;
    /// <summary>ガチャ確率一覧プレハブ</summary>
    [SerializeField] private GameObject _gachaCatalogWindowPrefab;
    /// <summary>色neki詳細プレハブ</summary>
    [SerializeField] private GameObject _shikihimeDetailWindowPrefab;
    /// <summary>鍵輪情報プレハブ</summary>
    [SerializeField] private GameObject _keyRingInfoWindowPrefab;
    /// <summary>アバター情報プレハブ</summary>
    [SerializeField] private GameObject _avatarInfoWindowPrefab;
    /// <summary>ガチャ演出テクスチャ</summary>
    [SerializeField] private WWWTexture _pickupWWWTexture;
    /// <summary>告知バナー</summary>
    [SerializeField] private WWWTexture _banner;

    /// <summary>現在表示しているトーク番号</summary>
    private int _currentRecommendedViewIndex;
    /// <summary>トークシフト経過時間</summary>
    private float _recommendedViewTime;
    /// <summary>現在表示対象アイテム</summary>
    private ItemMasterVO _currentItemMasterVO;
    /// <summary>現在表示対象色neki</summary>
    private ShikihimeMasterVO _currentShikihimeMasterVO;
    /// <summary>現在表示対象ジョブ</summary>
    private JobMasterVO _currentJobMasterVO;
    /// <summary>現在表示対象アクティブスキル詳細</summary>
    private List<ActiveAbilityMasterVO> _currentActiveAbilityMasterVOs;
    /// <summary>現在表示対象鍵輪</summary>
    private KeyRingMasterVO _currentKeyRingMasterVO;
    /// <summary>現在ガチャリストで表示しているガチャ</summary>
    private GameObject _currentListItemGO;
    /// <summary>レアリティ星</summary>
    private GameObject _rarityStarGO;
    /// <summary>ロード結果リスト</summary>
    private List<IDisposable> _loadSubscriptions = new List<IDisposable>();
    /// <summary>現在選択しているガチャコード</summary>
    private int _selectedGachaCode;
    /// <summary>チュートリアルかどうか</summary>
    private bool _isTutorial;

    /// <summary>現在のガチャマスタ</summary>
    private GachaMasterVO _currentGachaMaster;
    /// <summary>現在のガチャのお金アイテムマスタ</summary>
    private ItemMasterVO _currentCurrencyItemMaster;
    /// <summary>ガチャキャラのアニメーションスイッチ</summary>
    private bool _switchCharMove = true;
    /// <summary>色nekiシフトアニメーションScript</summary>
    private GoTweenChain _currentSwitchChain;

    #region Property

    /// <summary>
    /// Must match the scene name that Load passes to LoadSceneAsync.
    /// </summary>
    public override string sceneName { get { return "GachaMenu"; } }
    /// <summary>
    /// Returning to this scene goes through Load, so gacha info is refreshed from the server before
    /// the scene reopens.
    /// </summary>
    public override Action returnThisScene
    {
      get { return Load; }
    }
    public override string bgmName { get { return "gacha"; } }
    public override bool ableToReturnButton
    {
      get
      {
        return true;
      }
    }
    /// <summary>現在選択しているガチャコード</summary>
    private int selectedGachaCode
    {
      // Clearing both caches makes the lazy getters resolve the master and currency again for the
      // new code on their next read.
      set {
        _currentGachaMaster = null;
        _currentCurrencyItemMaster = null;
        _selectedGachaCode = value;
      }
      get { return _selectedGachaCode; }
    }
    /// <summary>現在のガチャマスタ</summary>
    private GachaMasterVO currentGachaMaster
    {
      get
      {
        // When the code is not in gachaMasterDic, nothing is cached, the getter returns null, and
        // the lookup is retried on every later access.
        if (_currentGachaMaster == null && App.core.gachaMasterDic.Keys.Contains(_selectedGachaCode)) {
          _currentGachaMaster = App.core.gachaMasterDic[_selectedGachaCode];
        }
        return _currentGachaMaster;
      }
    }
    /// <summary>現在のガチャのお金アイテムマスタ</summary>
    private ItemMasterVO currentCurrencyItemMaster
    {
      get
      {
        // The currency depends on the gacha master, so it stays null until a master resolves and
        // its currency_item_code exists in itemMasters.
        if (_currentCurrencyItemMaster == null && currentGachaMaster != null &&
            App.core.itemMasters.Keys.Contains(currentGachaMaster.currency_item_code)) {
          _currentCurrencyItemMaster = App.core.itemMasters[currentGachaMaster.currency_item_code];
        }
        return _currentCurrencyItemMaster;
      }
    }

    #endregion

    protected override void Awake()
    {
      base.Awake();
      // Hooked to onBeforeEnter so the list and panels are filled before the scene becomes
      // visible.
      onBeforeEnter += Initialize;
    }

    protected override void Update()
    {
      base.Update();

      // Runs every frame so the free-pull countdown text and the switch between the free and paid
      // single button stay current.
      UpdateFreeInfo();

      // Set to false while the result movie plays, which pauses the featured-item rotation.
      if (!_switchCharMove) {
        return;
      }

      // The interval is subtracted rather than reset, so overshoot carries over. For example, 5.02
      // seconds becomes 0.02.
      if (_recommendedViewTime > CHANGE_VIEW_TIME) {
        _recommendedViewTime -= CHANGE_VIEW_TIME;
        _currentRecommendedViewIndex++;
        // Wraps to the first item. With 3 recommended codes, index 2 advances to 3 and is reset to
        // 0.
        if (_currentRecommendedViewIndex > currentGachaMaster.recommended_codes.Count - 1) {
          _currentRecommendedViewIndex = 0;
        }
        // With exactly one recommended item, the view is not reloaded, so the same character does
        // not replay its slide-in animation.
        if (currentGachaMaster.recommended_codes.Count != 1) {
          UpdateGachaRecommended();
        }
      }
      _recommendedViewTime += Time.deltaTime;
    }

    public static void Load()
    {
      // The scene loads only after UpdateGachaInfos calls back, so player gacha data is fresh when
      // Initialize runs.
      App.proxy.gachaProxy.UpdateGachaInfos(() => {
        SceneLoader.Instance.LoadSceneAsync("GachaMenu", true);
      });
    }

    public void Initialize()
    {
      // Before the gacha tutorial is unlocked, gacha code 7 is preselected. If that gacha is not
      // listed, InitializeList falls back to the first listed one.
      if (!(App.core.playerVO.IsUnlockTutorial(GACHA_TUTORIAL_CODE))) {
        selectedGachaCode = 7;
      }

      // The list comes first because it settles selectedGachaCode, which the button and info
      // refreshes depend on.
      InitializeList();
      UpdateGachaButtonGroups();
      UpdateInfo();

      // _isTutorial makes the ten-shot button skip its confirmation. Touch blocking is turned on
      // before Show and released in Show's second callback.
      if (!(App.core.playerVO.IsUnlockTutorial(GACHA_TUTORIAL_CODE))) {
        _isTutorial = true;
        TutorialPlayer.Instance.SetNotTouchModal(true);
        AppProxy.Instance.tutorialProxy.Show(GACHA_TUTORIAL_CODE, tutorialVO => {
          TutorialPlayer.Instance.Init(tutorialVO, null);
        }, () => {
          TutorialPlayer.Instance.SetNotTouchModal(false);
        });
      }
    }

    private void InitializeList()
    {
      // ClearList also sets _currentListItemGO to null, and the fallback at the end of this method
      // relies on that.
      ClearList();

      int firstGachaCode = -1;
      GameObject firstListItemGO = null;

      foreach (GachaMasterVO master in MasterVO.Instance.GachaMasterVOs) {
        // ガチャデータ取得
        GachaVO vo;
        // A player with no record for this gacha leaves vo null. In that case only the master's
        // isOpen and visible flags decide whether it is listed.
        App.core.playerVO.gachas.TryGetValue(master.code, out vo);

        if (!master.isOpen || (vo != null && !vo.isOpen)) {
          continue;
        }
        if (!(master.visible)) {
          continue;
        }

        // With no selection yet (code 0), the first listed gacha is selected, so it is also
        // highlighted just below.
        if (selectedGachaCode == 0) {
          selectedGachaCode = master.code;
        }

        var listItem = Instantiate(_gachaListItemPrefab).GetComponent<GachaListItem>();
        // Only the item matching the current selection gets its Frame turned on and becomes
        // _currentListItemGO.
        if (master.code == _selectedGachaCode) {
          listItem.FindDeep("Frame").SetActive(true);
          _currentListItemGO = listItem.gameObject;
        }

        // 初期ガチャコードを支持
        if (firstGachaCode == -1) {
          firstGachaCode = master.code;
          firstListItemGO = listItem.gameObject;
        }
        // ガチャリスト初期化
        listItem.Initialize(master, () => {
          // 現在表示しているガチャがクリックされたガチャと同じ場合は更新しない
          if (selectedGachaCode == master.code) {
            // Clicking the gacha that is already selected does nothing, so no redundant rebuild or
            // animation restart happens.
            return;
          }

          OnClickGachaListItem(master.code, master.name);

          // Moves the highlight: the Frame on the previous item is turned off and the Frame on the
          // clicked item is turned on.
          _currentListItemGO.FindDeep("Frame").SetActive(false);
          listItem.FindDeep("Frame").SetActive(true);
          _currentListItemGO = listItem.gameObject;
        });
        // With worldPositionStays set to false, the item keeps its prefab layout inside the scroll
        // content.
        listItem.transform.SetParent(_gachaListContent.transform, false);
      }

      // 選択中のガチャがない場合は最初のガチャを指定
      if (_currentListItemGO == null) {
        // Reached when the preselected code was filtered out, for example when gacha 7 is closed.
        // The first listed gacha is then highlighted and selected instead.
        _currentListItemGO = firstListItemGO;
        _currentListItemGO.FindDeep("Frame").SetActive(true);
        selectedGachaCode = firstGachaCode;
      }
    }

    private void UpdateInfo()
    {
      // バナー画像更新
      _banner.SetTexture(currentGachaMaster.bannerURL);

      // ガチャ演出更新
      if (String.IsNullOrEmpty(currentGachaMaster.recommend_image_name)) {
        // 以前の表示に戻す
        // ガチャ情報表示
        _gachaItemInfoGO.SetActive(true);
        // ガチャ演出消す
        _pickupWWWTexture.gameObject.SetActive(false);
        // キャラ表示
        _unitViewGO.SetActive(true);
        // キャラ表示影
        _unitShadowViewGO.SetActive(true);
      }
      else {
        // 以前の表示のかなりの部分を消す
        // ガチャ演出消す
        _pickupWWWTexture.gameObject.SetActive(true);
        // Gachas with a recommend_image_name show a single pickup image in place of the rotating
        // item panels. The rarity stars and any spawned characters are cleared.
        _pickupWWWTexture.SetTexture(currentGachaMaster.pickupURL);
        // ガチャ情報消す
        _gachaItemInfoGO.SetActive(false);
        // ユニット情報消す
        _avatarInfoGO.SetActive(false);
        // キャラ表示消す
        _unitViewGO.SetActive(false);
        _unitShadowViewGO.SetActive(false);
        UpdateRarityStars(0);
        ClearView();
      }

      // Restarts the rotation from the first recommended item with a zero timer.
      // UpdateGachaRecommended returns at once for pickup-image gachas, so their layout stays as
      // set above.
      InitGachaRecommended();
      UpdateGachaRecommended();
      UpdateRequireCurrencyInfo();

      // ガチャ種別ごとの文言で表示
      if (currentGachaMaster.kind == GACHA_KIND_SHOP)
        _gachaCatalogButtonText.text = "対象一覧";
      else
        _gachaCatalogButtonText.text = "確率一覧";
    }

    /// <summary>表示テキスト切替え初期化</summary>
    private void InitGachaRecommended()
    {
      _currentRecommendedViewIndex = 0;
      _recommendedViewTime = 0;
    }

    private void UpdateRequireCurrencyInfo()
    {
      // The currency panel appears only for inventory currencies, meaning anything other than
      // lapis or multi lapis.
      bool isShow = IsShowItemInfo();
      _itemInfo.SetActive(isShow);

      if (isShow) {
        _itemInfo.FindDeep("ItemIcon", false).GetComponent<ItemIcon>().SetItemIcon(currentCurrencyItemMaster);
        _itemInfo.FindDeep("ItemHaveNumText", false).GetComponent<Text>().text = currentCurrencyItemMaster.have_num.ToString();
        _itemInfo.FindDeep("ItemNameText", false).GetComponent<Text>().text = currentCurrencyItemMaster.name;
        // The raid shortcut button is shown only when the gacha's currency is a raid key.
        _itemInfo.FindDeep("RaidButton").SetActive(currentCurrencyItemMaster.kind == ITEM_KIND_RAID_KEY);
      }
    }

    private void UpdateGachaRecommended()
    {
      // Pickup-image gachas never show rotating items.
      if (!String.IsNullOrEmpty(currentGachaMaster.recommend_image_name))
        return;
      if (currentGachaMaster.recommended_codes.Count == 0) {
        return;
      }
      // Takes the item at the current rotation index. Update keeps that index within the
      // recommended_codes range.
      _currentItemMasterVO = App.core.itemMasters[currentGachaMaster.recommended_codes[_currentRecommendedViewIndex]];
      if (_currentItemMasterVO == null) {
        return;
      }

      switch (_currentItemMasterVO.kind) {
        case ITEM_KIND_SHIKIHIME_PIECE:
          // 必要な情報を取得
          _unitInfoGO.SetActive(true);
          _avatarInfoGO.SetActive(false);
          _keyRingInfoGO.SetActive(false);
          // For this kind, kind_code is used as the shikihime code. The job shown is the first one
          // for that shikihime whose rarity equals first_rarity.
          _currentShikihimeMasterVO = App.core.shikihimeMasters[_currentItemMasterVO.kind_code];
          _currentJobMasterVO = App.core.jobMasters.Values.FirstOrDefault(a => {
            return a.shikihime_code == _currentShikihimeMasterVO.code && a.rarity == _currentShikihimeMasterVO.first_rarity;
          });
          var ability_codes = _currentJobMasterVO.active_ability_codes;
          var activeAbilities = App.core.activeAbilityMasterDic
              .Where(a => ability_codes.Contains(a.Key))
              .Select(a => a.Value)
              .ToList();
          // The Join reorders the filtered abilities to follow the job's active_ability_codes. For
          // example, codes [30,10,20] give abilities in order 30, 10, 20, whatever order the
          // dictionary returns.
          activeAbilities = ability_codes.Join(activeAbilities, x => x, y => y.code, (x, y) => y).ToList();
          _currentActiveAbilityMasterVOs = activeAbilities;

          // Earlier load subscriptions are disposed so that icon and view requests from the
          // previously shown item are released before new ones start.
          DisposeLoadSubscriptions();

          // スキルアイコン更新
          GameObject skillGroupGO = _unitInfoGO.FindDeep("SkillGroup");
          // Fills the Skill1 to Skill3 slots from the first ABILITY_NUM abilities, so the job
          // needs at least three. Each slot stays hidden until its texture arrives.
          for (int i = 0; i < ABILITY_NUM; i++) {
            RawImage skillImage = skillGroupGO.FindDeep("Skill" + (i + 1)).GetComponent<RawImage>();
            skillImage.enabled = false;
            // skillImage is declared inside the loop, so each callback writes to its own slot.
            IDisposable subscription = SceneLoader.Instance.LoadAssetBundleAsync(_currentActiveAbilityMasterVOs[i].icon_image_path, asset => {
              skillImage.enabled = true;
              skillImage.texture = (Texture2D)asset;
            });
            _loadSubscriptions.Add(subscription);
          }
          skillGroupGO.FindDeep("SpecialSkill").SetActive(false);
          // 属性更新
          _unitInfoGO.FindDeep("JobAttrIcon").GetComponent<JobAttrIcon>().SetData(_currentJobMasterVO);
          // ユニット名更新
          _unitInfoGO.FindDeep("Name").GetComponent<Text>().text = _currentShikihimeMasterVO.name;
          // ユニット演出更新
          UpdateGachaRecommendedView(_currentShikihimeMasterVO.face_scene_image_path, true);
          // レアリティ表示
          UpdateRarityStars(_currentShikihimeMasterVO.first_rarity);
          break;
        case ITEM_KIND_KEY_RING:
          // 必要な情報を取得
          _unitInfoGO.SetActive(false);
          _avatarInfoGO.SetActive(false);
          _keyRingInfoGO.SetActive(true);
          _currentKeyRingMasterVO = App.core.keyRingMasterDic[_currentItemMasterVO.kind_code];
          // 鍵輪名更新
          _keyRingInfoGO.FindDeep("Name").GetComponent<Text>().text = _currentKeyRingMasterVO.name;
          // 能力更新
          PassiveAbilityMasterVO ability1;
          // A missing passive ability code leaves the value null, and that slot then shows empty
          // text.
          App.core.passiveAbilityMasterDic.TryGetValue(_currentKeyRingMasterVO.first_passive_ability_code, out ability1);
          PassiveAbilityMasterVO ability2;
          App.core.passiveAbilityMasterDic.TryGetValue(_currentKeyRingMasterVO.second_passive_ability_code, out ability2);
          _keyRingInfoGO.FindDeep("Ability1").GetComponent<Text>().text = (ability1 == null) ? String.Empty : ability1.description;
          _keyRingInfoGO.FindDeep("Ability2").GetComponent<Text>().text = (ability2 == null) ? String.Empty : ability2.description;
          // 鍵輪演出更新
          UpdateGachaRecommendedView(_currentKeyRingMasterVO.asset_bundle_keyring_icon_path, false);
          // レアリティ表示
          UpdateRarityStars(_currentKeyRingMasterVO.rarity);
          break;
        case ITEM_KIND_AVATAR:
          // ガチャ情報非表示(ユニット決め打ちだと思います)
          _gachaItemInfoGO.SetActive(false);
          // ユニット情報非表示
          _unitInfoGO.SetActive(false);
          // アバター情報表示
          _avatarInfoGO.SetActive(true);
          // 鍵輪情報非表示
          _keyRingInfoGO.SetActive(false);
          // 必要な情報を取得
          AvatarMasterVO avatarMasterVO = MasterVO.Instance.AvatarMasterDic[_currentItemMasterVO.kind_code];
          // The avatar's face image is shown, but its shikihime and first-rarity job are still
          // used for the name and attribute icon.
          ShikihimeMasterVO shikihimeMasterVO = App.core.shikihimeMasters[avatarMasterVO.shikihime_code];
          JobMasterVO jobMasterVO = App.core.jobMasters.Values.FirstOrDefault(a => {
            return a.shikihime_code == shikihimeMasterVO.code && a.rarity == shikihimeMasterVO.first_rarity;
          });
          // This branch does not set the rarity stars, so the stars from the previous item stay
          // visible.
          DisposeLoadSubscriptions();
          // スキルアイコン更新
          var addSkillIcon = _avatarInfoGO.FindDeep("Skill").GetComponent<RawImage>();
          addSkillIcon.enabled = false;
          IDisposable sub = SceneLoader.Instance.LoadAssetBundleAsync(MasterVO.Instance.ActiveAbilityMasterDic[avatarMasterVO.active_ability_code].icon_image_path, (asset) => {
            addSkillIcon.enabled = true;
            addSkillIcon.texture = (Texture2D)asset;
          });
          _loadSubscriptions.Add(sub);
          // 属性更新
          _avatarInfoGO.FindDeep("JobAttrIcon").GetComponent<JobAttrIcon>().SetData(jobMasterVO);
          // ユニット名更新
          _avatarInfoGO.FindDeep("UnitName").GetComponent<Text>().text = shikihimeMasterVO.name;
          // アバター名更新
          _avatarInfoGO.FindDeep("AvatarName").GetComponent<Text>().text = avatarMasterVO.name;
          // 演出更新
          UpdateGachaRecommendedView(avatarMasterVO.face_scene_image_path, true);
          break;
        default:
          // Key ring tickets reuse the key ring panel, show the ticket name with no abilities, and
          // get three rarity stars. Other item kinds leave the display unchanged.
          if (_currentItemMasterVO.is_key_ring_ticket) {
            // チケット名更新
            _keyRingInfoGO.FindDeep("Name").GetComponent<Text>().text = _currentItemMasterVO.name;
            // 鍵輪能力パッシブ消す
            _keyRingInfoGO.FindDeep("Ability1").GetComponent<Text>().text = String.Empty;
            _keyRingInfoGO.FindDeep("Ability2").GetComponent<Text>().text = String.Empty;
            // 演出更新
            UpdateGachaRecommendedView(_currentItemMasterVO.asset_bundle_icon_path, false);
            // レアリティ表示
            UpdateRarityStars(3);
          }
          break;
      }
    }

    /// <summary>
    /// The unit and shadow views are shown only for character art. For icon-type items the loaded
    /// asset goes unused and any spawned characters are cleared.
    /// </summary>
    private void UpdateGachaRecommendedView(string path, bool isShikihime)
    {
      _unitViewGO.SetActive(isShikihime);
      _unitShadowViewGO.SetActive(isShikihime);
      IDisposable subscription = SceneLoader.Instance.LoadAssetBundleAsync(path,
      asset => {
        if (isShikihime) {
          // ローカルの場合裏でdestroy結果が帰ってきてることがあるので
          SwitchShikihimeMove((GameObject)asset);
        }
        else {
          ClearView();
        }
      });

      // Tracked so the callback's subscription is disposed when the next item is shown or the
      // screen is torn down.
      _loadSubscriptions.Add(subscription);
    }

    /// <summary>
    /// The character swap runs as three chained tweens. First a 0.2 second slide off to the left,
    /// with the prefab swapped in when it finishes. Then a 0.25 second linear move to the centre,
    /// and finally a 1.25 second drift into the resting position. The total of 1.7 seconds is
    /// shorter than the 5 second rotation.
    /// </summary>
    private void SwitchShikihimeMove(GameObject loadedPrefab)
    {
      // 左に消す
      RectTransform charactorRT = _unitViewGO.transform as RectTransform;
      RectTransform charactorShadowRT = _unitShadowViewGO.transform as RectTransform;

      // Destroys any swap still running so two chains never animate the same RectTransforms at
      // once.
      DisposeSwitchChain();

      _currentSwitchChain = new GoTweenChain();

      GoTweenFlow outFlow = new GoTweenFlow();
      outFlow.insert(0, charactorShadowRT.anchoredPositionTo(0.2f, new Vector2(-1500, 0), GoEaseType.ExpoOut, false));
      outFlow.insert(0, charactorRT.anchoredPositionTo(0.2f, new Vector2(-1200, -60), GoEaseType.ExpoOut, false));
      outFlow.setOnCompleteHandler(cb => {
        // 入れ替え
        ClearView();
        // The same prefab is instantiated twice: one copy under the character view and one under
        // the shadow view, which is offset differently.
        var shikihimeGO = Instantiate(loadedPrefab);
        var shadowGO = Instantiate(loadedPrefab);
        shikihimeGO.transform.SetParent(_unitViewGO.transform, false);
        shadowGO.transform.SetParent(_unitShadowViewGO.transform, false);
      });

      GoTweenFlow centerFlow = new GoTweenFlow();
      centerFlow.insert(0, charactorShadowRT.anchoredPositionTo(0.25f, new Vector2(-300, 0), GoEaseType.Linear, false));
      centerFlow.insert(0, charactorRT.anchoredPositionTo(0.25f, new Vector2(-600, -60), GoEaseType.Linear, false));

      GoTweenFlow moveFlow = new GoTweenFlow();
      moveFlow.insert(0, charactorRT.anchoredPositionTo(1.25f, new Vector2(-575, -60), GoEaseType.QuadOut, false));
      moveFlow.insert(0, charactorShadowRT.anchoredPositionTo(1.25f, new Vector2(-225, 0), GoEaseType.QuadOut, false));

      _currentSwitchChain.append(outFlow);
      _currentSwitchChain.append(centerFlow);
      _currentSwitchChain.append(moveFlow);

      // Clears the field once the chain finishes, so DisposeSwitchChain does not destroy a chain
      // that has already ended.
      _currentSwitchChain.setOnCompleteHandler(cb => {
        DisposeSwitchChain();
      });

      _currentSwitchChain.play();
    }

    private void DisposeSwitchChain()
    {
      if (_currentSwitchChain != null) {
        _currentSwitchChain.destroy();
        _currentSwitchChain = null;
      }
    }

    /// <summary>
    /// Used before the result movie: it stops the rotation, resets the index and timer, kills any
    /// tween, and removes the displayed characters.
    /// </summary>
    private void InterruptSwitchCharMove()
    {
      _switchCharMove = false;
      _recommendedViewTime = 0;
      _currentRecommendedViewIndex = 0;
      DisposeSwitchChain();
      ClearView();
    }

    private void ReleaseAssetBundleMemory()
    {
      // Subscriptions are disposed before the bundle memory is released.
      DisposeLoadSubscriptions();
      SceneLoader.Instance.ReleaseAssetBundleMemory();
    }

    private void UpdateRarityStars(int rarity)
    {
      // The first call finds the "Star" child, hides it and keeps it as a template. It is never
      // destroyed and is only copied.
      if (_rarityStarGO == null) {
        _rarityStarGO = _rarityGO.FindDeep("Star");
        _rarityStarGO.SetActive(false);
      }
      // Every child except the template is removed. Unity destroys them at the end of the frame,
      // so destroying during this loop does not break it.
      foreach (Transform transform in _rarityGO.transform) {
        if (transform == _rarityStarGO.transform) continue;
        Destroy(transform.gameObject);
      }
      // Adds one active copy per rarity point. For example, rarity 4 gives four stars, and 0 or a
      // negative value gives none.
      for (int i = 0; i < rarity; i++) {
        Instantiate(_rarityStarGO, _rarityGO.transform, false).SetActive(true);
      }
    }

    private void UpdateGachaButtonGroups()
    {
      // The single group is updated before the ten-shot group, so the catalog button ends up in
      // the last group that is visible.
      UpdateGachaButtonGroup(_singleGachaGroupGO, currentGachaMaster.price, true);
      UpdateGachaButtonGroup(_chainGachaGroupGO, currentGachaMaster.ten_shot_price, false);
    }

    private void UpdateGachaButtonGroup(GameObject groupGO, int price, bool isSingle)
    {
      // 単発でステッパ可能の場合
      if (isSingle && currentGachaMaster.stepable) {
        // Stepable gachas hide the single-pull group completely. Shop-kind gachas hide the
        // ten-shot group.
        groupGO.SetActive(false);
        return;
      }
      // 十連で確率変動の場合
      if (!isSingle && currentGachaMaster.kind == GACHA_KIND_SHOP) {
        groupGO.SetActive(false);
        return;
      }
      groupGO.SetActive(true);
      // Moves the catalog button into this group. If both groups are hidden, the button stays
      // where it was.
      _gachaCatalogButtonGO.transform.SetParent(groupGO.transform, false);

      // 値段更新
      GameObject priceGroup = groupGO.FindDeep("PriceGroup");
      ItemIcon currencyIcon = priceGroup.FindDeep("ItemIcon").GetComponent<ItemIcon>();
      currencyIcon.SetItemIcon(currentCurrencyItemMaster);

      GachaVO gachaVO = null;
      // A missing player record leaves gachaVO null, which is treated as a gacha never pulled.
      App.core.playerVO.gachas.TryGetValue(_selectedGachaCode, out gachaVO);
      priceGroup.FindDeep("Price", false).GetComponent<Text>().text = price.ToString();

      // 単発の場合は無料か有料か（ステップかどうか）ステッパー情報更新
      if (isSingle) {
        GameObject freeInfo = groupGO.FindDeep("FreeInfo");
        GameObject freeGroup = groupGO.FindDeep("FreeGroup");
        // 無料ガチャが無効ならお金
        if (!currentGachaMaster.isFree) {
          // Not a free gacha, so only the price is shown.
          freeInfo.SetActive(false);
          UpdateSingleButtonPrice(false);
        }
        // 無料実行回数が可能回数を超えてないかここで判定
        else if (gachaVO == null || gachaVO.free_count < currentGachaMaster.free_count) {
          freeInfo.SetActive(true);
          UpdateSingleButtonPrice(true);
          // Shows the remaining free pulls. For example, a limit of 3 with 1 used gives "残り2回".
          var freeCount = gachaVO != null ? gachaVO.free_count : 0;
          freeGroup.FindDeep("Count", false).GetComponent<Text>().text = "残り" + (currentGachaMaster.free_count - freeCount) + "回";
        }
        else {
          // Free pulls are used up for today, so the info text stays visible and the price button
          // returns.
          freeInfo.SetActive(true);
          UpdateSingleButtonPrice(false);
        }
        // Applies the countdown rules at once instead of waiting for the next frame.
        UpdateFreeInfo();
      }
      // 十連の場合はステップかどうか
      else {
        GameObject ballonGO = groupGO.FindDeep("Ballon");
        GameObject stepInfoGO = groupGO.FindDeep("StepIcons");
        int currentGachaStep;
        // The stopper step defaults to 1 when the player has no record.
        if (gachaVO != null) {
          currentGachaStep = gachaVO.stopper_step_count;
        }
        else {
          currentGachaStep = 1;
        }
        // The balloon appears only when the master has a description for the next step.
        if (String.IsNullOrEmpty(currentGachaMaster.GetNextDescription(currentGachaStep))) {
          ballonGO.SetActive(false);
        }
        else {
          ballonGO.SetActive(true);
          ballonGO.FindDeep("Text").GetComponent<Text>().text = currentGachaMaster.GetNextDescription(currentGachaStep);
        }
        // ステップインフォ更新
        if (currentGachaMaster.gacha_stopper_masters.Count > 0 &&
            currentGachaMaster.gacha_stopper_masters.Max(vo => (vo.step_count)) > 1) {
          // Multi-step stopper gachas show the stopper step, or "1" when there is no record. Once
          // repeat_count is reached for the first stopper master, the step icon and balloon are
          // both hidden.
          if (gachaVO == null) {
            // どこにでもかかる場合
            stepInfoGO.SetActive(true);
            stepInfoGO.FindDeep("Text").GetComponent<Text>().text = "1";
          }
          else {
            // リピート終了した場合吹き出しとステップを消す
            if (gachaVO.stopper_repeat_count >= currentGachaMaster.gacha_stopper_masters.First().repeat_count) {
              stepInfoGO.SetActive(false);
              ballonGO.SetActive(false);
            }
            else {
              stepInfoGO.SetActive(true);
              stepInfoGO.FindDeep("Text").GetComponent<Text>().text = gachaVO.stopper_step_count.ToString();
            }
          }
        }
        else if(currentGachaMaster.stepable) {
          // Stepable gachas without stopper steps show the player's step_count, or 1 when there is
          // no record.
          stepInfoGO.SetActive(true);
          stepInfoGO.FindDeep("Text").GetComponent<Text>().text = (gachaVO != null)
              ? gachaVO.step_count.ToString() : "1";
        }
        else {
          stepInfoGO.SetActive(false);
        }
      }
    }

    private void UpdateFreeInfo()
    {
      // The alpha is reset to 1 every frame and set to 0 later only while a free pull is ready. An
      // inactive FreeInfo, as on non-free gachas, stops here.
      GameObject singleFreeInfo = _singleGachaGroupGO.FindDeep("FreeInfo");
      singleFreeInfo.GetComponent<CanvasGroup>().alpha = 1.0f;
      if (!(singleFreeInfo.activeSelf))
        return;

      // Defaults to the paid button and switches to the free button only when the cooldown has
      // ended.
      UpdateSingleButtonPrice(false);
      GachaVO gachaVO = null;
      App.core.playerVO.gachas.TryGetValue(_selectedGachaCode, out gachaVO);
      // 無料制限を超えたかの判定
      if (gachaVO != null && gachaVO.free_count >= currentGachaMaster.free_count) {
        singleFreeInfo.FindDeep("Text", false).GetComponent<Text>().text = "本日の無料召喚は";
        singleFreeInfo.FindDeep("Time", false).GetComponent<Text>().text = "終了しました";
      }
      else {
        // With no record the remaining time is zero, so the first free pull is available straight
        // away.
        TimeSpan remainingTime = gachaVO != null ? gachaVO.remainingTime : TimeSpan.Zero;
        if (remainingTime.TotalSeconds <= 0) {
          UpdateSingleButtonPrice(true);
          singleFreeInfo.GetComponent<CanvasGroup>().alpha = 0;
        }
        singleFreeInfo.FindDeep("Text", false).GetComponent<Text>().text = "無料召喚まで";
        // Only the Minutes and Seconds parts are formatted, so a remaining time of 0:04:07 shows
        // as "あと4:07".
        singleFreeInfo.FindDeep("Time", false).GetComponent<Text>().text = "あと" + string.Format("{0:D1}:{1:D2}", remainingTime.Minutes, remainingTime.Seconds);
      }
    }

    private void UpdateSingleButtonPrice(bool isFree)
    {
      // Non-free gachas always show the price, whatever the caller asks for.
      if (!currentGachaMaster.isFree) {
        isFree = false;
      }
      _singleGachaGroupGO.FindDeep("FreeGroup").SetActive(isFree);
      _singleGachaGroupGO.FindDeep("PriceGroup").SetActive(!isFree);
    }

    // キャラビューをクリック
    public void OnClickView()
    {
      // Sets the timer to the interval. Because Update compares with a strict greater-than, the
      // switch to the next item happens on the following frame.
      _recommendedViewTime = CHANGE_VIEW_TIME;
    }

    // ガチャ確率一覧ボタン
    public void OnClickGachaCatalogButton()
    {
      // The step masters are loaded before the window is built, because the window needs them as
      // dic.
      App.proxy.gachaProxy.LoadGachaStepMasters(_selectedGachaCode, dic => {
        GachaVO vo;
        App.core.playerVO.gachas.TryGetValue(_selectedGachaCode, out vo);
        // Without a player record, both steps start at 1. The pickup step uses step_count for
        // stepable gachas and stopper_step_count otherwise.
        int gachaStep = vo != null ? vo.step_count : 1;
        int gachaPickUpStep = vo != null ? vo.master.stepable ? vo.step_count : vo.stopper_step_count : 1;
        bool is_show_rarity = currentGachaMaster.is_show_rarity;
        // Shop-kind gachas are opened with canGachaCount set to false.
        bool canGachaCount = (currentGachaMaster.kind != GACHA_KIND_SHOP);

        var go = Instantiate(_gachaCatalogWindowPrefab).GetComponent<GachaCatalogWindow>();
        go.Initialize(currentGachaMaster, dic, gachaStep, gachaPickUpStep, canGachaCount, is_show_rarity);

        WindowManager.OpenWithModal(go);
      }, null);
    }

    // 詳細ボタン
    public void OnClickDetailButton()
    {
      // Acts on the item the rotation last showed. Other item kinds open nothing.
      switch (_currentItemMasterVO.kind) {
          // 本体
        case ITEM_KIND_SHIKIHIME_PIECE:
          var detail = Instantiate(_shikihimeDetailWindowPrefab).GetComponent<ShikihimeDetailWindow>();
          detail.Initialize(_currentShikihimeMasterVO, _currentJobMasterVO, _currentActiveAbilityMasterVOs);
          WindowManager.OpenWithModal(detail);
          break;
          // 鍵輪
        case ITEM_KIND_KEY_RING:
          var keyRingInfo = Instantiate(_keyRingInfoWindowPrefab).GetComponent<KeyRingInfoWindow>();
          keyRingInfo.Initialize(_currentItemMasterVO);
          WindowManager.OpenWithModal(keyRingInfo);
          break;
        // アバター
        case ITEM_KIND_AVATAR:
          // The avatar window is opened first and then initialized with the avatar master for the
          // item's kind_code.
          var avatarInfo = Instantiate(_avatarInfoWindowPrefab).GetComponent<AvatarInfoWindow>();
          WindowManager.OpenWithModal(avatarInfo);
          avatarInfo.Initialize(MasterVO.Instance.AvatarMasterDic[_currentItemMasterVO.kind_code]);
          break;
      }
    }

    public void OnClickGachaListItem(int code, string name)
    {
      // The setter clears the cached master and currency, so the refreshes below read the newly
      // selected gacha.
      selectedGachaCode = code;
      UpdateInfo();
      UpdateGachaButtonGroups();
      // ガチャの所要アイテムが表示されているのにアイテムが所要アイテムじゃなくなった場合消す
      if (!IsShowItemInfo() && _itemInfo.activeSelf)
        _itemInfo.SetActive(false);

    }

    public bool IsShowItemInfo()
    {
      return IsInventoryItem();
    }

    /// <summary>
    /// Lapis and multi lapis count as non-inventory currencies. They are not shown in the currency
    /// panel and not deducted locally after a pull.
    /// </summary>
    public bool IsInventoryItem()
    {
      return (
          currentCurrencyItemMaster.kind != ITEM_KIND_LAPIS &&
          currentCurrencyItemMaster.kind != ITEM_KIND_MULTI_LAPIS
      );
    }

    #region Event Handler

    public void OnClickSingleGachaButton()
    {
      // Worked out before the confirmation and captured by the callback, so the deduction decision
      // matches what was true when the button was pressed.
      bool isFree = IsFreeGachaSingle();
      if (isFree || IsMoneyEnough(currentGachaMaster.price)) {
        var confirm = YesNoWindow.Build("確認", currentGachaMaster.name + "を行います。\nよろしいですか？", () => {
          App.proxy.gachaProxy.Gacha(_selectedGachaCode, vo => {
            ReduceCurrencyItem(false, isFree);
            PlayGachaMovie(vo);
          });
        });
        WindowManager.OpenWithModal(confirm);
      }
      else {
        WindowManager.OpenWithModal(ConfirmWindow.Build("確認", Message()));
      }
    }

    public void OnClickChainGachaButton()
    {
      // The tutorial skips the confirmation but still requires enough currency.
      if (IsMoneyEnough(currentGachaMaster.ten_shot_price)) {
        if (_isTutorial) {
          ChainGacha();
        }
        else {
          var confirm = YesNoWindow.Build("確認", currentGachaMaster.name + "を10回行います。\nよろしいですか？", () => {
            ChainGacha();
          });
          WindowManager.OpenWithModal(confirm);
        }
      }
      else {
        WindowManager.OpenWithModal(ConfirmWindow.Build("確認", Message()));
      }
    }

    private void ChainGacha()
    {
      App.proxy.gachaProxy.GachaTenShot(_selectedGachaCode, vo => {
        ReduceCurrencyItem(true);
        PlayGachaMovie(vo);
        // The tutorial flag is cleared after the first ten-shot result, so later ten-shots ask for
        // confirmation again.
        _isTutorial = false;
      });
    }

    private void ReduceCurrencyItem(bool isTenShot = false, bool isFree = false)
    {
      Debug.Log(isFree);
      // A free pull does not change the local item count.
      if (isFree) {
        return;
      }
      if (IsInventoryItem()) {
        // Deducts the price from the player's local item count. For example, a ten-shot price of
        // 3000 with 5000 held leaves 2000.
        int price = (!isTenShot) ? currentGachaMaster.price : currentGachaMaster.ten_shot_price;
        // プレイヤーデータ更新
        ItemVO vo = App.core.items.FirstOrDefault(itemvo => itemvo.item_code == currentCurrencyItemMaster.code);
        vo.num -= price;
      }
    }

    private void PlayGachaMovie(GachaResultVO resultVO)
    {
      // The featured animation and rotation are stopped before the movie starts, and the BGM fades
      // out over 1 second.
      InterruptSwitchCharMove();
      SoundManager.Instance.bgmPlayer.FadeOut(bgmName, 1);
      var movie = Instantiate(_gachaMoviePrefab).GetComponent<GachaMovie>();
      // When the movie ends, bundle memory is released first. The list, info and buttons are then
      // rebuilt, since the pull may have changed open states, free counts and steps. The BGM fades
      // back in over 0.5 seconds.
      movie.Initialize(resultVO, () => {
        _switchCharMove = true;
        ReleaseAssetBundleMemory();
        InitializeList();
        UpdateInfo();
        UpdateGachaButtonGroups();
        SoundManager.Instance.bgmPlayer.FadeIn(bgmName, 0.5f);
      });
      MovieManager.PlayGachaMovie(movie);
    }

    public void OnClickBanner()
    {
      // A banner with no information path does nothing. Otherwise the path is appended to the site
      // host and opened in the web view.
      if (String.IsNullOrEmpty(currentGachaMaster.information_path))
        return;
      App.webView.Show(ServerConfig.Instance.siteHost + currentGachaMaster.information_path, "お知らせ");
    }

    #endregion

    /// <summary>単発無料かどうか</summary>
    private bool IsFreeGachaSingle()
    {
      // A single pull is free only for a free gacha when there is no record, or when the daily
      // limit is not reached and the cooldown has ended.
      if (!currentGachaMaster.isFree) {
        return false;
      }
      GachaVO gachaVO = null;
      App.core.playerVO.gachas.TryGetValue(_selectedGachaCode, out gachaVO);
      if (gachaVO == null)
        return true;
      return gachaVO.free_count < currentGachaMaster.free_count && gachaVO.remainingTime.TotalSeconds <= 0;
    }

    private bool IsMoneyEnough(int price)
    {
      // Compares what the player holds with the price. For example, holding 300 against a price of
      // 300 is enough.
      return currentCurrencyItemMaster.have_num >= price;
    }

    private String Message()
    {
      return currentCurrencyItemMaster.name + "が不足しています";
    }

    private void ClearList()
    {
      foreach (Transform transform in _gachaListContent.transform) {
        GachaListItem listItem = transform.GetComponent<GachaListItem>();
        // Each list item is disposed before its GameObject is destroyed. The current item
        // reference is then cleared.
        if (listItem != null)
          listItem.Dispose();
        Destroy(transform.gameObject);
      }
      _currentListItemGO = null;
    }

    private void ClearView()
    {
      // Removes the spawned character and shadow instances but keeps their container views.
      foreach (Transform transform in _unitViewGO.transform) {
        Destroy(transform.gameObject);
      }
      foreach (Transform transform in _unitShadowViewGO.transform) {
        Destroy(transform.gameObject);
      }
    }

    private void DisposeLoadSubscriptions()
    {
      foreach (IDisposable subscription in _loadSubscriptions) {
        // Null entries are skipped.
        if (subscription != null)
          subscription.Dispose();
      }
    }

    public void OnClickRaidButton()
    {
      SceneLoader.Instance.mainOverlay.OpenRaidMenuScreen(Scenes.Matching.RaidMenuScreen.Menu.TODAY_BOSS_LIST, 0, RaidMasterVO.Difficulty.EASY);
    }

    protected override void OnQuitCompleteLocal()
    {
      // Cleanup runs when the scene finishes quitting.
      Dispose();
    }

    public override void Dispose()
    {
      // Load subscriptions and list items are released before the base dispose. Both web textures
      // are disposed last.
      DisposeLoadSubscriptions();
      ClearList();
      base.Dispose();
      _pickupWWWTexture.Dispose();
      _banner.Dispose();
    }

  }
}
