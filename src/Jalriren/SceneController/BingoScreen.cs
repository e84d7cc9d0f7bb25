/*
 * Shows one or more bingo cards as pages, one bingo per page, and runs the reward flow for each.
 * Initialize takes the bingo list, rewards already fetched for the first bingo and that bingo's
 * next-badge flag, and shows page 1 without a server call. Later pages load their rewards through
 * the bingo proxy the first time they are shown. On the shown card, newly completed but unseen
 * cells get a stamp animation, then a window of ordinary rewards opens, and its callback leads to
 * a particle effect and a second window for any all-complete rewards. Tapping a cell jumps to
 * where its target can be played: an area map, a raid menu or an enemy details window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Jalriren.Core;
using Jalriren.Sound;
using Jalriren.VO;
using Scenes.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.SceneController
{
	public class BingoScreen : ScreenBase
	{
		[SerializeField] private Text _periodText;
		[SerializeField] private RawImage _bingoTitleImage;
		[SerializeField] private BingoCellListItem[] _bingoCells;
		[SerializeField] private BingoReward[] _rewards;
		[SerializeField] private GameObject _pageInfoGO;
		[SerializeField] private GameObject _pageIconsGO;
		[SerializeField] private Transform _stampAnimationArea;
		[SerializeField] private SEContainer _stampSE;
		[SerializeField] private GameObject _pageIconPrefab;
		[SerializeField] private Sprite _buttonUpTexture;
		[SerializeField] private Sprite _buttonDownTexture;
		[SerializeField] private GameObject _rewardsWindowPrefab;
		[SerializeField] private SEContainer _allClearSE;
		[SerializeField] private GameObject _particlePrefab;
		private GameObject _particle;
		[SerializeField] private Transform _particleParent;
		[SerializeField] private SEContainer _particleSE;
		private GameObject _leftArrowGO;
		private GameObject _rightArrowGO;
		[SerializeField] private GameObject _nextBingoBadgeGO;

		/// <summary>
		/// One entry per page, in order: page n shows index n - 1.
		/// </summary>
		private List<BingoVO> _bingoVOs;
		private BingoVO _currentBingoVO;
		/// <summary>
		/// Bingo codes whose rewards were received while this screen is open, so going back to a
		/// page does not load its rewards again.
		/// </summary>
		private List<int> _receivedBingoCodeList;
		/// <summary>
		/// Items from the latest reward load; each LoadRewards reply replaces this list rather than
		/// adding to it.
		/// </summary>
		private List<BingoResultItemVO> _receivedItemVOs;
		private List<Image> _createdIcons;
		/// <summary>
		/// One-based page number, kept between 1 and the bingo count by ChangePage.
		/// </summary>
		private int _currentPage;
		/// <summary>
		/// Gates RewardWindowCoroutine: the rewards window opens only once this reaches END.
		/// </summary>
		private ANIMATION_STATE _stampAnimationState;
		/// <summary>
		/// Loaded assets keyed by path; UpdatePage reads each bingo's title texture here by its
		/// image_path.
		/// </summary>
		private Dictionary<string, UnityEngine.Object> _assetBundleDic;

		[SerializeField] private GameObject _enemyDatalisWindowPrefab;
		[SerializeField] private GameObject _keyRingStatusButtonGO;
		[SerializeField] private GameObject _keyRingStatusWindowPrefab;

		private void Awake()
		{
			SceneLoader.Instance.mainOverlay.HideContentListButtons();
			// The arrows are found by name anywhere under the page info object, so UpdatePage can
			// toggle them per page.
			_leftArrowGO = _pageInfoGO.FindDeep("LeftArrow", true);
			_rightArrowGO = _pageInfoGO.FindDeep("RightArrow", true);
		}

		/// <summary>
		/// Expects at least one bingo, since the first entry is read and written at once. A null
		/// resultItemVOs counts as no rewards; the received-code list is reused and cleared if
		/// Initialize runs again.
		/// </summary>
		public void Initialize(List<BingoVO> bingoVOs, List<BingoResultItemVO> resultItemVOs, bool badge,
			Dictionary<string, UnityEngine.Object> assetBundleDic)
		{
			_bingoVOs = bingoVOs;
			_currentBingoVO = bingoVOs.FirstOrDefault();
			// The flag belongs to the first bingo and decides, through SetNextBadge, whether the
			// next-page badge shows.
			_currentBingoVO.notifyNextBadge = badge;
			_assetBundleDic = assetBundleDic;
			_stampAnimationState = ANIMATION_STATE.INIT;
			if (_receivedBingoCodeList == null)
			{
				_receivedBingoCodeList = new List<int>();
			}
			else
			{
				_receivedBingoCodeList.Clear();
			}
			if (resultItemVOs == null)
			{
				_receivedItemVOs = new List<BingoResultItemVO>();
			}
			else
			{
				_receivedItemVOs = resultItemVOs;
			}
			_createdIcons = new List<Image>();
			_currentPage = 1;
			SetPageInfo();
			// isFirst makes page 1 treat its rewards as already received instead of loading them.
			UpdatePage(true);
		}

		private void UpdatePage(bool isFirst = false)
		{
			// With three bingos, page 1 hides the left arrow, page 3 hides the right one and page
			// 2 shows both; a single bingo hides both.
			_leftArrowGO.SetActive(_currentPage != 1);
			_rightArrowGO.SetActive(_currentPage != _bingoVOs.Count);
			_periodText.text = _currentBingoVO.master.end_at.ToString("yyyy年MM月dd日") + "まで";
			_bingoTitleImage.texture = (_assetBundleDic[_currentBingoVO.master.image_path]) as Texture2D;
			// Cells are refreshed before ReceiveRewards because AfterReceivedRewards picks stamp
			// targets from the cells' current data.
			UpdateBingoCells();
			SetRewardsData();
			ReceiveRewards(isFirst);
		}

		private void SetPageInfo()
		{
			// A single bingo needs no paging, so the page info area, arrows included, is hidden
			// and no icons are made.
			if (_bingoVOs.Count < 2)
			{
				_pageInfoGO.SetActive(false);
				return;
			}
			CreatePageIcons();
		}

		private void CreatePageIcons()
		{
			// One icon per bingo, added in page order, so icon i stands for page i + 1.
			for (var i = 0; i < _bingoVOs.Count; i++)
			{
				var pageIcon = Instantiate(_pageIconPrefab).GetComponent<Image>();
				_createdIcons.Add(pageIcon);
				pageIcon.transform.SetParent(_pageIconsGO.transform, false);
			}
			SetPageIconLighting();
		}

		private void SetPageIconLighting()
		{
			for (var i = 0; i < _createdIcons.Count; i++)
			{
				var pageIcon = _createdIcons[i];
				// Page is one-based and the icon index zero-based: on page 2, icon 1 gets the up
				// sprite and every other icon the down sprite.
				if (i == _currentPage - 1)
				{
					pageIcon.sprite = _buttonUpTexture;
				}
				else
				{
					pageIcon.sprite = _buttonDownTexture;
				}
			}
		}

		private void ChangePage(int page)
		{
			// Out-of-range requests are ignored: with 3 bingos, a move to page 0 or 4 does
			// nothing, so the arrow handlers need no bounds checks.
			if (page > _bingoVOs.Count || page < 1) return;
			_currentPage = page;
			_currentBingoVO = _bingoVOs[_currentPage - 1];
			UpdatePage();
			SetPageIconLighting();
		}

		public void OnClickNextButton()
		{
			// Moving forward while the badge shows counts as seeing it: the current bingo's flag
			// is cleared and the badge hidden before the page changes.
			if (_nextBingoBadgeGO.activeSelf)
			{
				_currentBingoVO.notifyNextBadge = false;
				SetNextBadge();
			}
			ChangePage(_currentPage + 1);
		}

		public void OnClickPreButton()
		{
			ChangePage(_currentPage - 1);
		}

		private void UpdateBingoCells()
		{
			// OrderBy is a stable sort, so ordering by column and then by row gives row-major
			// order: on a 3-wide card, row 0 fills slots 0 to 2 and row 1 slots 3 to 5.
			var cells = _currentBingoVO.cells
				.OrderBy(cell => cell.column)
				.OrderBy(cell => cell.row)
				.ToList();
			for (var i = 0; i < cells.Count; i++)
			{
				_bingoCells[i].SetData(cells[i], OnClickCell);
			}
		}

		public void OnClickCell(BingoCellVO cellVO)
		{
			// last_value must parse as an int; last_kind picks its meaning: 1 an area code, 2 an
			// enemy group code for raids, 3 an enemy unit code. Any other kind does nothing.
			var kindCode = int.Parse(cellVO.master.last_value);
			switch (cellVO.master.last_kind)
			{
				case 1:
					OnClickCellForArea(kindCode);
					break;
				case 2:
					OnClickCellForRaid(kindCode);
					break;
				case 3:
					OnClickCellForEnemy(kindCode);
					break;
				default:
					return;
			}
		}

		private void OnClickCellForArea(int kindCode)
		{
			var areaMaster = App.core.areaMasterDic[kindCode];
			var regionMaster = App.core.regionMasterDic[areaMaster.region_code];
			switch (regionMaster.kind)
			{
				case 1:
					// World map areas open only once reachable; otherwise a notice is shown.
					if (areaMaster.ableToEnter)
					{
						WorldMapSceneController.Load(regionMaster.code, null, areaMaster, null, false, false);
					}
					else
					{
						WindowManager.OpenWithModal(ConfirmWindow.Build("確認", "まだ到達していない討伐地です。", null, "閉じる"), true);
					}
					break;
				case 3:
					TowerMapSceneController.Load(null, null, null, null, regionMaster.tower_code, false);
					break;
				case 4:
					// An event area needs an open event with the region's event code, and the
					// player's stored current area code for that event must be at least this
					// area's code; otherwise a notice names the event to play.
					var eventMasters = App.core.eventMasterDic.Values.Where(master => master.isOpen && master.code == regionMaster.event_code);
					if (eventMasters.Count() == 0)
					{
						WindowManager.OpenWithModal(ConfirmWindow.Build("確認", "対象のイベントは現在開催されていません。", null, "閉じる"), true);
					}
					else if (App.core.playerVO.current_event_area_code(regionMaster.event_code) >= areaMaster.code)
					{
						EventMapSceneController.Load(regionMaster.event_code, null, regionMaster.code, areaMaster);
					}
					else
					{
						var eventMaster = eventMasters.FirstOrDefault();
						WindowManager.OpenWithModal(ConfirmWindow.Build("確認", "まだ到達していないイベント討伐地です。\n" + eventMaster.name + "を進めましょう！", null, "閉じる"), true);
					}
					break;
				case 2:
					CharMapSceneController.Load(regionMaster.required_shikihime_code, null);
					break;
				case 5:
					// Sub-story areas follow the same pattern, but the sub story must exist with
					// all its conditions met instead of an open event.
					var subStoryMaster = MasterVO.Instance.SubStoryMasterVOs.FirstOrDefault(master => master.code == regionMaster.sub_story_code && master.ConditionAllAchieved());
					if (subStoryMaster == null)
					{
						WindowManager.OpenWithModal(ConfirmWindow.Build("確認", "対象の外伝の入場条件を満たしていません。", null, "閉じる"), true);
					}
					else if (App.core.playerVO.current_sub_story_area_code(regionMaster.sub_story_code) >= areaMaster.code)
					{
						SubStoryMapSceneController.Load(regionMaster.sub_story_code, null, regionMaster.code, areaMaster, false);
					}
					else
					{
						WindowManager.OpenWithModal(ConfirmWindow.Build("確認", "まだ到達していない討伐地です。\n" + subStoryMaster.name + "を進めましょう！", null, "閉じる"), true);
					}
					break;
				default:
					break;
			}
		}

		private void OnClickCellForRaid(int kindCode)
		{
			// The first raid master active now, with start and end both inclusive, opens its raid
			// menu at the difficulty whose enemy group equals the code. If none is active, or none
			// is found, a notice is shown.
			var raidMasters = RaidMasterVO.GetMasterFromEnemyGroupCode(kindCode);
			var isNoData = true;
			foreach (var master in raidMasters)
			{
				if (master.beginning_at <= App.Now && App.Now <= master.end_at)
				{
					var difficulty = master.enemyGroupCodeDic.Where(a => a.Value == kindCode).FirstOrDefault().Key;
					SceneLoader.Instance.mainOverlay.OpenRaidMenuScreen(
						(Scenes.Matching.RaidMenuScreen.Menu) master.kind,
						master.code,
						difficulty
					);
					isNoData = false;
					break;
				}
				isNoData = true;
			}
			if (isNoData)
			{
				WindowManager.OpenWithModal(ConfirmWindow.Build("確認", "本日は協力戦に出現していません", null, "閉じる"), true);
			}
		}

		private void OnClickCellForEnemy(int kindCode)
		{
			// Codes with no enemy master are ignored silently; the details window indexes the same
			// dictionary.
			if (!MasterVO.Instance.EnemyUnitMasterDic.Keys.Contains(kindCode))
			{
				return;
			}
			var enemyDetalisWindow = Instantiate(_enemyDatalisWindowPrefab).GetComponent<EnemyDetalisWindow>();
			enemyDetalisWindow.Initialize(kindCode);
			WindowManager.OpenWithModal(enemyDetalisWindow, true);
		}

		private void SetRewardsData()
		{
			// Reward slot i shows reward i, so the list is expected to fit in _rewards. Only the
			// first reward decides the key ring button, matching OnClickKeyRingButton, which opens
			// reward 0's status.
			for (var i = 0; i < _currentBingoVO.master.rewardDataList.Count; i++)
			{
				var data = _currentBingoVO.master.rewardDataList[i];
				if (i == 0)
				{
					var isShowButton = MasterVO.Instance.ItemMasterDic[data.code].kind == (int)ItemMasterVO.ITEM_KIND.KEYRING;
					_keyRingStatusButtonGO.SetActive(isShowButton);
				}
				_rewards[i].SetData(data.code, data.amount);
			}
		}

		private void SetNextBadge()
		{
			_nextBingoBadgeGO.SetActive(_currentBingoVO.notifyNextBadge);
		}

		private void ReceiveRewards(bool isFirst)
		{
			// Three paths: page 1 on first show already has its rewards, an unvisited page loads
			// them, and a visited page only refreshes the badge.
			if (isFirst)
			{
				_receivedBingoCodeList.Add(_currentBingoVO.bingo_code);
				AfterReceivedRewards();
				SetNextBadge();
			}
			else if (!_receivedBingoCodeList.Exists(code => code == _currentBingoVO.bingo_code))
			{
				// The bingo is captured because the page may change before the reply arrives.
				var bingoVO = _currentBingoVO;
				App.proxy.bingoProxy.LoadRewards(bingoVO.bingo_code, (itemVOs , badge) => {
					bingoVO.notifyNextBadge = badge;
					SetNextBadge();
					_receivedBingoCodeList.Add(bingoVO.bingo_code);
					_receivedItemVOs = itemVOs;
					// Stamps play only if that bingo is still shown; otherwise any received items
					// open in a window at once, without waiting for stamps.
					if (bingoVO == _currentBingoVO)
					{
						AfterReceivedRewards();
					}
					else if (_receivedItemVOs != null && _receivedItemVOs.Count != 0)
					{
						OpenRewardWindow();
					}
				});
			}
			else
			{
				SetNextBadge();
			}
		}

		private void AfterReceivedRewards()
		{
			// Stamp targets are cells completed but not yet seen; each gets
			// InactivateBeforeAnimation with the current time before its stamp starts.
			var animationCells = _bingoCells
				.Where(a => a.bingoCellVO.IsCompleted() && !a.bingoCellVO.IsSeen())
				.ToList();
			if (animationCells.Count != 0)
			{
				// Stamps start one frame later through WaitForFrame, and the state turns DOING
				// only then; the reward coroutine waits on any state but END, INIT included.
				StartCoroutine(WaitForFrame(1, () => {
					_stampAnimationState = ANIMATION_STATE.DOING;
					animationCells.ForEach(cell => cell.InactivateBeforeAnimation(App.Now));
					animationCells.ForEach(cell => StartStampAnimation(cell.gameObject));
				}));
			}
			else
			{
				_stampAnimationState = ANIMATION_STATE.END;
			}
			/* アイテム処理 */
			if (_receivedItemVOs.Count != 0)
			{
				StartCoroutine(RewardWindowCoroutine());
			}
		}

		private void StartStampAnimation(GameObject go)
		{
			// Raycasts on the modal canvas stay blocked for the whole stamp sequence and are
			// released in the chain's completion handler.
			CanvasModal.Instance.raycast = true;
			go.FindDeep("GrayOut", true).SetActive(true);
			var stampGO = go.FindDeep("Stamp", true);
			// Moved under the animation area with its world position kept, so it can draw over the
			// card; the completion handler puts it back under its cell.
			stampGO.transform.SetParent(_stampAnimationArea, true);
			var image = stampGO.GetComponent<Image>();
			// Starts transparent at triple size; over 1.5 seconds it scales to 1 with a quint
			// ease-in and fades to white, both inserted at time 0 of one flow.
			image.color = new Color(1f, 1f, 1f, 0f);
			stampGO.transform.localScale = new Vector3(3f, 3f, 1f);
			var scaleDown = stampGO.transform.scaleTo(1.5f, 1f, GoEaseType.QuintIn, false);
			var fadeIn = image.colorTo(1.5f, Color.white);
			var shake = Go.to(stampGO.transform, 0.25f, new GoTweenConfig().shake(new Vector3(0.5f, 0.5f), GoShakeType.Position, 1, false));
			var chain = new GoTweenChain();
			var flow = new GoTweenFlow();
			flow.insert(0f, scaleDown);
			flow.insert(0f, fadeIn);
			flow.setOnCompleteHandler(t => {
				_stampSE.PlaySE();
			});
			// The chain runs the flow (stamp sound at its end), a 0.25-second position shake, then
			// a 1-second hold: about 2.75 seconds in all.
			chain.append(flow);
			chain.append(shake);
			chain.appendDelay(1f);
			chain.setOnCompleteHandler(t => {
				stampGO.transform.SetParent(go.transform, true);
				t.destroy();
				CanvasModal.Instance.raycast = false;
				_stampAnimationState = ANIMATION_STATE.END;
			});
			chain.play();
			// By the time the stamp appears, its color and scale already hold their start values.
			stampGO.SetActive(true);
		}

		private IEnumerator WaitForFrame(int frame, Action callback)
		{
			// frame = 1 runs the callback on the next frame.
			for (var i = 0; i < frame; i++)
			{
				yield return null;
			}
			callback();
		}

		public GameObject CreateParticle()
		{
			// Placed under the particle parent with unit scale and a zero anchored position; the
			// instance is also kept in _particle.
			_particle = Instantiate(_particlePrefab);
			_particle.transform.SetParent(_particleParent, false);
			_particle.GetRectTransform().localScale = Vector3.one;
			_particle.GetRectTransform().anchoredPosition = Vector3.zero;
			return _particle;
		}

		private IEnumerator WaitParticleCoroutine(GameObject go, Action callback)
		{
			// A null object calls back at once; otherwise the callback waits until the particle
			// system stops playing.
			if (go != null)
			{
				var particleSystem = go.GetComponent<ParticleSystem>();
				yield return new WaitWhile(() => particleSystem.isPlaying);
			}
			callback();
		}

		private void PlayAllCompleteEffect()
		{
			// Runs only when some received item is an all-complete reward; the all-complete window
			// opens after the particle effect ends, with raycasts blocked meanwhile.
			if (_receivedItemVOs.Where(a => a.all_completed_reward).Count() == 0)
			{
				return;
			}
			/* エフェクトとSE再生 */
			_particleSE.PlaySE();
			CanvasModal.Instance.raycast = true;
			var particle = CreateParticle();
			StartCoroutine(WaitParticleCoroutine(particle, () => {
				_allClearSE.PlaySE();
				OpenAllClearRewardWindow();
			}));
		}

		private IEnumerator RewardWindowCoroutine()
		{
			// The state is set to END by a finished stamp chain, or at once when no cell needs a
			// stamp.
			while (_stampAnimationState != ANIMATION_STATE.END)
			{
				yield return null;
			}
			OpenRewardWindow();
		}

		private void OpenRewardWindow()
		{
			// Lists only the ordinary rewards; this window's callback starts the all-complete
			// effect, which opens the second window.
			var vos = _receivedItemVOs.Where(a => !a.all_completed_reward).ToList();
			var rewardWindow = Instantiate(_rewardsWindowPrefab).GetComponent<RewardsWindow>();
			rewardWindow.Initialize(vos, false, () => {
				PlayAllCompleteEffect();
			});
			WindowManager.OpenWithModal(rewardWindow, true);
		}

		private void OpenAllClearRewardWindow()
		{
			// Same prefab as the ordinary window, with true passed and no callback, so the reward
			// flow ends here.
			var vos = _receivedItemVOs.Where(a => a.all_completed_reward);
			var rewardWindow = Instantiate(_rewardsWindowPrefab).GetComponent<RewardsWindow>();
			rewardWindow.Initialize(vos.ToList(), true, null);
			WindowManager.OpenWithModal(rewardWindow, true);
		}

		public void OnClickHelpButton()
		{
			App.webView.Show(ServerConfig.Instance.siteHost + "/help/show_011", "ヘルプ");
		}

		public void OnClickKeyRingButton()
		{
			var window = Instantiate(_keyRingStatusWindowPrefab).GetComponent<KeyRingStatusWindow>();
			window.Initialize(_currentBingoVO.master.rewardDataList[0].code);
			WindowManager.OpenWithModal(window, true);
		}

		private void ClearAllList()
		{
			_receivedBingoCodeList.Clear();
			_receivedItemVOs.Clear();
			_createdIcons.Clear();
		}

		protected override void Dispose()
		{
			// Page icons are destroyed before the lists are cleared, since clearing drops the only
			// references to them.
			foreach (var icon in _createdIcons)
			{
				Destroy(icon.gameObject);
			}
			ClearAllList();
			base.Dispose();
		}

		/// <summary>
		/// DOING is set while stamps run; INIT holds until the first reward pass.
		/// </summary>
		private enum ANIMATION_STATE
		{
			INIT,
			DOING,
			END
		}
	}
}
