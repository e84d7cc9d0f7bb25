/*
 * Shows the medal total, picks a tree picture for it, then pops in one present image per tier
 * reached, spaced in time. Initialize must run first because it stores the total that the later
 * steps read, and Dispose runs the stored callback before tearing down the tweens and the
 * coroutine.
 */
using Jalriren.SceneController;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Jalriren.Core;

namespace Scenes.Event.Xmas
{
	public class XmasPresentWindow : WindowBase
	{
		[SerializeField] private XmasObjectModule _xmasObjects;
		[SerializeField] private Text _totalNumValueText;
		[SerializeField] private Image _treeImage;
		[SerializeField] private GameObject _presentImage1;
		[SerializeField] private GameObject _presentImage2;
		[SerializeField] private GameObject _presentImage3;
		[SerializeField] private GameObject _presentImage4;
		[SerializeField] private GameObject _presentImage5;

		[SerializeField] private List<Sprite> _treeSprites;

		List<GoTween> _tweens = new List<GoTween> ();
		private int _medalNum;
		private Action _callback;
		private Coroutine _coroutine;

		public void Initialize(int medalNum, Action callback)
		{
			_medalNum = medalNum;
			_callback = callback;

			_xmasObjects.InitDefaultIcons ();
			// Groups thousands, so 1234567 shows as 1,234,567 under a comma-grouping culture.
			var numStr = string.Format("{0:#,0}", _medalNum);
			_totalNumValueText.text = numStr;
			_totalNumValueText.text = numStr;
			SetTreeImage ();

			_coroutine = StartCoroutine (PopIcon());
		}

		/// <summary>
		/// The sprite index equals the number of tier thresholds reached, so the list needs six
		/// entries; for 900,000 the checks pass keys 1 and 2 but stop at key 3's 1,200,000, giving
		/// index 2.
		/// </summary>
		void SetTreeImage()
		{
			if (_medalNum < XmasDecorateData.decoTable [1].num) {
				_treeImage.sprite = _treeSprites [0];
			} else if (_medalNum < XmasDecorateData.decoTable [2].num) {
				_treeImage.sprite = _treeSprites [1];
			} else if (_medalNum < XmasDecorateData.decoTable [3].num) {
				_treeImage.sprite = _treeSprites [2];
			} else if (_medalNum < XmasDecorateData.decoTable [4].num) {
				_treeImage.sprite = _treeSprites [3];
			} else if (_medalNum < XmasDecorateData.decoTable [5].num) {
				_treeImage.sprite = _treeSprites [4];
			} else {
				_treeImage.sprite = _treeSprites [5];
			}
		}

		/// <summary>
		/// Waits 0.7 s, then pops each reached tier's image in turn with 0.3 s between; since
		/// thresholds ascend, the images that pop are always a leading run starting with the first.
		/// </summary>
		IEnumerator PopIcon()
		{
			yield return new WaitForSeconds (0.7f);

			if (_medalNum >= XmasDecorateData.decoTable [1].num) {
				ItemPop(_presentImage1.GetRectTransform());
				yield return new WaitForSeconds (0.3f);
			}

			if (_medalNum >= XmasDecorateData.decoTable [2].num) {
				ItemPop(_presentImage2.GetRectTransform());
				yield return new WaitForSeconds (0.3f);
			}

			if (_medalNum >= XmasDecorateData.decoTable [3].num) {
				ItemPop(_presentImage3.GetRectTransform());
				yield return new WaitForSeconds (0.3f);
			}

			if (_medalNum >= XmasDecorateData.decoTable [4].num) {
				ItemPop(_presentImage4.GetRectTransform());
				yield return new WaitForSeconds (0.3f);
			}

			if (_medalNum >= XmasDecorateData.decoTable [5].num) {
				ItemPop(_presentImage5.GetRectTransform());
				yield return new WaitForSeconds (0.3f);
			}

		}


		/// <summary>
		/// Activates the object first so it is visible, then scales it up from zero over 0.3 s; the
		/// tween destroys itself when done but is also kept so Dispose can stop any still running.
		/// </summary>
		public void ItemPop(RectTransform rt)
		{
			rt.gameObject.SetActive (true);
			var tween = rt.scaleFrom (0.3f, Vector3.zero, true);
			tween.setOnCompleteHandler (t => {
				t.destroy ();
			});
			_tweens.Add (tween);
			tween.play ();
		}

		public void OnClickCloseButton()
		{
			AnimationClose (null);
		}

		public void OnClickEventDetailButton()
		{
			App.webView.Show(ServerConfig.Instance.siteHost + "/informations/201712131500", "クリスマスイベント");
		}

		protected override void Dispose()
		{

			if (_callback != null) {
				_callback ();
			}

			foreach (var tween in _tweens) {
				tween.destroy ();
			}

			if (_coroutine != null) {
				StopCoroutine (_coroutine);
			}

			base.Dispose ();
			Destroy(gameObject);
		}
	}
}
