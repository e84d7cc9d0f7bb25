/*
 * Drives a boss-selection panel. Initialize creates one list item per raid entry, then selects
 * either the entry whose code matches a given raid code or the first entry. Selecting a raid
 * (UpdateEnemyPopVO) lays out and toggles the difficulty buttons, refreshes the AP or item cost,
 * restarts a coroutine that rebuilds the enemy preview from an asset bundle, and picks a default
 * difficulty. Choosing a difficulty moves the highlight frame and passes the matching enemy unit
 * to the assignment view, and the decide button hands the current raid and difficulty to the
 * caller's callback. The AP label subscription is created and released separately by
 * CreateSubscription and DisposeSubscription.
 */
using System.Collections;
using System.Collections.Generic;
using Jalriren.SceneController;
using Scenes.Shared;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;

using UniRx;
using System;
using UniLinq;
using Jalriren.Core;
using Jalriren.UI;

/**
 * 
 * 挑戦するボス選択モジュール
 * 表示情報は難易度を選択した時のデータで更新する。
 **/
namespace Scenes.Matching
{
	public class BossListModule : MonoBehaviour
	{
		/// <summary>
		/// Entries shown in the list, in the order their items are created; set by Initialize.
		/// </summary>
		private List<RaidMasterVO> _raidMasterVOs;
		/// <summary>
		/// Raid whose details are on screen; null until the first selection, and UpdateEnemyPopVO
		/// compares against its code to skip reselecting the same raid.
		/// </summary>
		private RaidMasterVO _currentRaidMasterVO;

		[SerializeField]
		private Text _tribeText;

		[SerializeField]
		private Text _bossNameText;

		[SerializeField]
		private GameObject _bossListItemPrefab;

		[SerializeField]
		private Transform _bossListParent;

		[SerializeField]
		private CutInOut _cutInOut;

		[SerializeField]
		private GameObject _enemyPartsPrefab;

		[SerializeField]
		private Transform _enemyChipParent;

		[SerializeField]
		private RawImage _bossListBg;

		[SerializeField]
		private GameObject _raidBossDescriptionWindowPrefab;

		[SerializeField]
		private GameObject _requiredAPIcon;

		[SerializeField]
		private ItemIcon _requiredItemIcon;

		[SerializeField]
		private Text _requireNumText;
		[SerializeField]
		private Text _currentAPText;
		[SerializeField]
		private Text _currentItemNumText;
		
		[SerializeField]
		private EnemyUnitAssignment _enemyUnitAssignment;

		[SerializeField]
		private DifficultyButton _easyButton;

		[SerializeField]
		private DifficultyButton _normalButton;

		[SerializeField]
		private DifficultyButton _hardButton;

		[SerializeField]
		private DifficultyButton _veryHardButton;

		[SerializeField]
		private DifficultyButton _superHardButton;
		
		[SerializeField]
		private DifficultyButton _extremeHardButton;

		[SerializeField]
		private GameObject _cloudGO;

		[SerializeField]
		private GameObject _chooseDifficultyGO;

		[SerializeField]
		private RawImage _barrierIcon;

		[SerializeField]
		private GameObject _needSkillGO;

		[SerializeField]
		private GameObject _frameGO;

		[SerializeField]
		private Button _decideButton;

		/// <summary>
		/// Handler given to Initialize and invoked by OnClickDecideButton with the current raid and
		/// the selected difficulty.
		/// </summary>
		private Action<RaidMasterVO, int> _onClickDecideCallBack;

		private List<BossListItem> _createdBossListItem = new List<BossListItem>();

		/// <summary>
		/// Selected difficulty as the integer value of RaidMasterVO.Difficulty; 0 means none
		/// chosen, which InitDefaultDifficult replaces with the first usable button.
		/// </summary>
		private int _selectDifficulty = 0;

		[SerializeField]
		private Sprite _sealedIconSprite;

		[SerializeField]
		private GameObject _eventDescription; //!< イベントでの説明表示

		/// <summary>
		/// Filled in Awake from the scene layout so non-event selections can restore positions
		/// after event positions were applied.
		/// </summary>
		private Vector2 _easyButtonNeutralPos;
		private Vector2 _normalButtonNeutralPos;
		private Vector2 _hardButtonNeutralPos;
		[SerializeField]
		private Vector2 _easyButtonEventPos;
		[SerializeField]
		private Vector2 _normalButtonEventPos;
		[SerializeField]
		private Vector2 _hardButtonEventPos;

		/// <summary>
		/// When true, very hard and super hard are hidden and easy, normal and hard move to the
		/// serialized event positions.
		/// </summary>
		private bool _isEvent;	//!< イベント中かどうか
		// 難易度ボタンのリスト
		private List<DifficultyButton> difficultyButtonList;
		/// <summary>
		/// Keeps _currentAPText in step with the player's AP; created by CreateSubscription and
		/// released by DisposeSubscription.
		/// </summary>
		private IDisposable _apSubscription;
		/// <summary>
		/// Pending asset-bundle load for the enemy preview, disposed by ClearEnemyChip before a new
		/// preview is built.
		/// </summary>
		private IDisposable _loadChipSub;
		/// <summary>
		/// Running SetEnemyChip coroutine, stopped before another starts so only the latest
		/// selection builds a preview.
		/// </summary>
		private IEnumerator _waitIEnumerator;

		private void Awake()
		{
			// Recorded once so the non-event branch of UpdateEnemyPopVO can undo event
			// positioning.
			_easyButtonNeutralPos = _easyButton.GetRectTransform().anchoredPosition;
			_normalButtonNeutralPos = _normalButton.GetRectTransform().anchoredPosition;
			_hardButtonNeutralPos = _hardButton.GetRectTransform().anchoredPosition;
			
		}
		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="raidMasterVOs">Raid master vo.</param>
		/// <param name="onClickDecide">On click decide.</param>
		/// <param name="raidCode">Raid code.</param>
		public void Initialize(List<RaidMasterVO> raidMasterVOs, Action<RaidMasterVO, int> onClickDecide, int raidCode, RaidMasterVO.Difficulty difficulty, bool isEvent = false)
		{
			_isEvent = isEvent;

			_raidMasterVOs = raidMasterVOs;
			_onClickDecideCallBack = onClickDecide;
			// UpdateEnemyPopVO indexes this list by difficulty value minus one and treats index 5
			// as the extreme button, so the order here matters.
			difficultyButtonList = new List<DifficultyButton>()
			{
				_easyButton,
				_normalButton,
				_hardButton,
				_veryHardButton,
				_superHardButton,
				_extremeHardButton

			};
			// Must run before the selection below, which looks up an item by child index under
			// _bossListParent.
			CreateBossList();

			// ボスリスト更新
			if (_raidMasterVOs.Count > 0) {
				//raidCodeより起動した場合
				if (raidCode != 0) {
					int index = 0;
					// Finds the requested raid; for list codes [3, 7] and raidCode 7 the index is
					// 1.
					index = _raidMasterVOs.FindIndex((a) => {
							return a.code == raidCode;
					});
					// An unknown raid code opens a notice window and falls back to the first raid.
					if (index == -1) {
						ConfirmWindow cw = ConfirmWindow.Build("確認", "現在その協力戦は開催されていません", null, "閉じる");
						WindowManager.OpenWithModal(cw);
						index = 0;
					}
					// Goes through OnClickBossListItem so the cursor also moves to that item; the
					// caller's difficulty becomes the preferred default.
					OnClickBossListItem (_bossListParent.GetChild (index).GetComponent<BossListItem> (), (int) difficulty);
				} else {
					// Without a raid code the first raid is shown with a 0.25 s delay before its
					// preview loads; its cursor was already turned on by CreateBossList.
					UpdateEnemyPopVO (_raidMasterVOs [0], (int) difficulty, 0.25f);
				}
			}

			(_bossListParent as RectTransform).anchoredPosition = new Vector2(0, (_bossListParent as RectTransform).anchoredPosition.y);
		}

		private void Update()
		{
			// Each frame shifts the background's UV x by 0.1 per second, giving a continuous
			// horizontal scroll.
			var uvrect = _bossListBg.uvRect;
			_bossListBg.uvRect = new Rect(uvrect.x + Time.deltaTime * 0.1f, uvrect.y, uvrect.width, uvrect.height);
		}

		/// <summary>
		/// 表示データ更新
		/// </summary>
		/// <param name="raidMasterVO">Raid master vo.</param>
		/// <param name="selectedDifficulty">Selected difficulty.</param>
		/// <param name="offset">Offset.</param>
		private void UpdateEnemyPopVO(RaidMasterVO raidMasterVO, int selectedDifficulty=0, float offset= 0.05f) {

			Debug.Log("selectedDifficultyFas= " +selectedDifficulty);
			
			// Reselecting the raid already shown returns here, so the difficulty passed in is
			// ignored in that case.
			if (_currentRaidMasterVO!= null && raidMasterVO.code == _currentRaidMasterVO.code)	{
				return;
			}
			
			// イベント中だったら難易度ボタン表示変更
			if (_isEvent) {
				// Event layout: three buttons at event positions, very hard and super hard hidden,
				// event description shown.
				_easyButton.GetRectTransform().anchoredPosition = _easyButtonEventPos;
				_normalButton.GetRectTransform().anchoredPosition = _normalButtonEventPos;
				_hardButton.GetRectTransform().anchoredPosition = _hardButtonEventPos;
				
				_veryHardButton.gameObject.SetActive(false);
				_superHardButton.gameObject.SetActive(false);

				_eventDescription.SetActive(true);
			} else {
				_easyButton.GetRectTransform().anchoredPosition = _easyButtonNeutralPos;
				_normalButton.GetRectTransform().anchoredPosition = _normalButtonNeutralPos;
				_hardButton.GetRectTransform().anchoredPosition = _hardButtonNeutralPos;
				
				_veryHardButton.gameObject.SetActive(true);
				_superHardButton.gameObject.SetActive(true);

				_eventDescription.SetActive(false);
			}

			// Assigned before UpdateRequreItem, which reads _currentRaidMasterVO.
			_currentRaidMasterVO = raidMasterVO;
			UpdateRequreItem();

			// Stopping the previous coroutine keeps two previews from building into the same
			// parent.
			if(_waitIEnumerator != null){
				StopCoroutine(_waitIEnumerator);
				_waitIEnumerator = null;
			}
				
			// The preview always uses the raid's base enemyUnitMaster, not the per-difficulty one.
			_waitIEnumerator = SetEnemyChip(raidMasterVO.enemyUnitMaster, offset);
			StartCoroutine(_waitIEnumerator);

			// 難易度のプッシュボタンの可否更新
			// 可：ACTIVE 不可：INACTIVE 設定なし:SEALED

			bool isFindActivated = false;
			// For each difficulty the button is first sealed or unsealed by whether an enemy group
			// code exists, then gated by required rank; isFindActivated turns true when
			// CheckPlayable reports a button unlocked.
			foreach (var enumType in System.Enum.GetValues(typeof(RaidMasterVO.Difficulty))) {
				var difficulty = (RaidMasterVO.Difficulty)enumType;
				// Enum value minus one is the list index, so each Difficulty value must fall
				// between 1 and 6.
				var button = difficultyButtonList[(int)difficulty-1];
				button.UpdatePushable(_currentRaidMasterVO.GetDifficultyEnemyGroupCode((int)difficulty),(int)difficulty, _sealedIconSprite);
				if(button.CheckPlayable(_currentRaidMasterVO.GetDifficultyRequiredRank((int)difficulty))){
					isFindActivated = true;
				}
			}

			// With no unlocked button the frame is hidden and the decide button cannot be pressed.
			_frameGO.SetActive(isFindActivated);

			_decideButton.interactable = isFindActivated;

			// A raid with an extreme-hard group shows only the extreme button and the cloud, hides
			// the difficulty prompt, and forces selectedDifficulty to 6 whatever was requested.
			if(_currentRaidMasterVO.extreme_hard_enemy_group_code > 0){
				difficultyButtonList.ForEach(a => {
					a.gameObject.SetActive(false);
				});
				
				difficultyButtonList[5].gameObject.SetActive(true);
				_cloudGO.SetActive(true);
				_chooseDifficultyGO.SetActive(false);
				selectedDifficulty = 6;
			}else{
				difficultyButtonList.ForEach(a => {
					// Every button is shown except, during events, very hard and super hard; the
					// extreme button is hidden next.
					a.gameObject.SetActive(!_isEvent || (a != _veryHardButton && a != _superHardButton));
				});
				
				difficultyButtonList[5].gameObject.SetActive(false);
				_cloudGO.SetActive(false);	
				_chooseDifficultyGO.SetActive(true);
			}

			Debug.Log("selectedDifficultyend= " +selectedDifficulty);

			// Runs last because it reads each button's final active, enabled and interactable
			// state.
			InitDefaultDifficult(selectedDifficulty);
		}

		public void CreateSubscription() {
			// Sets the label at once, then ObserveEveryValueChanged polls ap each frame and
			// rewrites it on change; pair each call with DisposeSubscription, since a second call
			// replaces the stored subscription.
			_currentAPText.text = App.core.playerVO.ap.ToString();
			_apSubscription = App.core.playerVO.ObserveEveryValueChanged(a => a.ap).Subscribe ((a) => {
				_currentAPText.text = a.ToString();
			});
		}


		/// <summary>
		/// 必要アイテム情報更新
		/// </summary>
		private void UpdateRequreItem(){

			// Item-cost raids show the required count, the owned count looked up in
			// App.core.itemMasters by required_item_code, and the item icon; other raids show
			// required AP and the live AP label.
			if(_currentRaidMasterVO.able_to_use_item){
				_requireNumText.text = _currentRaidMasterVO.required_item_num.ToString();
				_currentItemNumText.text = App.core.itemMasters[_currentRaidMasterVO.required_item_code].have_num.ToString();
				_currentItemNumText.gameObject.SetActive(true);
				_currentAPText.gameObject.SetActive(false);
				_requiredItemIcon.SetItemIcon(App.core.itemMasters[_currentRaidMasterVO.required_item_code].asset_bundle_icon_path);
				_requiredItemIcon.gameObject.SetActive(true);
				_requiredAPIcon.gameObject.SetActive(false);
			}else{
				_requireNumText.text = _currentRaidMasterVO.required_ap.ToString();
				_currentItemNumText.gameObject.SetActive(false);
				_currentAPText.gameObject.SetActive(true);
				_requiredItemIcon.gameObject.SetActive(false);
				_requiredAPIcon.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// A nonzero request is kept as is; 0 falls through easy to extreme and takes the first
		/// button that is interactable, whose component is enabled and whose object is active.
		/// Example: easy not interactable and normal interactable gives NORMAL; if none qualifies,
		/// 0 is passed on.
		/// </summary>
		private void InitDefaultDifficult(int selectDifficulty = 0){

            Debug.Log("difficulty = " +selectDifficulty);
			_selectDifficulty = selectDifficulty;
			
			if(_selectDifficulty == 0 && _easyButton.interactable && _easyButton.enabled && _easyButton.gameObject.activeSelf){
				_selectDifficulty = (int)RaidMasterVO.Difficulty.EASY;
			}

			if(_selectDifficulty == 0 && _normalButton.interactable && _normalButton.enabled && _normalButton.gameObject.activeSelf){
				_selectDifficulty = (int)RaidMasterVO.Difficulty.NORMAL;
			}

			if(_selectDifficulty == 0 && _hardButton.interactable && _hardButton.enabled && _hardButton.gameObject.activeSelf){
				_selectDifficulty = (int)RaidMasterVO.Difficulty.HARD;
			}

			if(_selectDifficulty == 0 && _veryHardButton.interactable && _veryHardButton.enabled && _veryHardButton.gameObject.activeSelf){
				_selectDifficulty = (int)RaidMasterVO.Difficulty.VERY_HARD;
			}

			if(_selectDifficulty == 0 && _superHardButton.interactable && _superHardButton.enabled && _superHardButton.gameObject.activeSelf){
				_selectDifficulty = (int)RaidMasterVO.Difficulty.SUPER_HARD;
			}

			if(_selectDifficulty == 0 && _extremeHardButton.interactable && _extremeHardButton.enabled && _extremeHardButton.gameObject.activeSelf){
				_selectDifficulty = (int)RaidMasterVO.Difficulty.EXTREME_HARD;
			}

			
			// Routed through OnClickDifficultyButton so the frame and enemy details match the
			// chosen value.
			OnClickDifficultyButton(_selectDifficulty);
		}
		
		/// <summary>
		/// 難易度更新
		/// </summary>
		/// <param name="difficulty">Difficulty.</param>
		private void OnUpdateDifficult(int difficulty){

			EnemyUnitMasterVO enemyUnitMasterVO;
			// Difficulty 0 falls back to the raid's base enemy unit.
			if(difficulty == 0){
				enemyUnitMasterVO = _currentRaidMasterVO.enemyUnitMaster;
			}else{
				enemyUnitMasterVO = _currentRaidMasterVO.EnemyUnitMasterFromDifficulty((RaidMasterVO.Difficulty) difficulty);

				Debug.Log("bbb="+_currentRaidMasterVO.EnemyUnitMasterFromDifficulty((RaidMasterVO.Difficulty) difficulty));
			}

			// 属性有効化表示
			var barrierTexture = GetBarrierKindTexture(enemyUnitMasterVO.attribute_barrier_kind);
			if(barrierTexture){
				_needSkillGO.SetActive(true);
				_barrierIcon.texture = barrierTexture;
			}else{
				_needSkillGO.SetActive(false);
			}


			// Hands the chosen enemy unit to the assignment view.
			_enemyUnitAssignment.SetData(enemyUnitMasterVO);
		}

		private void CreateBossList()
		{
			// Destroy is deferred to the end of the frame, so old items stay children of
			// _bossListParent until then, ahead of the new ones.
			ClearBossList();

			var isFirstItem = true;
			foreach (var raidMasterVO in _raidMasterVOs)
			{
				// 生成
				var obj = Instantiate<GameObject>(_bossListItemPrefab).GetComponent<BossListItem>();
				// Clicks from the list always pass difficulty 0, so the default-difficulty
				// fallback picks the first usable button.
				obj.SetData(raidMasterVO, bossListItem =>
					{
						OnClickBossListItem(bossListItem, 0);
					});

				// Only the first created item starts with its cursor on.
				obj.SelectedCursorActive(isFirstItem);

				// Passing false keeps the item's prefab-local layout under the list instead of its
				// world position.
				obj.transform.SetParent(_bossListParent, false);
				_createdBossListItem.Add(obj);
				isFirstItem = false;
			}
		}

		// ボスリストアイテムがタップされた時
		private void OnClickBossListItem(BossListItem clickedBossListItem, int diffculty = 0) {

			Debug.Log("difficultyc = "+ diffculty);
			UpdateEnemyPopVO(clickedBossListItem.RaidMasterVO, diffculty, 0.05f);

			// Turns every cursor off and then the clicked one on, so one item is marked at a time.
			foreach (var item in _createdBossListItem) {
				item.SelectedCursorActive(false);
			}

			clickedBossListItem.SelectedCursorActive(true);
		}

		private void ClearBossList()
		{
			_createdBossListItem.Clear();
			foreach (Transform itemTf in _bossListParent)
			{
				Destroy(itemTf.gameObject);
			}
		}

		// 敵チップ再読み込み
		private IEnumerator SetEnemyChip(EnemyUnitMasterVO enemyUnitMasterVO, float offset = 0.05f) {

			// 敵チップのアップデートが多すぎて、フレーム数が減る
			// ローディング中に読み込むと重くなるため少し待つ
            ClearEnemyChip();
			// Old parts are cleared before the wait, leaving the preview empty during it; the wait
			// is 0.25 s for Initialize's first raid and 0.05 s after clicks.
			yield return new WaitForSeconds (offset);

			var chipPath = enemyUnitMasterVO.chip_path;
			// The callback builds one UI Image per SpriteRenderer under the bundle's "Base" child,
			// created in ascending sortingOrder so higher-order parts become later siblings and
			// draw on top.
			_loadChipSub = SceneLoader.Instance.LoadAssetBundleAsync (chipPath, (UnityEngine.Object asset) => {

				var folder = asset as GameObject;

				{
					// 敵モンスターのスプライトをコピーする用
					var chipFolder = folder.transform;

					var baseFolder = chipFolder.FindDeep ("Base", false);

					var spriteRenderers = baseFolder.transform.GetComponentsInChildren<SpriteRenderer>();
					var orderedSpriteRenderers = spriteRenderers.OrderBy(sr => sr.sortingOrder);

					// Converts sprite units to UI units. Example: root x scale 1 and Base x scale
					// 0.5 give 50, so a sprite 2 units wide becomes 100 wide.
					var scale = 100f * chipFolder.transform.localScale.x * baseFolder.transform.localScale.x;
					foreach (var spriteRenderer in orderedSpriteRenderers) {

						// Renderers with no sprite, or named "Shadow", are left out of the
						// preview.
						if (spriteRenderer.sprite == null || spriteRenderer.name == "Shadow") {
							continue;
						}

						var enemyParts = Instantiate<GameObject>(_enemyPartsPrefab).transform as RectTransform;
						enemyParts.SetParent(_enemyChipParent, false);

						enemyParts.localRotation = spriteRenderer.transform.localRotation;
						enemyParts.GetComponent<Image>().sprite = spriteRenderer.sprite;
						enemyParts.sizeDelta = spriteRenderer.sprite.bounds.size * scale;

						// Flip flags become a negative scale; flipX on a renderer with
						// localScale.x 1 gives -1.
						var xFilp = !spriteRenderer.flipX ? 1f : -1f;
						var yFilp = !spriteRenderer.flipY ? 1f : -1f;
						var currentScale = spriteRenderer.transform.localScale;
						enemyParts.localScale = new Vector3(currentScale.x * xFilp, currentScale.y * yFilp);

						// スプライトは補正されているのでそのままつかう
						enemyParts.pivot = new Vector2(spriteRenderer.sprite.pivot.x / spriteRenderer.sprite.rect.width, spriteRenderer.sprite.pivot.y / spriteRenderer.sprite.rect.height);
						// Local position scaled by the same factor as the size keeps parts in
						// proportion.
						enemyParts.anchoredPosition = spriteRenderer.transform.localPosition * scale;

						// 親がBaseフォルダでなければ親の位置オフセットをかける
						if(spriteRenderer.transform.parent.gameObject.name != "Base"){
							var offsetTransform = spriteRenderer.transform.parent;
							enemyParts.anchoredPosition += scale * new Vector2(offsetTransform.transform.localPosition.x, offsetTransform.transform.localPosition.y);
						}
					}

					// ターゲット位置の補正
					CheckAndFixEnemyChipPos();
				}

			});
		}

		// ターゲット位置が見切れていたら補正して真ん中にもってくる
		private void CheckAndFixEnemyChipPos() {
			// Computes the bounding box of all parts from anchoredPosition, sizeDelta and pivot,
			// then shifts every part by the box centre. Example: one part at x 10, width 40, pivot
			// 0.5 spans -10 to 30, so xMid is 10 and it moves to x 0. Rotation and scale are not
			// counted, and with no parts Max on the empty lists throws.
			var xTopPositions = new List<float>();
			var yTopPositions = new List<float>();
			var xLowPositions = new List<float>();
			var yLowPositions = new List<float>();
			foreach (Transform child in _enemyChipParent.transform)
			{
				var rect = child as RectTransform;

				xTopPositions.Add(rect.anchoredPosition.x + rect.sizeDelta.x * (1 - rect.pivot.x));
				yTopPositions.Add(rect.anchoredPosition.y + rect.sizeDelta.y * (1 - rect.pivot.y));

				yLowPositions.Add(rect.anchoredPosition.y - rect.sizeDelta.y * (rect.pivot.y));
				xLowPositions.Add(rect.anchoredPosition.x - rect.sizeDelta.x * (rect.pivot.x));
			}

			var xMid = (xTopPositions.Max(a=>a) + xLowPositions.Min(a=>a)) * 0.5f;
			var yMid = (yTopPositions.Max(a=>a) + yLowPositions.Min(a=>a)) * 0.5f;

			foreach (Transform child in _enemyChipParent.transform)
			{
				var rect = child as RectTransform;
				rect.anchoredPosition = new Vector2(rect.anchoredPosition.x - xMid, rect.anchoredPosition.y - yMid);
			}
		}

		// 敵チップクリア
		private void ClearEnemyChip()
		{
			// Disposes any pending load before destroying the existing parts.
			if(_loadChipSub != null){
				_loadChipSub.Dispose();
				_loadChipSub = null;
			}

			foreach (Transform childTf in _enemyChipParent)
			{
				Destroy(childTf.gameObject);
			}
		}

		public void OnClickDifficultyButton(int difficulty) {

			// Stored so OnClickDecideButton reports this value.
			_selectDifficulty = difficulty;
            Debug.Log("difficulty = "+difficulty);

			//フレームのスケール固定
			_frameGO.transform.localScale = new Vector3(1f,1f,1f);

			switch ((RaidMasterVO.Difficulty)difficulty) {
				case RaidMasterVO.Difficulty.EASY:
				_frameGO.transform.position = _easyButton.transform.position;
					break;
				case RaidMasterVO.Difficulty.NORMAL:
				_frameGO.transform.position = _normalButton.transform.position;
					break;
				case RaidMasterVO.Difficulty.HARD:
				_frameGO.transform.position = _hardButton.transform.position;
					break;
				case RaidMasterVO.Difficulty.VERY_HARD:
				_frameGO.transform.position = _veryHardButton.transform.position;
					break;
				case RaidMasterVO.Difficulty.SUPER_HARD:
				_frameGO.transform.position = _superHardButton.transform.position;
					break;
				case RaidMasterVO.Difficulty.EXTREME_HARD:
				_frameGO.transform.position = _extremeHardButton.transform.position;
				_frameGO.transform.localScale= new Vector3(1.5f,1.5f,1.5f);
					break;
				// For 0 or unlisted values the frame keeps its last position, but the enemy
				// details still update below.
				default:
					break;
			}

			OnUpdateDifficult(difficulty);
		}
		
		// 挑戦するボタン
		public void OnClickDecideButton() {
			// Throws NullReferenceException if Initialize has not set the callback.
			_onClickDecideCallBack.Invoke(_currentRaidMasterVO, _selectDifficulty);
		}

		// 属性アイコンの取得
		private Texture GetBarrierKindTexture(int barrierKind) {
			// Codes outside 10 to 12 and 20 to 21 return null, which OnUpdateDifficult treats as
			// no barrier.
			UITextureAssets asset = SceneLoader.Instance.uiAssets;

			switch (barrierKind) {
				case 10:
					return asset.iconAttrFire;
				case 11:
					return asset.iconAttrWater;
				case 12:
					return asset.iconAttrWind;
				case 20:
					return asset.iconAttrLight;
				case 21:
					return asset.iconAttrDark;
				default:
					return null;
			}
		}

		// 敵説明画面を表示するボタン
		public void OnClickDescriptionButton()
		{
			// Reads the current raid, so a raid must have been selected first.
			var window = Instantiate<GameObject>(_raidBossDescriptionWindowPrefab).GetComponent<RaidBossDescriptionWindow>();
			window.Initialize(_currentRaidMasterVO.description);
			WindowManager.OpenWithModal(window);
		}

		// 解放難易度設定ボタン
		public void OnClickDifficultySubButton (int difficulty) {
			// Stays 0 for values outside the listed cases, and the message then shows RANK0.
			int rank = 0;

			RaidMasterVO.Difficulty type = (RaidMasterVO.Difficulty) difficulty;
			switch (type) {
				case RaidMasterVO.Difficulty.EASY:
						rank = _currentRaidMasterVO.easy_required_rank;
					break;
				case RaidMasterVO.Difficulty.NORMAL:
						rank = _currentRaidMasterVO.normal_required_rank;
					break;
				case RaidMasterVO.Difficulty.HARD:
						rank = _currentRaidMasterVO.hard_required_rank;
					break;
				case RaidMasterVO.Difficulty.VERY_HARD:
						rank = _currentRaidMasterVO.very_hard_required_rank;
					break;
				case RaidMasterVO.Difficulty.SUPER_HARD:
						rank = _currentRaidMasterVO.super_hard_required_rank;
					break;
				case RaidMasterVO.Difficulty.EXTREME_HARD:
						rank = _currentRaidMasterVO.extreme_hard_required_rank;
					break;
				default:
					break;
			}
			var window = ConfirmWindow.Build("確認", "\nこの難度はRANK"+rank.ToString()+"到達で解放されます。", null, "閉じる");
			WindowManager.OpenWithModal(window);
		}

		public void DisposeSubscription() {
			// The null check lets this run more than once or before CreateSubscription.
			if (_apSubscription != null) {
				_apSubscription.Dispose ();
				_apSubscription = null;
			}
		}
	}
}
