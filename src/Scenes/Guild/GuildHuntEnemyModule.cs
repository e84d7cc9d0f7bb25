/*
 * Shows one hunt target in the guild UI: HP and barrier gauges, name, tribe, resistances, a
 * barrier-kind icon, a UI copy of the enemy's sprite chip, and a drop list. InitializeEnemyModule
 * must run first, because it stores the HuntingVO that every later method reads.
 * UpdateCurrentEnemyStatus writes new HP values into that same object and refreshes only the
 * gauges. The chip loads from an asset bundle in a coroutine callback. Each SpriteRenderer becomes
 * a UI Image, and the parts are then recentred as a group. The buttons open a description window
 * or the party select screen, both fed from the stored HuntingVO.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalriren;
using Jalriren.UI;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using Scenes.WorldMap;
using Scenes.Matching;
using UniLinq;
using Scenes.Shared;

namespace  Scenes.Guild
{
	public class GuildHuntEnemyModule : MonoBehaviour {

		[SerializeField] private Image _remainHPGauge = default;
		[SerializeField] private Text _remainHPText = default;
		[SerializeField] private GameObject _remainBarrierInfo = default;
		[SerializeField] private Image _remainBarrierGauge = default;    
		[SerializeField] private Text _remainBarrierText = default;    
		[SerializeField] private ShadingButton _battleStartButton = default;
		[SerializeField] private Image _battleStartFrame = default;
		[SerializeField] private GameObject _enemyPartsPrefab = default;
		[SerializeField] private Transform _enemyChipParent = default;
		[SerializeField] private Text _enemyNameText = default;       // 敵ユニットの名前
		[SerializeField] private Text _enemyTribeKindText = default;
		[SerializeField] private EnemyResistance _enemyResistance = default;   // 敵ユニットの耐性コンポーネント
		[SerializeField] private GameObject _enemyBarrierInfoGO = default; //　障壁情報コンポーネント
		[SerializeField] private RawImage _barrierKindIcon = default;  // 属性バリアアイコン
		[SerializeField] private GameObject _enemyDropListGO = default;    // ドロップリストアイテム
		[SerializeField] private GameObject _huntDropListItemPrefab = default;    // ドロップアイテム
		[SerializeField] private Material _alphaMaterial = default;
		[SerializeField] private Material _textAlphaMaterial = default;
		[SerializeField] private GameObject _descriptionWindowPrefab = default;
		[SerializeField] private GameObject _partySelectScreenPrefab = default;

		private HuntingVO _huntingVO;
		private List<DropListItem> _dropListItemList;
		/// <summary>
		/// Holds the pending chip load so ClearEnemyChip can dispose it before a new load starts,
		/// so a late callback does not add parts over the new chip.
		/// </summary>
		private IDisposable _loadChipSub;

		/// <summary>
		/// The list must exist before CreateEnemyDropList runs, because ClearListItems iterates it.
		/// </summary>
		public void InitializeEnemyModule(HuntingVO huntingVO) {
			_huntingVO = huntingVO;
			_dropListItemList = new List<DropListItem>();
			UpdateHuntingData(_huntingVO); 
			UpdateEnemyData();
		}

		public void UpdateHuntingData(HuntingVO huntingVO) {
			// The fill is current over maximum: 300 of 1200 gives 0.25. The cast to float makes a
			// zero maximum yield infinity or NaN instead of throwing.
			_remainHPGauge.fillAmount = (float)huntingVO.enemy_hp / (float)huntingVO.masterVO.enemy_unit_master.max_hp;
			_remainHPText.text = "残りHP / " + huntingVO.enemy_hp;
			_remainBarrierGauge.fillAmount = (float)huntingVO.enemy_barrier_hp / (float)huntingVO.masterVO.enemy_unit_master.attribute_barrier_hp;	   
			_remainBarrierText.text = "残り障壁 / " + huntingVO.enemy_barrier_hp;
		}

		/// <summary>
		/// This mutates the shared HuntingVO, so a party screen opened later receives these updated
		/// values.
		/// </summary>
		public void UpdateCurrentEnemyStatus(int enemyHP, int enemyBarrierHP) {
			_huntingVO.enemy_hp = enemyHP;
			_huntingVO.enemy_barrier_hp = enemyBarrierHP;
			UpdateHuntingData(_huntingVO);
		}

		private void UpdateEnemyData() {
			var enemyUnitMasterVO = _huntingVO.masterVO.enemy_unit_master;
			// 敵ユニットの名前の更新
			_enemyNameText.text = enemyUnitMasterVO.name;

			// 敵の種族の更新
			_enemyTribeKindText.text = "種族: " + GameInfoVO.TRIBE_KIND_LABEL [enemyUnitMasterVO.tribe_kind];

			// 敵ユニットの類タイプ属性の耐性情報の更新
			_enemyResistance.Initialize(enemyUnitMasterVO);

			// 障壁属性の設定
			var barrierTexure = GetBarrierKindTexture(enemyUnitMasterVO.attribute_barrier_kind);
			// A Unity Object tests false when null, so an unknown barrier kind hides both the
			// barrier info panel and the barrier gauge.
			if (barrierTexure) {
				_enemyBarrierInfoGO.SetActive(true);
				_remainBarrierInfo.SetActive (true);
				_barrierKindIcon.texture = barrierTexure;
			}else {
				_enemyBarrierInfoGO.SetActive(false);
				_remainBarrierInfo.SetActive (false);
			}
			// チップ部分更新
			StartCoroutine(SetEnemyChip(enemyUnitMasterVO, 0.0f));

			// ドロップアイテム一覧の更新
			CreateEnemyDropList();
		}

		private void CreateEnemyDropList() {
			ClearListItems();

			// ドロップアイテムを並び替え
			var sortedDropItemList = _huntingVO.masterVO.enemy_group_master.drop_item_array
				.OrderByDescending(a => a.item_code).OrderByDescending(__ => __.drop_type == 2).ToList();

			// 同じアイテムの場合は確率の高い方を表示するようにする
			List<DropItem> uniqDropItemList = new List<DropItem>();
			// The second OrderByDescending becomes the primary key, so drop_type 2 entries come
			// first. Under LINQ's stable sort, the item_code order holds within each group.
			foreach (var dropItem in sortedDropItemList){
				// The first entry per item_code is kept and its drop_ratio raised to the highest
				// seen. Item 5 listed at 10 and 30 shows one row at 30. The kept object comes from
				// the master array, so that array's value changes too.
				var item = uniqDropItemList.FirstOrDefault(a => a.item_code == dropItem.item_code);
				if(item != null){
					item.drop_ratio = item.drop_ratio <= dropItem.drop_ratio ? dropItem.drop_ratio : item.drop_ratio;
				}else{
					uniqDropItemList.Add(dropItem);
				}
			}
			foreach (var dropItem in uniqDropItemList){
				var droplistItem = Instantiate(_huntDropListItemPrefab).GetComponent<DropListItem>();
				droplistItem.Initialize(dropItem, _alphaMaterial, _textAlphaMaterial);
				// Passing false keeps the prefab's local layout instead of preserving its world
				// position.
				droplistItem.transform.SetParent(_enemyDropListGO.transform, false);				
				_dropListItemList.Add(droplistItem);
			}
		}

		/// <summary>
		/// Only codes 10, 11, 12, 20 and 21 map to icons; any other code returns null.
		/// </summary>
		private Texture GetBarrierKindTexture(int barrierKind) {
			UITextureAssets assets = SceneLoader.Instance.uiAssets;
			switch (barrierKind){
			case 10:
				return assets.iconAttrFire;
			case 11:
				return assets.iconAttrWater;
			case 12:
				return assets.iconAttrWind; 
			case 20:
				return assets.iconAttrLight;
			case 21:
				return assets.iconAttrDark;
			default:
				return null;
			}
		}

		/// <summary>
		/// The old chip is cleared before the wait, so nothing from a previous enemy shows while
		/// the new bundle loads.
		/// </summary>
		public IEnumerator SetEnemyChip(EnemyUnitMasterVO enemyUnitMasterVO, float offset = 0.0f){
			ClearEnemyChip();
			yield return new WaitForSeconds(offset);
			_loadChipSub = SceneLoader.Instance.LoadAssetBundleAsync (enemyUnitMasterVO.chip_path, (UnityEngine.Object asset) => {

				Transform chip = ((GameObject)asset).transform;
				GameObject baseGO = chip.FindDeep("Base");
				var spriteRenderers = baseGO.transform.GetComponentsInChildren<SpriteRenderer>();
				// Converts world units to UI pixels: a chip scale of 0.5 and a Base scale of 2
				// give a rate of 100, so a sprite 1.28 units wide becomes 128 pixels wide.
				float rate = chip.transform.localScale.x * baseGO.transform.localScale.x * 100.0f;

				// Parts are created in sortingOrder order, and later siblings draw on top in UI,
				// so the layering matches the original renderers.
				var sortedSpriteRenderers = spriteRenderers.OrderBy(sr => sr.sortingOrder);

				foreach(var sr in sortedSpriteRenderers){
					if(sr.sprite == null || sr.name == "Shadow"){ // 影は表示しない
						continue;
					}

					RectTransform sprite = Instantiate(_enemyPartsPrefab).transform as RectTransform;
					sprite.SetParent(_enemyChipParent, false);
					sprite.localRotation = sr.transform.localRotation;
					sprite.GetComponent<Image>().sprite = sr.sprite;
					sprite.sizeDelta = sr.sprite.bounds.size * rate;

					// 反転取得
					float flip = sr.flipX ? -1.0f : 1.0f;
					float flipY = sr.flipY ? -1.0f : 1.0f;
					sprite.localScale = new Vector3(sr.transform.localScale.x * flip, sr.transform.localScale.y * flipY);

					// Converts the sprite's pixel pivot to a normalized pivot: 32 in a
					// 64-pixel-wide rect gives 0.5.
					sprite.pivot = new Vector2(sr.sprite.pivot.x / sr.sprite.rect.width, sr.sprite.pivot.y / sr.sprite.rect.height);
					sprite.anchoredPosition = sr.transform.localPosition * rate;

					// Adds only the immediate parent's local position, one level up, for parts not
					// directly under Base.
					if(sr.transform.parent.gameObject.name != "Base"){ // base以下直下でなかったら
						Transform parentSprite = sr.transform.parent;
						sprite.anchoredPosition = sprite.anchoredPosition + rate*new Vector2(parentSprite.transform.localPosition.x,parentSprite.transform.localPosition.y);
					}
				}
				// Runs inside the callback, after every part exists, so the bounds cover the whole
				// chip.
				CheckAndFixEnemyChipPos();
			} );
		}

		/// <summary>
		/// Builds the bounding box of all parts from position, size and pivot, then shifts every
		/// part so the box centre sits at the origin. For example, spans of -50..50 and 150..250
		/// give a centre of 100, so each part moves by -100. With no children, Max on the empty
		/// lists throws.
		/// </summary>
		private void CheckAndFixEnemyChipPos() {
			List<float> maxXList = new List<float>();
			List<float> maxYList = new List<float>();
			List<float> minXList = new List<float>();
			List<float> minYList = new List<float>();
			foreach(Transform child in _enemyChipParent.transform){
				RectTransform childRect = child as RectTransform;
				maxXList.Add(childRect.anchoredPosition.x +  childRect.sizeDelta.x*(1 - childRect.pivot.x));
				maxYList.Add(childRect.anchoredPosition.y +  childRect.sizeDelta.y*(1 - childRect.pivot.y));
				minYList.Add(childRect.anchoredPosition.y -  childRect.sizeDelta.y*childRect.pivot.y);
				minXList.Add(childRect.anchoredPosition.x -  childRect.sizeDelta.x*childRect.pivot.x);
			}

			float maxx = maxXList.Max( a => a );
			float maxy = maxYList.Max( a => a );
			float minx = minXList.Min( a => a );
			float miny = minYList.Min( a => a );
			float center_x = (maxx + minx)*0.5f;
			float center_y = (maxy + miny)*0.5f;

			foreach(Transform child in _enemyChipParent.transform){
				RectTransform childRect = child as RectTransform;
				childRect.anchoredPosition = new Vector2(childRect.anchoredPosition.x - center_x, childRect.anchoredPosition.y - center_y);
			}
		}

		/// <summary>
		/// Disposing first stops an in-flight load from adding parts. Destroy only takes effect at
		/// the end of the frame.
		/// </summary>
		private void ClearEnemyChip() {
			if(_loadChipSub != null){
				_loadChipSub.Dispose();
				_loadChipSub = null;
			}

			foreach (Transform child in _enemyChipParent) {
				Destroy(child.gameObject);
			}
		}

		/// <summary>
		/// Handles on enemy preview tips button click.
		/// </summary>
		public void OnClickTipsButton() {
			// Opens the enemy's description text in a modal window.
			var window = Instantiate(_descriptionWindowPrefab).GetComponent<RaidBossDescriptionWindow>();
			window.Initialize(_huntingVO.masterVO.description);
			WindowManager.OpenWithModal(window, true);	
		}

		public void OnClickBattleStart() {
			// パーティ編成画面を開く
			var screen = Instantiate(_partySelectScreenPrefab).GetComponent<PartySelectScreen>();
			// Passes the same HuntingVO, so party selection sees any HP updates applied here.
			screen.InitializeAsHunting(_huntingVO);
			ScreenManager.Open(screen, false, true, true, true);
		}

		/// <summary>
		/// Destroys the tracked items, then clears the container's remaining children, and empties
		/// the list so no destroyed references remain.
		/// </summary>
		private void ClearListItems() {
			foreach(DropListItem dropListItem in _dropListItemList) {
				Destroy(dropListItem.gameObject);
			}
			_enemyDropListGO.transform.DestroyAllChild();
			_dropListItemList.Clear();
		}
	}
}
