/*
 * Shows decoration progress as a tree picture and a list of tier rows, animating the medal total
 * from the previously shown value to the current one and stamping tiers newly reached since then.
 * Tapping a row's decorate button runs ParticleSet, whose overlay sequence saves the new
 * decoration count and updates the tree and rows midway. The isPlaying flag blocks new sequences
 * and the detail link while one runs.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.SceneController;
using System;
using Jalriren.Core;
using System.Collections.Generic;
using Jalriren.Sound;
using System.Collections;

namespace Scenes.Event.Xmas
{
	public class XmasTreeWindow : WindowBase
	{
		[SerializeField] private XmasObjectModule _xmasObjects;
		[SerializeField] private Transform _content;
		[SerializeField] private GameObject _xmasRewardListItemPrefab;
		[SerializeField] private GameObject _totalNumSlideAreaGO;
		[SerializeField] private Text _prevTotalNumValueText;
		[SerializeField] private Text _currentTotalNumValueText;
		[SerializeField] private CanvasGroup _white;
		[SerializeField] private GameObject _particle3;
		[SerializeField] private GameObject _effectParentGO;
		[SerializeField] private SEContainer _select;
		[SerializeField] private SEContainer _decoSE;
		[SerializeField] private SEContainer _decoFinishSE;
		[SerializeField] private SEContainer _decoAllOverSE;
		[SerializeField] private Image _treeImage;

		[SerializeField] private List<Sprite> _treeSprites;

		GoTweenChain _decoChain;
		GoTweenFlow _animationFlow;
		Action _callback;
		bool isPlaying = false;

		private List<AbstractGoTween> _tweens = new List<AbstractGoTween>();
		private Dictionary<int, XmasRewardListItem> _xmasRewardItemList = new Dictionary<int, XmasRewardListItem>();

		public void Initialize(int currentNum, Action callback = null)
		{
			_callback = callback;

			// Reads the last shown total and saves the current one at once, so the next opening
			// stamps only tiers reached after this one.
			var prevNum = XmasEventStatus.Instance.prevMedalNum;
			XmasEventStatus.Instance.prevMedalNum = currentNum;
			XmasEventStatus.Instance.Save ();

			SetDecorate ();

			_animationFlow = new GoTweenFlow ();

			_prevTotalNumValueText.text = string.Format ("{0:#,0}", prevNum) + "個";
			_currentTotalNumValueText.text = string.Format ("{0:#,0}", currentNum) + "個";

			var rt = _totalNumSlideAreaGO.GetRectTransform ();

			var rtsize = _prevTotalNumValueText.GetRectTransform ().sizeDelta;

			// Moves the number area to a vertical offset of one text height, starting 1 s into the
			// flow.
			var tween = rt.anchoredPositionTo (1.0f, new Vector2 (0, rtsize.y), GoEaseType.QuintOut);

			_animationFlow.insert (1.0f, tween);

			_animationFlow.play ();

			_xmasObjects.InitDefaultIcons ();

			int showIdx = -1;
			int playStampNum = 0;

			// Rows are made from tier 5 down to 1, so showIdx ends at the lowest unreached tier;
			// tiers above the previous total but within the current one get a stamp, at most four
			// per opening.
			for (int i = 5; i >= 1; i--) {
				var rewardItem = GameObject.Instantiate(_xmasRewardListItemPrefab).GetComponent<XmasRewardListItem>();
				_xmasRewardItemList.Add(i, rewardItem);
				rewardItem.gameObject.SetActive(true);
				rewardItem.transform.SetParent(_content, false);
				if (XmasDecorateData.decoTable [i].num > currentNum) {
					showIdx = i;
				} else if ( XmasDecorateData.decoTable [i].num > prevNum && playStampNum < 4) {
					playStampNum++;
					StartCoroutine (StartStampAnimation (rewardItem));
				}
				// The handler marks the tier decorated and saves, then updates the tree and
				// enables the next row, which may have been waiting on ReCheckButton.
				rewardItem.SetData( i, XmasDecorateData.decoTable [i].num <= currentNum, code => {
					ParticleSet(() => {
						XmasEventStatus.Instance.decoratedNum = code;
						XmasEventStatus.Instance.Save();
						SetDecorate();
						if(_xmasRewardItemList != null && _xmasRewardItemList.ContainsKey(code)){
							_xmasRewardItemList[code].SetDecorated();
							if(_xmasRewardItemList.ContainsKey(code + 1)){
								_xmasRewardItemList[code + 1].ReCheckButton();
							}
						}
					});
				});
			}

			if (showIdx != -1) {
				_xmasRewardItemList [showIdx].SetCurrentChallange ();
			}

			var pos = _content.GetRectTransform ().anchoredPosition;

			// The offset is 100 when the current challenge is tier 1 to 4, else 0; with all tiers
			// reached, showIdx stays at -1 and the offset is 0.
			float p = showIdx <= 0 || showIdx >= 5 ? 0 : 100;

			_content.GetRectTransform ().anchoredPosition = new Vector3 (pos.x, p < 0 ? pos.y : p, 0);
		}

		/// <summary>
		/// Starts the stamp after a short wait instead of in the same frame the row was created.
		/// </summary>
		IEnumerator StartStampAnimation(XmasRewardListItem listItem)
		{
			yield return new WaitForSeconds (0.01f);
			listItem.StartStampAnimation ();
		}

		public void SetDecorate()
		{
			// The sprite index is the decoration count, 0 to 5, so the list needs six entries.
			_treeImage.sprite = _treeSprites [XmasEventStatus.Instance.decoratedNum];
		}

		public void OnClickCloseButton()
		{
			AnimationClose (null);
		}

		/// <summary>
		/// Ignores calls while a sequence runs. After 0.5 s the first chain spawns the particle,
		/// waits 0.8 s and fades the white overlay in; on completion it runs callback with the
		/// overlay fully opaque, so the tree change is hidden. The second chain then fades the
		/// overlay out, clears isPlaying and opens a confirm naming the decoration just saved.
		/// </summary>
		void ParticleSet(Action callback = null)
		{
			if (isPlaying) {
				return;
			}
			_select.PlaySE ();

			var c1 = new GoTweenConfig ().addTweenProperty (new FloatTweenProperty ("alpha", 1.0f));
			var c2 = new GoTweenConfig ().addTweenProperty (new FloatTweenProperty ("alpha", 0.0f));

			GameObject particle3 = null;

			_decoChain = new GoTweenChain ();
			_tweens.Add (_decoChain);
			var chain1 = new GoTweenChain ().appendDelay (0.8f).append (new GoTween (_white, 0.7f, c1, null)).appendDelay (0.3f);
			chain1.setOnInitHandler (t => {
				_decoSE.PlaySE ();
				particle3 = GameObject.Instantiate (_particle3, _effectParentGO.transform, false);
				particle3.GetRectTransform ().anchoredPosition = new Vector2 (-300, 0);
			});


			var chain2 = new GoTweenChain ().append (new GoTween (_white, 0.5f, c2, null)).appendDelay (0.3f);
			chain2.setOnCompleteHandler (t => {
				// 終わりの処理
				isPlaying = false;
				_decoChain.destroy ();
				var nextWindow = ConfirmWindow.Build ("確認", XmasDecorateData.decoTable [XmasEventStatus.Instance.decoratedNum].decorationName + "を飾り付けました。", () => {
					// After the fifth decoration, closing that confirm opens the final message.
					if (XmasEventStatus.Instance.decoratedNum == 5) {
						_decoAllOverSE.PlaySE ();
						var window = ConfirmWindow.Build ("確認", "クリスマスツリーの飾り付けが終わりました。\n12/25をお楽しみにお待ちください！");
						WindowManager.OpenWithModal (window);
					}
				});
				WindowManager.OpenWithModal (nextWindow);
			});

			chain1.setOnCompleteHandler (t => {
				_white.alpha = 1;
				_decoFinishSE.PlaySE();
				Destroy(particle3);
				callback();
			});
			_decoChain.appendDelay (0.5f).append (chain1).append (chain2);

			isPlaying = true;
			_decoChain.play ();
		}

		public void OnClickEventDetailButton()
		{
			if (isPlaying) {
				return;
			}
			_select.PlaySE ();
			App.webView.Show(ServerConfig.Instance.siteHost + "/informations/201712131500", "クリスマスイベント");
		}

		protected override void Dispose()
		{

			if (_callback != null) {
				_callback ();
			}

			base.Dispose ();

			if (_animationFlow != null) {
				_animationFlow.destroy();
				_animationFlow = null;
			}

			if (_decoChain != null) {
				_decoChain.destroy();
				_decoChain = null;
			}

			foreach (var tween in _tweens) {
				Go.removeTween (tween);
			}
			_tweens.Clear ();

			Destroy(gameObject);
		}
	}
}
