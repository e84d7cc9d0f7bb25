/*
 * Shows one reward icon with its name and, optionally, a count. It holds for two seconds, then
 * fades the CanvasGroup alpha to zero over one second. After that it invokes the caller's callback
 * and destroys its own GameObject. One of the Initialize methods must run before SkipTween or
 * Dispose, because those methods set the callback and the tween chain that the other two use.
 */
using System;
using Jalriren.VO;
using Scenes.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Gacha
{
	/// <summary>
	/// リザルト中央に出る報酬アイコン
	/// </summary>
	public class GachaRewardIcon : MonoBehaviour
	{
		[SerializeField]
		ItemIcon _itemIcon;
		[SerializeField]
		KatagamiIcon _katagamiIcon;
		[SerializeField]
		ItemIcon _keyRingItemIcon;
		[SerializeField]
		Text _itemNameText;
		[SerializeField]
		GameObject _countGO;
		[SerializeField]
		Text _countText;

		GoTweenChain _chain;
		Action _callback;

		public void InitializeItemReward (ItemVO itemVO, Action callback)
		{
			_callback = callback;
			if (itemVO.master.kind == (int)ItemMasterVO.ITEM_KIND.KATAGAMI) {
				_katagamiIcon.gameObject.SetActive (true);
				_katagamiIcon.Initialize (itemVO.master);
			} else if (itemVO.master.kind == (int)ItemMasterVO.ITEM_KIND.GARDEN_OBJECT) {
				_itemIcon.gameObject.SetActive (true);
				_itemIcon.Initialize (itemVO.master);
				(_itemIcon.transform as RectTransform).sizeDelta = GardenObjectVO.GetIconSize (itemVO.master.image_name) * 0.5f;
			} else {
				_itemIcon.gameObject.SetActive (true);
				_itemIcon.Initialize (itemVO.master);
			}
			_itemNameText.text = itemVO.master.name;
			this.SetCountText (itemVO.num);
			PlayTween ();
		}

		/// <summary>
		/// Key rings never show a count label.
		/// </summary>
		public void InitializeKeyRingReward (KeyRingVO keyRingVO, Action callback)
		{
			_callback = callback;
			_keyRingItemIcon.gameObject.SetActive (true);
			_keyRingItemIcon.Initialize (keyRingVO.master.item_master);
			_itemNameText.text = keyRingVO.master.item_master.name;
			PlayTween ();
		}

		void SetCountText (int count)
		{
			// A count of 0 or 1 leaves the count label hidden; a count of 3 shows "x3".
			if (count <= 1) {
				return;
			}
			_countGO.SetActive (true);
			_countText.text = "x" + count;
		}

		void PlayTween ()
		{
			// Cubic ease-in keeps the fade slow at first and fast at the end.
			var cfgVanishAlpha = new GoTweenConfig ().addTweenProperty (new FloatTweenProperty ("alpha", 0.0f)).setEaseType (GoEaseType.CubicIn);
			_chain = new GoTweenChain ()
				// 表示期間
				.appendDelay (2f)
				// 消失
				.append (new GoTween (this.GetComponent<CanvasGroup> (), 1f, cfgVanishAlpha))
				;
			_chain.setOnCompleteHandler ((t) => {
				_callback ();
				Dispose ();
			});
			_chain.play ();
		}

		/// <summary>
		/// Runs the same callback-then-dispose steps as the tween's completion handler, without
		/// waiting for the delay or the fade.
		/// </summary>
		public void SkipTween ()
		{
			_callback ();
			Dispose ();
		}

		public void Dispose ()
		{
			// The tween chain is destroyed along with the GameObject so it stops driving the
			// CanvasGroup.
			_chain.destroy ();
			Destroy (this.gameObject);
		}
	}
}
