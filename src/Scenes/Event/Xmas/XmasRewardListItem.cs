/*
 * Renders one reward tier row: threshold text, reward item, decoration picture, and a blue or
 * brown button whose state follows the saved decoration count. SetData fills the row and chooses
 * the button; the owning window later calls SetDecorated, ReCheckButton and StartStampAnimation as
 * progress changes.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Jalriren.Core;
using Jalriren.VO;
using Scenes.Shared;
using Jalriren.Sound;
using System.Collections.Generic;

namespace Scenes.Event.Xmas
{
	public class XmasRewardListItem : MonoBehaviour {

		[SerializeField] private Text _challangeText;
		[SerializeField] private Button _blueButton;
		[SerializeField] private Text _blueButtonLabel;
		[SerializeField] private Button _brownButton;
		[SerializeField] private Text _brownButtonLabel;
		[SerializeField] private GameObject _buttonShadow;
		[SerializeField] private ItemIcon _rewardIcon;
		[SerializeField] private Text _rewardNameText;
		[SerializeField] private Text _rewardNumText;
		[SerializeField] private GameObject _currentRewardIcon;
		[SerializeField] private GameObject _shadow;
		[SerializeField] private GameObject _clearStamp;
		[SerializeField] private Transform _stampParent;
		[SerializeField] private ScrollRect _scrollRect;
		[SerializeField] private Image _decorateIcon;
		[SerializeField] private List<Sprite> _decorateSprites;

		private Action<int> _onClick;
		private Action<int> _onClickBlueButton;
		private GoTweenChain chain;
		private GoTweenFlow flow;

		private int _code;

		[SerializeField]
		private SEContainer _stampSE;

		/// <summary>
		/// code must be a key of the tier table (1 to 5); it also indexes the decoration sprites at
		/// code - 1.
		/// </summary>
		public void SetData(int code, bool isAchieved, Action<int> onClick = null)
		{
			_code = code;
			_challangeText.text = string.Format("{0:#,0}", XmasDecorateData.decoTable [code].num) + "個に挑戦";
			var item = MasterVO.Instance.ItemMasterDic [XmasDecorateData.decoTable [code].itemCode];
			_rewardNameText.text = item.name;
			_rewardNumText.text = XmasDecorateData.decoTable [code].itemNum.ToString ();
			_rewardIcon.SetItemIcon (item.asset_bundle_icon_path);
			_decorateIcon.sprite = _decorateSprites [code - 1];
			_decorateIcon.SetNativeSize ();

			_clearStamp.SetActive (isAchieved);

			if (isAchieved) {
				// Only the tier right after the last decorated one gets a live button; with one
				// decorated and tiers 2 and 3 reached, tier 2 is clickable while tier 3 stays
				// disabled and keeps its handler for ReCheckButton.
				if (XmasEventStatus.Instance.decoratedNum < code) {
					if (XmasEventStatus.Instance.decoratedNum + 1 == code) {
						SetBlueButton ("飾り付ける", onClick);
					} else {
						SetBlueButton ("飾り付ける", null);
						_onClick = onClick;
					}
				} else {
					SetDecorated ();
				}
			} else {
				SetBlueButton ("未達成");
			}
		}

		public void ReCheckButton()
		{
			if (_onClick != null) {
				SetBlueButton ("飾り付ける", _onClick);
			}
		}

		/// <summary>
		/// Locks vertical scrolling and moves the stamp under another parent while it runs. The
		/// stamp starts transparent at triple size; after 0.5 s it fades in and shrinks to normal
		/// together over 1.5 s, then shakes for 0.25 s with the sound and holds 1 s. Finally
		/// scrolling and the old parent are restored.
		/// </summary>
		public void StartStampAnimation()
		{
			_scrollRect.vertical = false;
			var parent = _clearStamp.transform.parent;
			_clearStamp.transform.SetParent (_stampParent);
			var image = _clearStamp.GetComponent<Image> ();
			image.color = new Color( 1, 1, 1, 0 );
			_clearStamp.transform.localScale = new Vector3 ( 3, 3, 1 );
			var fadeTween = _clearStamp.transform.scaleTo (1.5f, 1, GoEaseType.QuintIn);
			var scaleTween = image.colorTo (1.5f, Color.white);
			var shakeTween = Go.to (_clearStamp.transform, 0.25f, new GoTweenConfig ().shake (new Vector3 (0.5f, 0.5f), GoShakeType.Position));
			shakeTween.setOnInitHandler (t => {
				if (_stampSE != null) {
					_stampSE.PlaySE ();
				}
			});
			chain = new GoTweenChain ();
			flow = new GoTweenFlow ();
			flow.insert (0, fadeTween);
			flow.insert (0, scaleTween);
			chain.appendDelay (0.5f);
			chain.append (flow);
			chain.append (shakeTween);
			chain.appendDelay (1f);
			chain.setOnCompleteHandler (t => {
				_scrollRect.vertical = true;
				_clearStamp.transform.SetParent (parent);
				t.destroy ();
			});
			chain.play ();

			_clearStamp.SetActive (true);
		}

		public void SetCurrentChallange()
		{
			_currentRewardIcon.SetActive (true);
			SetBrownButton ("挑戦中");
		}

		/// <summary>
		/// The button is enabled only when a handler is given, and the shadow shows exactly when it
		/// is disabled.
		/// </summary>
		public void SetBlueButton(string label, Action<int> action = null)
		{
			_blueButton.gameObject.SetActive (true);
			_brownButton.gameObject.SetActive (false);
			_blueButtonLabel.text = label;
			_onClickBlueButton = action == null ? null : action;
			_blueButton.enabled = _onClickBlueButton != null;
			_buttonShadow.SetActive (!_blueButton.enabled);
		}

		public void SetBrownButton(string label)
		{
			_brownButton.gameObject.SetActive (true);
			_blueButton.gameObject.SetActive (false);
			_brownButtonLabel.text = label;
			_buttonShadow.SetActive (false);
		}

		public void SetDecorated()
		{
			_shadow.SetActive (true);
			_decorateIcon.color = Color.gray;
			SetBrownButton ("飾り付け済み");
		}

		public void OnClickBlueButton()
		{
			// Runs the handler with this row's tier, then clears it so a second tap does nothing
			// until a new handler is set.
			if (_onClickBlueButton != null) {
				_onClickBlueButton (_code);
				SetBlueButton ("飾り付ける");
			}
		}

		public void OnDestroy()
		{
			// Destroys the stamp chain and flow if an animation was started, dropping the
			// references.
			if (chain != null) {
				chain.destroy ();
				chain = null;
			}

			if (flow != null) {
				flow.destroy ();
				flow = null;
			}

			Destroy (gameObject);
		}
	}
}
