/*
 * Shows the production detail for one emblem kind: rank tabs, the rows of materials each rank
 * needs, and a produce button that is enabled only when every row has enough. Initialize gathers
 * the product masters of all emblems sharing the kind and selects the given emblem's rank.
 * SelectTab then swaps the current product master and refreshes the rows and the detail panel.
 * Producing goes through the emblem proxy and may play a voice first. AfterProduce then refreshes
 * the rows, runs particles and opens the result window, either once the first row's particle
 * passes a time mark or at once when the modal canvas is tapped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.Sound;
using Jalriren.UI;
using Jalriren.SceneController;
using Scenes.Produce;
using Scenes.Shared;

namespace Jalriren.SceneController {
	public class ProduceEmblemDetailScreen : ScreenBase {
		/// <summary>
		/// Seconds of playback the first row's particle must pass before the result window opens on
		/// its own; a tap on the modal canvas opens it sooner.
		/// </summary>
		public static float WAIT_SECOND_FOR_MATERIAL_PARTICLE = 1.8f;

		/// <summary>
		/// Event code handed to EventMapSceneController.Load by OnClickJumpToArea.
		/// </summary>
		private int MATERIAL_ITEM_DROP_EVENT_CODE = 990;

		[SerializeField]
		private Button[] _rankTabs = null;
		[SerializeField]
		private Sprite _selectedTabSprite = null;
		[SerializeField]
		private Sprite _notSelectedTabSprite = null;
		[SerializeField]
		private EmblemDetailModule _emblemDetailModule = null;

		[SerializeField]
		private Transform _materialListParent = null;
		[SerializeField]
		private GameObject _materialListItemPrefab = null;

		[SerializeField]
		private ShadingButton _produceButton = null;
		[SerializeField]
		private GameObject _produceEmblemResultWindowPrefab = null;
		[SerializeField]
		private SEContainer _produceSE = null;
		[SerializeField]
		private GameObject _particlePrefab = null;


		/// <summary>
		/// One instance reused across tab changes: SetEmblemDetail refills it with CreateFrom for
		/// each newly selected rank.
		/// </summary>
		private EmblemVO _emblemVO = new EmblemVO();
		private EmblemProductMasterVO _currentEmblemProductMasterVO = null;
		/// <summary>
		/// Product masters of every emblem with the same kind as the one passed to Initialize; tab
		/// i stands for the entry whose rank is i + 1.
		/// </summary>
		private List<EmblemProductMasterVO> _differRanksProductMasterVOs = null;
		/// <summary>
		/// Rows in display order: the unit row first when the emblem is not composing-only, then
		/// one row per required item; null until the first SetMaterialInfo.
		/// </summary>
		private List<EmblemMaterialListItem> _emblemMaterialListItemList = null;
		private bool _producable = false;

		public void Initialize(EmblemVO emblemVO) {
			//nowブルーストーン強化できない事象対策
			_emblemDetailModule.SetFavoriteButton(false);

			// Must be set before SetTabs, which ends by selecting this master's rank.
			_currentEmblemProductMasterVO = emblemVO.master.productMasterVO;
			_differRanksProductMasterVOs = MasterVO.Instance.EmblemMasterVOs.Where(vo => vo.kind == emblemVO.master.kind).Select(vo => vo.productMasterVO).ToList();

			SetTabs();
		}

		// タブをセットして表示
		private void SetTabs() {
			for (int i = 0; i < _rankTabs.Count(); i++) {
				int rank = i + 1;
				var vo = _differRanksProductMasterVOs.FirstOrDefault(v => v.rank == rank);
				// A tab is enabled only when a product master exists for its rank; with masters
				// for ranks 1 to 3 and five tabs, the last two tabs are disabled.
				_rankTabs[i].interactable = (vo == null) ? false : true;
			}

			SelectTab(_currentEmblemProductMasterVO.rank);
		}


		// タブが選択されたとき
		public void SelectTab(int rank) {
			// Ranks count from 1 and tabs from 0, so rank 3 highlights the third tab.
			int index = rank - 1;

			for (int i = 0; i < _rankTabs.Count(); i++) {
				// 選択したタブを表示
				if (index == i) {
					_rankTabs[i].GetComponent<Image>().sprite = _selectedTabSprite;
				} else {
					// 選択していないタブは非選択表示
					_rankTabs[i].GetComponent<Image>().sprite = _notSelectedTabSprite;
				}
			}
			// Looked up in the same-kind list; the calls below dereference it, so the rank must be
			// one that has a product master.
			_currentEmblemProductMasterVO = _differRanksProductMasterVOs.FirstOrDefault(v => v.rank == rank);
			SetMaterialInfo();
			SetEmblemDetail();
		}

		// 生成元素材リストのセット
		private void SetMaterialInfo() {
			// Rows are built once and rebuilt only when the row count changes; otherwise later calls
			// reuse them in place, one unit row first unless the emblem is composing-only.
			int expectedCount = _currentEmblemProductMasterVO.required_item_masters.Count()
				+ (_currentEmblemProductMasterVO.emblemMasterVO.isComposingOnly == false ? 1 : 0);
			// Example: 3 required items on a non-composing-only emblem gives 4 expected rows, so
			// switching to another 4-row recipe reuses the rows while a 3-row recipe rebuilds
			// them.
			if (_emblemMaterialListItemList == null || _emblemMaterialListItemList.Count != expectedCount) {
				if (_emblemMaterialListItemList != null) {
					foreach (var listItem in _emblemMaterialListItemList) {
						// Old rows are destroyed before CreateMaterialListItem replaces the list,
						// so no stale rows stay under the parent.
						Destroy(listItem.gameObject);
					}
				}
				CreateMaterialListItem();
			} else {
				int i = 0;
				// Index 0 is skipped when a unit row is expected, so that row is not
				// re-initialized here.
				if (_currentEmblemProductMasterVO.emblemMasterVO.isComposingOnly == false) {
					i++;
				}
				foreach (var productItemMasterVO in _currentEmblemProductMasterVO.required_item_masters) {
					_emblemMaterialListItemList[i].Initialize(productItemMasterVO);
					i++;
				}
			}
			// The unit row always reports enough, so only item rows can disable the button; an
			// empty list makes All return true.
			_producable = _emblemMaterialListItemList.All(listItem => listItem.enoughPossession);
			SetProduceButton(_producable);
		}

		// 生成元素材リスト生成
		private void CreateMaterialListItem() {
			_emblemMaterialListItemList = new List<EmblemMaterialListItem>();

			if (_currentEmblemProductMasterVO.emblemMasterVO.isComposingOnly == false) {
				var unitMaterialListItem = Instantiate(_materialListItemPrefab).GetComponent<EmblemMaterialListItem>();
				// FirstOrDefault yields null when the player holds no unit with the emblem's
				// shikihime code.
				var vo = App.core.unitVOs.FirstOrDefault(v => v.shikihime_code == _currentEmblemProductMasterVO.emblemMasterVO.shikihime_code);
				unitMaterialListItem.Initialize(vo);

				// Passing false keeps the prefab's local layout instead of its world position when
				// it joins the list.
				unitMaterialListItem.gameObject.transform.SetParent(_materialListParent, false);
				_emblemMaterialListItemList.Add(unitMaterialListItem);
			}

			foreach (var productItemMasterVO in _currentEmblemProductMasterVO.required_item_masters) {
				var materialListItem = Instantiate(_materialListItemPrefab).GetComponent<EmblemMaterialListItem>();
				materialListItem.Initialize(productItemMasterVO);

				materialListItem.gameObject.transform.SetParent(_materialListParent, false);
				_emblemMaterialListItemList.Add(materialListItem);
			}
		}

		// 生成ボタンをセット
		private void SetProduceButton(bool producable) {
			_produceButton.interactable = producable;
		}

		// 愛用武器の詳細情報をセット
		private void SetEmblemDetail() {
			_emblemVO.CreateFrom(_currentEmblemProductMasterVO.emblemMasterVO);
			_emblemDetailModule.SetData(_emblemVO);
		}


		public void OnClickJumpToArea() {
			EventMapSceneController.Load(MATERIAL_ITEM_DROP_EVENT_CODE);
		}

		public void OnClickReturnButton() {
			ScreenManager.Return();
		}

		public void OnClickProduceButton() {
			// The callback receives the produced emblem and whether it ranked up; both branches
			// below call AfterProduce exactly once.
			App.proxy.emblemProxy.ProduceEmblem(_currentEmblemProductMasterVO, (emblemVO, rankUped) => {
				// When npcAbleToApperHome returns true for the spot passed, a voice is loaded and
				// played first, and AfterProduce waits for that load callback.
				if (App.core.playerVO.npcAbleToApperHome(/*ZONE_HOME2EVENT_NPC_SPOT*/4)) {
					VoiceMasterVO.LoadVoice(/*CLIP_GET_HOMETOEVENT_NPCGATE*/203, 0, /*ZONE_HOME2EVENT_NPC_SPOT*/4,
							(voice) => {
								SoundManager.Instance.PlayVoice(voice.voice_path);

								AfterProduce(emblemVO, rankUped);
							}
							, true
						);
				} else {
					AfterProduce(emblemVO, rankUped);
				}
			});
		}

		private void AfterProduce(EmblemVO newEmblemVO, bool rankUped) {
			_produceSE.PlaySE();
            // Rebuilt after production so possession counts and the produce button reflect the
            // consumed materials.
            SetMaterialInfo();

			// Both lists are captured by the modal click handler, letting SkipAnimation destroy
			// these particles and stop the wait.
			List<GameObject> goList = new List<GameObject>();
			List<Coroutine> coroutineList = new List<Coroutine>();

			// Turns on the modal canvas so taps are caught; either the tap or the coroutine
			// callback turns it off again.
			CanvasModal.Instance.raycast = true;
			CanvasModal.Instance.onClick = () => {
				SkipAnimation(newEmblemVO, rankUped, goList, coroutineList);
			};

			GameObject lastParticle = null;
			GameObject emblemParticle = null;

			var first = true;
			// Each row gets a particle; only the first row's particle, which is the unit row's
			// when one exists, is kept for timing.
			foreach (var materialListItem in _emblemMaterialListItemList) {
				GameObject particle;
				if (first) {
					particle = emblemParticle = materialListItem.CreateParticle();
				} else {
					particle = materialListItem.CreateParticle();
				}
				goList.Add(particle);
				first = false;
			}

			// A screen-level particle plays along but is not waited on.
			lastParticle = CreateParticle();
			goList.Add(lastParticle);
			// When no rows exist emblemParticle stays null, so the coroutine runs its callback at
			// once, inside StartCoroutine, without yielding.
			coroutineList.Add(StartCoroutine(WaitParticleCoroutine(emblemParticle, WAIT_SECOND_FOR_MATERIAL_PARTICLE, () => {
				CanvasModal.Instance.raycast = false;
				var produceEmblemResultWindow = Instantiate(_produceEmblemResultWindowPrefab).GetComponent<ProduceEmblemResultWindow>();
				produceEmblemResultWindow.Initialize(newEmblemVO, rankUped);

				WindowManager.OpenWithModal(produceEmblemResultWindow, true);
			})));
		}

		public void SkipAnimation(EmblemVO newEmblemVO, bool rankUped, List<GameObject> goList, List<Coroutine> coroutineList) {
			foreach (var go in goList) {
				// DestroyImmediate removes the particles in the same frame the tap is handled.
				DestroyImmediate(go);
			}
			foreach (var coroutine in coroutineList) {
				if (coroutine != null) {
					// Stopping the wait keeps its callback from opening a second result window.
					StopCoroutine(coroutine);
				}
			}
			CanvasModal.Instance.raycast = false;
			
			var produceEmblemResultWindow = Instantiate(_produceEmblemResultWindowPrefab).GetComponent<ProduceEmblemResultWindow>();
			produceEmblemResultWindow.Initialize(newEmblemVO, rankUped);

			WindowManager.OpenWithModal(produceEmblemResultWindow, true);
		}

		private IEnumerator WaitParticleCoroutine(GameObject go, Action callback) {
			if (go != null) {
				var pc = go.GetComponent<ParticleSystem>();
				yield return new WaitWhile(() => {
					// Resumes once the particle system stops playing, then runs the callback.
					return pc.isPlaying;
				});
			}
			callback();
		}
		private IEnumerator WaitParticleCoroutine(GameObject go, float waitTime, Action callback) {
			if (go != null) {
				var pc = go.GetComponent<ParticleSystem>();
				yield return new WaitWhile(() => {
					// ParticleSystem.time is the playback position in seconds, so with 1.8 the
					// callback runs on the first frame after 1.8 s of playback.
					return pc.time <= waitTime;
				});
			}
			callback();
		}

		public GameObject CreateParticle() {
			var go = Instantiate(_particlePrefab);
			// Parented to the screen, then its anchored position is zeroed so it sits on its
			// anchor point.
			go.transform.SetParent(this.transform);

			go.GetRectTransform().anchoredPosition = Vector3.zero;

			return go;
		}

		public enum RANKS {
			/// <summary>
			/// Values start at 1, matching the rank numbering that SelectTab maps to tab index rank
			/// - 1.
			/// </summary>
			copper = 1,
			silver = 2,
			gold = 3,
			purple = 4,
			rainbow = 5,
		}
	}
}
