/*
 * Drives a screen that raises one unit's enhancement level by one step, either with the materials
 * listed in the master data or by consuming a special skip item. Initialize reads the unit's
 * enhancement masters, finds the current level and stops early if no higher level exists.
 * Otherwise it fills the material slots, the drop-area list and the before/after level display.
 * The enhance button opens an info window whose callback picks the standard or item path. Each
 * path calls a proxy, plays a sound and an animation, shows the result window and then runs
 * Initialize again on the returned unit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using UniLinq;
using Jalriren.VO;
using Jalriren.Core;
using Scenes.Shared;
using Scenes.UnitMenu;

namespace Jalriren.SceneController
{
	public class EnhancementScreen : ScreenBase
	{
		[SerializeField] GameObject _materialGroupGO = null;
		[SerializeField] GameObject _itemInfoWindowGO = null;
		[SerializeField] GameObject _itemBaseInfoGO = null;
		[SerializeField] Button _enhanceButton = null;
		[SerializeField] GameObject _enhanceEffect = null;
		[SerializeField] GameObject _enhanceInfoWindowPrefab = null;
		[SerializeField] GameObject _enhanceResultWindowPrefab = null;
		[SerializeField] GameObject _enhanceMaterialAreaListItemPrefab = null;
		[SerializeField] GameObject _enhanceMaterialRaidAreaListItemPrefab = null;
		[SerializeField] Texture _enhanceButtonOff = null;
		[SerializeField] Texture _enhanceButtonOn = null;
		[SerializeField] Text _nowEnhancementLevelText = null;
		[SerializeField] Text _nextEnhancementLevelText = null;
		[SerializeField] RawImage _nowEnhancementLevelImage = null;
		[SerializeField] RawImage _nextEnhancementLevelImage = null;
		[SerializeField] GameObject _enhanceAnimationPrefab = null;
		/// <summary>
		/// Created fresh for each enhancement and destroyed when its completion callback runs;
		/// holds only the animation currently playing.
		/// </summary>
		EnhancementAnimation _enhanceAnimation = null;
		[SerializeField] List<GameObject> _materialIconList = null;
		[SerializeField] Text _noDropAreaText = null;
		[SerializeField] Jalriren.Sound.SEContainer _mitamaSE = null;

		private UnitVO _unitVO = null;
		/// <summary>
		/// Levels gained by one enhancement, set only to 1 (a higher level exists) or 0 (already at
		/// max); the level range and grade lookups add it to the current level.
		/// </summary>
		private int _enhanceCount;
		/// <summary>
		/// Level of the master entry whose code equals the unit's enhancement_code; all range
		/// filters compare against it.
		/// </summary>
		private int _currentEnhanceLevel = 1;
		/// <summary>
		/// All enhancement masters sharing the unit's shikihime_code, rebuilt on every Initialize.
		/// </summary>
		private List<EnhancementMasterVO> _enhancementMasterList = null;
		/// <summary>
		/// Passed to each drop-area list item and handed back to Initialize after an enhancement.
		/// </summary>
		private System.Action _beforeWarp = null;
		private Action<UnitVO> _onClikEnhancementButton = null;
		/// <summary>
		/// Set on every Initialize; read right after it by OpenEnhancementResultWindow to decide
		/// whether to leave the screen.
		/// </summary>
		private bool _enhancementLevelIsMax = false;
		public bool enhancementLevelIsMax
		{
			get { return _enhancementLevelIsMax; }
		}

		/// <summary>
		/// Materials merged by item code for the next step; also passed to HasRequireItems when the
		/// info window opens.
		/// </summary>
		private List<EnhanceItemVO> _requiredItemVOs = null;

		/// <summary>
		/// 画面遷移前に使用されていた黒背景  
		///  (SKMAWSAVE-4751対応)
		/// </summary>
		private Transform _enhancementScreenModal = null;

		// ---- constructor -----------------------------------------------------
		/// <summary>
		/// インスタンス初期化
		/// </summary>
		private void Awake() {
			// 御霊強化シーンから来た時は、この画面を開いた時の画面遷移前に使用された黒背景を開く
			// いきなり御霊強化シーンから始めた時は、この処理を通らないため、黒背景が開かれた状態にならずに済む
			var openBgObj = GameObject.Find("KeyRingEquipScreenModal");  // SKMAWSAVE-4751 対応
			// The named object exists only when another screen opened it, so the lookup can come
			// back null.
			if (openBgObj != null) {
				_enhancementScreenModal = openBgObj.transform.Find("Image");  // SKMAWSAVE-4751 対応
			}
			if (_enhancementScreenModal != null) {
				// SKMAWSAVE-4751 対応
				_enhancementScreenModal.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// インスタンス破棄
		/// </summary>
		private void OnDestroy() {
			// Hides the same Image that Awake activated; does nothing if none was found.
			if (_enhancementScreenModal != null) {
				// SKMAWSAVE-4751 対応
				_enhancementScreenModal.gameObject.SetActive(false);
			}
		}  // end of OnDestroy()

		/// <summary>
		/// Can run many times on one instance: once on open and again after each enhancement.
		/// _beforeWarp, the UI and the button callback are only refreshed when a higher level
		/// exists.
		/// </summary>
		public void Initialize(UnitVO unitVO, System.Action beforeWarp, Action<UnitVO> onClickEnhancementButton)
		{
			_enhancementLevelIsMax = false;
			_unitVO = unitVO;
			_enhancementMasterList = App.core.enhancementMasterDic.Values.Where(vo => vo.shikihime_code == unitVO.shikihime_code).ToList();
			_currentEnhanceLevel = _enhancementMasterList.FirstOrDefault(vo => vo.code == _unitVO.enhancement_code).level;
			// Example: masters for levels 1 to 5 and a current level of 5 give 0, so the screen
			// reports max.
			_enhanceCount = _enhancementMasterList.Exists(vo => vo.level > _currentEnhanceLevel) ? 1 : 0;
			if (_enhanceCount == 0)
			{
				// これ以上強化できない
				_enhancementLevelIsMax = true;
				// Returning here leaves _unitVO replaced but the material slots, callbacks and
				// level display from the previous call unchanged.
				return;
			}
			_beforeWarp = beforeWarp;
			SetMaterialGroup();
			_onClikEnhancementButton = onClickEnhancementButton;
			SetEnhancementLevel();
		}

		/// <summary>
		/// Builds the merged material list, fills up to five slots, sets the button state from
		/// CanEnhance and selects slot 1. It indexes _requiredItemVOs[0], so the next level needs
		/// at least one required item.
		/// </summary>
		public void SetMaterialGroup()
		{
			// 1回分の強化に必要なアイテムを、現在レベルの1つ後のレベルから数Levelをまたいでリストを作る
			var enhancementMasterVOs = _enhancementMasterList.Where(vo => vo.level > _currentEnhanceLevel && vo.level <= _currentEnhanceLevel + _enhanceCount).ToList();

			// 同じアイテムは数を足して1つのアイテムにする
			// 1回の強化で同じアイテムが2回以上必要になる御霊がいるため
			var enchanceItemDictionary = new Dictionary<int, EnhanceItemVO>();
			// With _enhanceCount at 1 this covers only the next level. Example: current level 4
			// selects level 5's masters.
			foreach (var masterVO in enhancementMasterVOs)
			{
				foreach (var requireItemVO in masterVO.requireItemVOs)
				{
					var itemVO = requireItemVO.itemVO;

					// 新規のとき
					if (!enchanceItemDictionary.Keys.Contains(itemVO.item_code))
					{
						// お互い参照が外れるようにコピーを作って保存
						var newEnhanceItemVO = new EnhanceItemVO();
						// The first entry for an item code becomes the one later counts are added
						// to. Example: A×2 then A×1 gives one entry with num 3.
						newEnhanceItemVO.copyFrom(requireItemVO);

						// 登録して次のアイテムへ
						enchanceItemDictionary[itemVO.item_code] = newEnhanceItemVO;
						continue;
					}

					// 足す
					enchanceItemDictionary[itemVO.item_code].itemVO.num += itemVO.num;
				}
			}

			// Order follows the first appearance of each item code; this is the order the material
			// slots use.
			_requiredItemVOs = enchanceItemDictionary.Values.ToList();

			// ミニモン1〜5まで
			for (var i = 1; i <= 5 && i <= _requiredItemVOs.Count; i++)
			{
				// Slots past the merged count are not touched, so they keep whatever an earlier
				// call left in them.
				var go = _materialGroupGO.FindDeep(string.Concat("Material", i), false);
				SetMaterial(go, _requiredItemVOs[i - 1]);
			}

			// True when either a skip item applies or every material is owned, so the button can
			// be live even when some slots show in red.
			var canEnhance = CanEnhance(_requiredItemVOs);
			_enhanceButton.interactable = canEnhance;
			if (!canEnhance)
			{
				_enhanceButton.gameObject.GetComponent<RawImage>().texture = _enhanceButtonOff;
			}
			else
			{
				_enhanceButton.gameObject.GetComponent<RawImage>().texture = _enhanceButtonOn;

			}
			// The glow effect is shown and hidden together with the button's on/off texture.
			_enhanceEffect.SetActive(canEnhance);

			// 最初のアイテムを選択しておく
			var go1 = _materialGroupGO.FindDeep("Material1", false);
			// Other slots were cleared by SetMaterial, so only Material1 ends up marked.
			var selectMarkGO = go1.FindDeep("SelectMark", true);
			selectMarkGO.SetActive(true);
			SetItemInfoWindow(_requiredItemVOs[0]);
		}

		/// <summary>
		/// Fills one slot with an item's icon, owned count and needed count, and wires its click to
		/// show that item's drop areas.
		/// </summary>
		public void SetMaterial(GameObject go, EnhanceItemVO requireItemVO)
		{
			// Items the player does not own count as 0.
			var item = App.core.items.FirstOrDefault(a => a.item_code == requireItemVO.itemVO.item_code);
			var haveItemCnt = (item == null) ? 0 : item.num;
			var iconRawImage = go.FindDeep("Icon", false).GetComponent<RawImage>();
			var selectMarkGO = go.FindDeep("SelectMark", true);
			selectMarkGO.SetActive(false);
			iconRawImage.texture = null;

			go.GetComponent<ItemIcon>().Initialize(requireItemVO.itemVO.master, null);

			// アイテムが足りていたら
			var haveItem = haveItemCnt >= requireItemVO.itemVO.num;

			// 足りてなかったらグレースケールイメージ
			if (!haveItem)
			{
				// Grayscale when the owned count is below the need; the red text below uses the
				// same test.
				iconRawImage.material = Jalriren.Core.SceneLoader.Instance.materials.grayScele;
			}
			else
			{
				iconRawImage.material = null;
			}

			// 素材数が足りなかったら赤字
			var haveNumString = "";
			if (haveItemCnt >= requireItemVO.itemVO.num)
			{
				haveNumString = string.Concat(string.Empty, haveItemCnt);
			}
			else
			{
				// Rich-text tag that makes a short count show in red in the Text component.
				haveNumString = string.Concat("<color=red>", haveItemCnt, "</color>");
			}

			go.FindDeep("HaveNum", false).GetComponent<Text>().text = haveNumString.ToString();
			go.FindDeep("NeedNum", false).GetComponent<Text>().text = requireItemVO.itemVO.num.ToString();

			var btn = go.GetComponent<Button>();
			// SetMaterial runs again after each enhancement, so old listeners are cleared to stop
			// clicks from firing stacked handlers.
			btn.onClick.RemoveAllListeners();
			btn.onClick.AddListener(() => {
				SetItemInfoWindow(requireItemVO);
				// The loop stops at the first child where a SelectMark is found and hides only
				// that one.
				foreach(Transform t in this._materialGroupGO.transform)
				{
					var markGo = t.FindDeep("SelectMark", false);
					if (markGo)
					{
						markGo.SetActive(false);
						break;
					}
				}
	
				var selectGO = go.FindDeep("SelectMark", true);
				selectGO.SetActive(true);
				
			});
		}

		/// <summary>
		/// The skip-item check runs first; the material check runs only if no skip item applies.
		/// </summary>
		public bool CanEnhance(List<EnhanceItemVO> requireItemVOs)
		{
			// アイテム消費による強化が可能か
			if (HasEnhanceableSkipItems())
			{
				return true;
			}
			// 標準強化が可能か
			if (HasRequireItems(requireItemVOs))
			{
				return true;
			}

			// どちらの強化も不可
			return false;
		}

		/// <summary>
		/// An empty list gives false, so a step with no materials never counts as affordable by
		/// materials.
		/// </summary>
		public bool HasRequireItems(List<EnhanceItemVO> requireItemVOs)
		{
			if (requireItemVOs.Count == 0)
			{
				return false;
			}

			foreach (var requireItemVO in requireItemVOs)
			{
				// Each merged entry is checked against the owned stock; the first one short gives
				// false.
				var item = App.core.items.FirstOrDefault(a => a.item_code == requireItemVO.itemVO.item_code);
				var haveItemCnt = (item == null) ? 0 : item.num;
				if (haveItemCnt < requireItemVO.itemVO.num)
				{
					return false;
				}
			}
			return true;
		}

		// アイテム消費による強化項目が1つでもあるか
		public bool HasEnhanceableSkipItems()
		{
			// 特別な強化アイテムをリストアップ
			var itemMasterVOs = MasterVO.Instance.ItemMasterVOs.Where(vo => vo.kind == (int)ItemMasterVO.ITEM_KIND.ENHANCEMENT_SKIP).ToList();

			// kind_code is compared with the unit's enhancement_level as an upper bound. Example:
			// kind_code 10 and level 10 skip that item, while level 9 with one owned copy gives
			// true.
			foreach (var vo in itemMasterVOs)
			{
				// アイテムの強化レベルの上限に達していたらスキップ
				if (_unitVO.enhancement_level >= vo.kind_code) { continue; }

				// Any owned count above zero is enough; the count is not compared with any cost
				// here.
				var item = App.core.items.FirstOrDefault(a => a.item_code == vo.code);
				var haveItemCnt = (item == null) ? 0 : item.num;
				if (haveItemCnt > 0) { return true; }
			}

			return false;
		}

		/// <summary>
		/// Shows the item's name and icon, then rebuilds the drop-area list for it.
		/// </summary>
		public void SetItemInfoWindow(EnhanceItemVO vo)
		{
			_itemBaseInfoGO.FindDeep("Name", false).GetComponent<Text>().text = vo.itemVO.master.name;
			var rtImage = _itemBaseInfoGO.FindDeep("Icon", false).GetComponent<RawImage>();
			rtImage.texture = null;
			_itemBaseInfoGO.FindDeep("ItemIcon", false).GetComponent<ItemIcon>().Initialize(vo.itemVO.master, null);
			var areaParentNode = _itemInfoWindowGO.FindDeep("AreaList", false).transform;
			foreach (Transform t in areaParentNode)
			{
				// Destroy is deferred by Unity until the end of the frame, so old rows still exist
				// for a moment beside the new ones.
				Destroy(t.gameObject);
			}

			foreach (var code in vo.area_codes)
			{
				var go = Instantiate(_enhanceMaterialAreaListItemPrefab);
				var item = go.GetComponent<EnhanceMaterialAreaListItem>();
				item.Initialize(code, _beforeWarp);
				go.transform.SetParent(areaParentNode, false);
			}

			// Raid rows are appended after the normal area rows.
			var list = BuildRaidAreaListItems(vo.raid_codes, vo.itemVO.item_code);
			foreach (var item in list)
			{
				var go = Instantiate(_enhanceMaterialRaidAreaListItemPrefab);
				var li = go.GetComponent<EnhanceMaterialRaidAreaListItem>();
				li.Initialize(item, _beforeWarp);
				go.transform.SetParent(areaParentNode, false);
			}

			// Counts raid codes before date filtering, so the "no drop area" text stays hidden
			// when raid codes exist even if no raid is active.
			if (vo.area_codes.Count + vo.raid_codes.Count == 0)
			{
				_noDropAreaText.gameObject.SetActive(true);
			}
			else
			{
				_noDropAreaText.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Returns one entry per active raid and difficulty whose enemy group drops the item, in
		/// raid order and then from easy to extreme.
		/// </summary>
		public List<EnhanceMaterialRaidAreaListItem.ListItemData> BuildRaidAreaListItems(List<int> raid_codes, int item_code)
		{
			// 指定したレイドのみに絞り込み
			var RaidMasterVOs = new List<RaidMasterVO>();
			foreach ( var raid_code in raid_codes ) {
				// Every raid_code must be a key of RaidMasterDic; the dictionary indexer throws
				// KeyNotFoundException otherwise.
				var raidMasterVO = MasterVO.Instance.RaidMasterDic[raid_code];
				// Both ends are inclusive, so a raid is listed at exactly its start and end times.
				if ( raidMasterVO.beginning_at <= App.Now && App.Now <= raidMasterVO.end_at ) {
					RaidMasterVOs.Add(raidMasterVO);
				}
			}

			// アイコンバー用にレイド × 難易度 にする
			var items = new List<EnhanceMaterialRaidAreaListItem.ListItemData>();
			foreach (var masterVO in RaidMasterVOs)
			{
				// Difficulties whose enemy group code is not in the dictionary are skipped without
				// error.
				if (MasterVO.Instance.EnemyGroupMasterDic.Keys.Contains(masterVO.easy_enemy_group_code))
				{
					foreach (var dropItem in MasterVO.Instance.EnemyGroupMasterDic[masterVO.easy_enemy_group_code].drop_item_array)
					{
						// The break adds at most one entry per difficulty, however many drop rows
						// name the item.
						if (dropItem.item_code == item_code)
						{
							items.Add(new EnhanceMaterialRaidAreaListItem.ListItemData(masterVO, RaidMasterVO.Difficulty.EASY));
							break;
						}
					}
				}

				if (MasterVO.Instance.EnemyGroupMasterDic.Keys.Contains(masterVO.normal_enemy_group_code))
				{
					foreach (var dropItem in MasterVO.Instance.EnemyGroupMasterDic[masterVO.normal_enemy_group_code].drop_item_array)
					{
						if (dropItem.item_code == item_code)
						{
							items.Add(new EnhanceMaterialRaidAreaListItem.ListItemData(masterVO, RaidMasterVO.Difficulty.NORMAL));
							break;
						}
					}
				}

				if (MasterVO.Instance.EnemyGroupMasterDic.Keys.Contains(masterVO.hard_enemy_group_code))
				{
					foreach (var dropItem in MasterVO.Instance.EnemyGroupMasterDic[masterVO.hard_enemy_group_code].drop_item_array)
					{
						if (dropItem.item_code == item_code)
						{
							items.Add(new EnhanceMaterialRaidAreaListItem.ListItemData(masterVO, RaidMasterVO.Difficulty.HARD));
							break;
						}
					}
				}

				if (MasterVO.Instance.EnemyGroupMasterDic.Keys.Contains(masterVO.very_hard_enemy_group_code))
				{
					foreach (var dropItem in MasterVO.Instance.EnemyGroupMasterDic[masterVO.very_hard_enemy_group_code].drop_item_array)
					{
						if (dropItem.item_code == item_code)
						{
							items.Add(new EnhanceMaterialRaidAreaListItem.ListItemData(masterVO, RaidMasterVO.Difficulty.VERY_HARD));
							break;
						}
					}
				}

				if (MasterVO.Instance.EnemyGroupMasterDic.Keys.Contains(masterVO.super_hard_enemy_group_code))
				{
					foreach (var dropItem in MasterVO.Instance.EnemyGroupMasterDic[masterVO.super_hard_enemy_group_code].drop_item_array)
					{
						if (dropItem.item_code == item_code)
						{
							items.Add(new EnhanceMaterialRaidAreaListItem.ListItemData(masterVO, RaidMasterVO.Difficulty.SUPER_HARD));
							break;
						}
					}
				}

				if (MasterVO.Instance.EnemyGroupMasterDic.Keys.Contains(masterVO.extreme_hard_enemy_group_code))
				{
					foreach (var dropItem in MasterVO.Instance.EnemyGroupMasterDic[masterVO.extreme_hard_enemy_group_code].drop_item_array)
					{
						if (dropItem.item_code == item_code)
						{
							items.Add(new EnhanceMaterialRaidAreaListItem.ListItemData(masterVO, RaidMasterVO.Difficulty.EXTREME_HARD));
							break;
						}
					}
				}
			}
			return items;

		}

		public void OnClickEnhancementButton()
		{
			// Info表示
			var window = Instantiate(_enhanceInfoWindowPrefab).GetComponent<EnhanceInfoWindow>();
			// The window gets the step size and whether the materials suffice. Its callback passes
			// a negative item code for the material path and a real code for the skip-item path.
			window.Initialize(_unitVO, _enhanceCount, HasRequireItems(_requiredItemVOs), (useItemCode, afterEnhanceLevel) => {
				if (useItemCode < 0)
				{
					UpdateCallback(afterEnhanceLevel);
				}
				else
				{
					UpdateByItemCallback(useItemCode, afterEnhanceLevel);
				}
			});

			WindowManager.OpenWithModal(window, true);
		}

		/// <summary>
		/// Runs the material-based enhancement up to afterEnhanceLevel, then plays the sound, the
		/// animation and the result window in that order.
		/// </summary>
		public void UpdateCallback(int afterEnhanceLevel)
		{
			// afterEnhanceLevel must match a level in _enhancementMasterList, since .code is read
			// from the match.
			var nextEnhanceCode = _enhancementMasterList.FirstOrDefault(vo => vo.level == afterEnhanceLevel).code;
			// Both grades are read before the proxy call, while _currentEnhanceLevel still holds
			// the old level.
			var afterEnhanceGrade = App.core.enhancemetnGradeMasterDic[afterEnhanceLevel].grade;
			var currentEnhanceGrade = App.core.enhancemetnGradeMasterDic[_currentEnhanceLevel].grade;

			// Masters for levels in (current, after]. Example: current 4 and after 5 give only
			// level 5's master.
			var needItemMastersVOs = _enhancementMasterList.Where(vo =>
			{
				return _currentEnhanceLevel < vo.level && vo.level <= afterEnhanceLevel;
			}).ToList();

			App.proxy.enhancementProxy.Update(_unitVO, nextEnhanceCode, needItemMastersVOs, newUnitVO =>
			{
				// SE
				_mitamaSE.PlaySE();

				// アニメーション
				_enhanceAnimation = Instantiate(_enhanceAnimationPrefab).GetComponent<EnhancementAnimation>();
				_enhanceAnimation.transform.SetParent(transform, false);
				CanvasModal.Instance.raycast = true;
				// While the overlay takes raycasts, a click anywhere skips the animation; raycast
				// is turned off again when it ends.
				CanvasModal.Instance.onClick = _enhanceAnimation.SkipAnimation;
				_enhanceAnimation.Initialize(_materialIconList, _enhanceButton.GetRectTransform(), true, () => {
					// アニメーション終了
					CanvasModal.Instance.raycast = false;
					// Destroyed at once so the next enhancement can create its own animation
					// instance.
					DestroyImmediate(_enhanceAnimation.gameObject);

					// A grade change loads a voice first and opens the result window only after
					// the voice plays; otherwise the result window opens at once.
					if (afterEnhanceGrade != currentEnhanceGrade)
					{
						// リミット解除したら差分ボイス再生
						VoiceMasterVO.LoadVoice(8, afterEnhanceGrade, 0, voice => {
							SoundManager.Instance.PlayVoice(voice.voice_path, -1f);
							OpenEnhancementResultWindow(newUnitVO);
						}, true);
					}
					else
					{
						// 前のウィンドウを閉じて。結果ウィンドウで拡張
						OpenEnhancementResultWindow(newUnitVO);
					}
				});
			});
		}

		// アイテムを消費して強化
		public void UpdateByItemCallback(int itemCode, int afterEnhanceLevel)
		{
			// Grades are read here too, before Initialize later replaces _currentEnhanceLevel.
			var afterEnhanceGrade = App.core.enhancemetnGradeMasterDic[afterEnhanceLevel].grade;
			var currentEnhanceGrade = App.core.enhancemetnGradeMasterDic[_currentEnhanceLevel].grade;

			// Sends only the item code; unlike UpdateCallback, no master list or target code is
			// built.
			App.proxy.enhancementProxy.UpdateByItem(_unitVO, itemCode, newUnitVO => {

				// SE
				_mitamaSE.PlaySE();

				// アニメーション
				_enhanceAnimation = Instantiate(_enhanceAnimationPrefab).GetComponent<EnhancementAnimation>();
				_enhanceAnimation.transform.SetParent(transform, false);
				CanvasModal.Instance.raycast = true;
				CanvasModal.Instance.onClick = _enhanceAnimation.SkipAnimation;
				// Same flow as the material path except that the third argument is false.
				_enhanceAnimation.Initialize(_materialIconList, _enhanceButton.GetRectTransform(), false, () => {
					// アニメーション終了
					CanvasModal.Instance.raycast = false;
					DestroyImmediate(_enhanceAnimation.gameObject);

					if (afterEnhanceGrade != currentEnhanceGrade)
					{
						// リミット解除したら差分ボイス再生
						VoiceMasterVO.LoadVoice(8, afterEnhanceGrade, 0, voice => {
							SoundManager.Instance.PlayVoice(voice.voice_path, -1f);
							OpenEnhancementResultWindow(newUnitVO);
						}, true);
					}
					else
					{
						// 前のウィンドウを閉じて。結果ウィンドウで拡張
						OpenEnhancementResultWindow(newUnitVO);
					}
				});
			});
		}

		/// <summary>
		/// Shows the result, tells the caller about the new unit, then reloads this screen's state
		/// from that unit.
		/// </summary>
		private void OpenEnhancementResultWindow(UnitVO newUnitVO)
		{
			// Result表示
			var window = Instantiate(_enhanceResultWindowPrefab).GetComponent<EnhanceResultWindow>();
			// Gets the old and new unit before Initialize overwrites _unitVO.
			window.Initialize(_unitVO, newUnitVO);
			// The caller's callback receives the updated unit before this screen refreshes.
			_onClikEnhancementButton(newUnitVO);

			// 強化レベル確認
			Initialize(newUnitVO, _beforeWarp, _onClikEnhancementButton);
			// When max is reached, the screen returns and a confirm window opens; the result
			// window is opened after it in both cases.
			if (enhancementLevelIsMax)
			{
				// 強化が終わってるとこの画面は閉じる
				ScreenManager.Return();

				// 強化レベルが上限に達したことを通知
				var w2 = ConfirmWindow.Build("確認", "御霊強化レベルが上限に達しました", null, "閉じる");
				WindowManager.OpenWithModal(w2, true);
			}

			WindowManager.OpenWithModal(window, true);
		}

		//今回の強化と前回の強化のグレードで違うレベルを表示する。
		private void SetEnhancementLevel()
		{
			// Grade of the current level and of the level one step ahead; both must be keys of the
			// grade dictionary.
			var beforeGrade = App.core.enhancemetnGradeMasterDic[_currentEnhanceLevel].grade;
			var afterGrade = App.core.enhancemetnGradeMasterDic[_currentEnhanceLevel + _enhanceCount].grade;

			_nowEnhancementLevelImage.texture = SceneLoader.Instance.uiAssets.iconSoul[beforeGrade];
			_nextEnhancementLevelImage.texture = SceneLoader.Instance.uiAssets.iconSoul[afterGrade];

			// First enumerated entry with the same grade; its level is used as the start of that
			// grade's range.
			var nowRange = App.core.enhancemetnGradeMasterDic.FirstOrDefault(vo => vo.Value.grade == beforeGrade);
			var nowGradeLevel = nowRange.Value.level;

			var nextRange = App.core.enhancemetnGradeMasterDic.FirstOrDefault(vo => vo.Value.grade == afterGrade); ;
			var nextGradeLevel = nextRange.Value.level;

			//今開放されているレベルを表示するため1足す
			_nowEnhancementLevelText.text = (_currentEnhanceLevel + 1 - nowGradeLevel).ToString();
			// Example: a grade starting at level 11 and a current level of 13 show 3 now and 4
			// next (13+1+1−11).
			_nextEnhancementLevelText.text = (_currentEnhanceLevel + _enhanceCount + 1 - nextGradeLevel).ToString();
		}
	}
}
