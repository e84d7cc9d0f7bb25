/*
 * Stamp picker and stamp display, split by category into guild chat, room and battle.
 * OnClickOpenStampButton sets the category and opens or closes the balloon window; once opening
 * completes, the list is rebuilt with that category's favorites first. The scaling button switches
 * between a short one-column layout and a tall three-column layout, clearing the list while the
 * size tweens and rebuilding it when the tween finishes. Picking a stamp closes the window and
 * passes the stamp to the send callback given to Initialize. Incoming stamps go through
 * ShowStampBalloon, which spawns a StampBalloon. _mode and _scaleState make presses during
 * animations do nothing.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;
using Jalriren.Core;
using Jalriren.UI;
using Jalriren.SceneController;
using Scenes.Shared;
using System.Linq;

namespace Scenes.Matching
{
	public class StampModule : MonoBehaviour
	{
		[SerializeField]
		Transform _stampListParent;

		[SerializeField]
		RectTransform _stampScrollViewBgRT;

		[SerializeField]
		ScrollRect _stampScrollView;

		[SerializeField]
		GameObject _stampIconPrefab;

		[SerializeField]
		BalloonMove _balloonMove;

		[SerializeField]
		Transform _speakStampArea;

		[SerializeField]
		GameObject _stampBalloonPrefab;

		[SerializeField]
		Transform _scalingButtonImageTransform;

		[SerializeField]
		Material _stampListMaterial;

		/// <summary>
		/// Cast to int, these values are matched against each master's categoris list and used as
		/// the favorites key.
		/// </summary>
		public enum CATEGORY
		{
			CHAT = 1,		//ギルド
			MATCHING,		//部屋
			BATTLE 			//バトル
		}

		enum SCALE
		{
			EXPANDING = 1,	//拡大中
			EXPANDED,		//拡大完了
			SHRINKING,		//縮小中
			SHRINKED,		//縮小完了
		}

		const float SHRINK_SCROLL_HEIGHT = 187f;
		/// <summary>
		/// Height of the background at full size; the expanded scroll rect itself is set to 462.
		/// </summary>
		const float EXPAND_SCROLL_HEIGHT = 452f;
		List<StampMasterVO> _stampMasterVOs;
		CATEGORY _category = CATEGORY.CHAT;
		Action<StampMasterVO> _sendStampMethod;

		SCALE _scaleState = SCALE.SHRINKED;
		WindowBase.Mode _mode = WindowBase.Mode.Closed;
		GoTween _scalingTween;

		public void Initialize(List<StampMasterVO> stampMasterVOs, Action<StampMasterVO> sendStampMethod)
		{
			this._stampMasterVOs = stampMasterVOs;
			this._sendStampMethod = sendStampMethod;
		}

		void UpdateStampList()
		{
			ClearStampList();

			// Favorites come first and the rest follow, each group in master order. For example,
			// [A, B, C] with only C marked as a favorite becomes [C, A, B].
			var filtereds = this._stampMasterVOs.Where(a => a.categoris.Contains((int)this._category)).ToList();
			var filteredNoFavorites = filtereds.Where(a => !SavableSingleton<FavoriteStamp>.Instance.IsFavoriteStamp(a.name, (int)this._category)).ToList();
			filtereds = filtereds.Where(a => SavableSingleton<FavoriteStamp>.Instance.IsFavoriteStamp(a.name, (int)this._category)).ToList();
			filtereds.AddRange(filteredNoFavorites);
			foreach (var master in filtereds) {
				var prefab = Instantiate(this._stampIconPrefab) as GameObject;
				StampIcon icon = prefab.GetComponent<StampIcon>();
				icon.Initialize(master, this.OnClickStampListIcon);
				icon.SetMaterial(this._stampListMaterial);
				icon.transform.SetParent(this._stampListParent, false);
			}
			this._stampScrollView.gameObject.SetActive(true);
		}

		void ClearStampList()
		{
			this._stampScrollView.gameObject.SetActive(false);
			// Unity's Destroy takes effect at the end of the frame, so old icons stay in the
			// hierarchy until then.
			foreach (Transform child in this._stampListParent) {
				Destroy(child.gameObject);
			}
		}

		public void OnClickOpenStampButton(int category)
		{
			// The category changes even while the window is animating. If the window is already
			// open, pressing another category closes it instead of switching the list.
			this._category = (CATEGORY)category;
			if (this._mode == WindowBase.Mode.Closed) {
				OpenStampWindow();
			} else if (this._mode == WindowBase.Mode.Opened) {
				CloseStampWindown();
			}
		}

		public void OnClickScalingWindowButton()
		{
			// Presses during EXPANDING or SHRINKING fall through and are ignored.
			if (this._scaleState == SCALE.EXPANDED) {
				ShrinkStampWindow();
			} else if (this._scaleState == SCALE.SHRINKED) {
				ExpandStampWindow();
			}
		}

		private void OpenStampWindow()
		{
			this._mode = WindowBase.Mode.Opening;
			this._balloonMove.Open(0.15f, () =>
			{
				this._mode = WindowBase.Mode.Opened;
				// The list is built only after the open animation ends.
				UpdateStampList();
			});
		}

		private void ExpandStampWindow()
		{
			if (this._mode != WindowBase.Mode.Opened) {
				return;
			}
			this._scaleState = SCALE.EXPANDING;

			// Any running tween is destroyed first, so an old completion handler cannot overwrite
			// the new state.
			DisposeTween();

			ClearStampList();

			// Flipping the button image vertically shows the direction of the next toggle.
			this._scalingButtonImageTransform.localScale = new Vector3(1f, -1f, 1f);
			var gridLayoutGroup = this._stampListParent.GetComponent<GridLayoutGroup>();
			var rt = this._stampScrollView.transform as RectTransform;
			rt.sizeDelta = new Vector2(rt.sizeDelta.x, 462f);

			gridLayoutGroup.constraintCount = 3;
			this._scalingTween = this._stampScrollViewBgRT.sizeDeltaTo(0.15f,
				new Vector2(this._stampScrollViewBgRT.sizeDelta.x, EXPAND_SCROLL_HEIGHT), GoEaseType.Linear);

			// On completion the state settles and the list is rebuilt with the new column count.
			this._scalingTween.setOnCompleteHandler(t =>
			{
				this._scaleState = SCALE.EXPANDED;
				UpdateStampList();
				DisposeTween();
			});

		}

		private void ShrinkStampWindow()
		{
			if (this._mode != WindowBase.Mode.Opened) {
				return;
			}
			this._scaleState = SCALE.SHRINKING;

			this._scalingButtonImageTransform.localScale = new Vector3(1f, 1f, 1f);

			DisposeTween();

			ClearStampList();

			var gridLayoutGroup = this._stampListParent.GetComponent<GridLayoutGroup>();
			var rt = this._stampScrollView.transform as RectTransform;
			rt.sizeDelta = new Vector2(rt.sizeDelta.x, SHRINK_SCROLL_HEIGHT);
			gridLayoutGroup.constraintCount = 1;
			this._scalingTween = this._stampScrollViewBgRT.sizeDeltaTo(0.15f,
				new Vector2(this._stampScrollViewBgRT.sizeDelta.x, SHRINK_SCROLL_HEIGHT), GoEaseType.Linear);

			this._scalingTween.setOnCompleteHandler(t =>
			{
				this._scaleState = SCALE.SHRINKED;
				UpdateStampList();
				DisposeTween();
			});

		}

		public void CloseStampWindown()
		{
			ClearStampList();
			// The list is cleared at once; _mode becomes Closed only after the 0.2-second close.
			this._mode = WindowBase.Mode.Closing;
			this._balloonMove.Close(0.2f, () =>
			{
				this._mode = WindowBase.Mode.Closed;
			});

		}

		void OnClickStampListIcon(StampMasterVO master)
		{
			// Closes faster than the button close does, and the stamp is sent immediately rather
			// than after the window has closed.
			this._mode = WindowBase.Mode.Closing;
			ClearStampList();
			this._balloonMove.Close(0.1f, () =>
			{
				this._mode = WindowBase.Mode.Closed;
			});

			if (this._sendStampMethod != null) {
				this._sendStampMethod(master);
			}
		}

		public void ShowStampBalloon(int player_id, string stamp_name, int party_order)
		{
			// stamp_name must be a key in stampMasters; indexing the dictionary with an unknown
			// name throws.
			StampMasterVO vo = App.core.stampMasters[stamp_name];
			CreateStampBalloon(vo, player_id, party_order);
		}

		private void CreateStampBalloon(StampMasterVO vo, int player_id, int party_order)
		{
			StampBalloon sb = Instantiate(this._stampBalloonPrefab).GetComponent<StampBalloon>();
			sb.transform.SetParent(this._speakStampArea, false);

			// Own stamps start at x 600 and others at -600, at a random height. In battle the
			// height range for other players starts higher, at -100 instead of -200.
			var isMine = (player_id == App.core.playerVO.id);
			var rt = sb.transform as RectTransform;
			if (isMine) {
				rt.anchoredPosition = new Vector2(600f, UnityEngine.Random.Range(-150f, 200f));
			} else {
				var isInBattle = !(App.core.currentRaidBattle == null);
				if (isInBattle) {
					rt.anchoredPosition = new Vector2(-600f, UnityEngine.Random.Range(-100f, 200f));
				} else {
					rt.anchoredPosition = new Vector2(-600f, UnityEngine.Random.Range(-200f, 200f));
				}
			}
			// isMine is passed as isFromRight, so it mirrors the background and sets the cut-in
			// direction.
			sb.Initialize(vo, party_order, isMine);
		}

		void DisposeTween()
		{
			if (this._scalingTween != null) {
				this._scalingTween.destroy();
				this._scalingTween = null;
			}
		}

		public void Dispose()
		{
			DisposeTween();
			// Each balloon's coroutine and tweens are stopped before it is destroyed, so no fade
			// callback runs on a destroyed object.
			foreach (Transform child in this._speakStampArea) {
				var comp = child.GetComponent<StampBalloon>();
				if (comp != null) {
					comp.Dispose();
				}

				GameObject.Destroy(child.gameObject);
			}

			this._speakStampArea.DestroyAllChild();
		}
	}
}
