/*
 * Shows one equip slot in one of three states: locked, empty with an install button, or holding a
 * key ring whose texture is loaded from an asset bundle. Initialize picks the state, and
 * SetKeyRingIcon loads the texture. Only for the ring whose id matches the newly equipped id
 * passed to Initialize does it also play a drop-in tween and a delayed sound effect.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;
using Jalriren.Core;
using System.Collections.Generic;
using Jalriren.Sound;

namespace Jalriren.SceneController
{
    public class KeyRingEquipListItem : MonoBehaviour
    {
		//装備してないときにあるやつ
		public GameObject _install;

		[SerializeField]
		GameObject _locked;

		[SerializeField]
		List<Sprite> _lockedIconList;

		//キーリング表示
		[SerializeField]
		GameObject _equipKeyRing;

		[SerializeField]
		SEContainer _putSE;

		//外すボタン
		public Button _unEquipButton;

		public RawImage _keyRingImage;

		public System.Action<int> onClick;

		/// <summary>
		/// Id of the ring just equipped. -1 matches no ring, so no animation plays.
		/// </summary>
		int _equipedKeyRingId = -1;

		public void Initialize(KeyRingVO keyRingVO, bool isLock, int position, int equipedKeyRingId)
		{
			// All three state objects are hidden first, so a reused item never shows two states at
			// once.
			_install.SetActive(false);
			_locked.SetActive(false);
			_equipKeyRing.SetActive(false);
			_equipedKeyRingId = equipedKeyRingId;
			if (isLock)
			{
				//キーリングが入れられない
				_locked.FindDeep("Icon").GetComponent<Image>().sprite = _lockedIconList[position];
				_locked.SetActive(true);
			}
			else if (keyRingVO == null)
			{
				//キーリングをインストール
				_install.SetActive(true);
			}
			else
			{
				//キーリングを入れてる状態からスタートしたいとき
				SetKeyRingIcon(keyRingVO);
			}
		}

		List<System.IDisposable> _loadSubs;

		//キーリングをセットした瞬間表示させる
		public void SetKeyRingIcon(KeyRingVO keyRingVO)
		{
			// Cancels any load still pending, so a slower earlier load cannot overwrite this
			// ring's texture afterwards.
			DisposeLoadSubscription();

			List<string> url = new List<string>();

			url.Add(keyRingVO.master.asset_bundle_keyring_path);

			_loadSubs = SceneLoader.Instance.LoadAssetBundlesAsync(url, (Dictionary<string, UnityEngine.Object> assets) =>
			{
				_equipKeyRing.SetActive(true);

				_keyRingImage.texture = assets[keyRingVO.master.asset_bundle_keyring_path] as Texture2D;

				DisposeLoadSubscription();

				if (keyRingVO.id == _equipedKeyRingId)
				{
					PutAnimation();
					StartCoroutine(PlaySoundAfterWait());
				}
			});
		}

		//キーリングを新規装備した時のアニメーション
		private void PutAnimation()
		{
			var rt = _keyRingImage.transform as RectTransform;
			// Starts 50 units above center and bounces down to -78 over one second.
			rt.anchoredPosition = new Vector2(0, 50);

			GoTweenChain chain = new GoTweenChain();
			chain.append(rt.anchoredPositionTo(1f, new Vector2(0, -78), GoEaseType.BounceOut));
			chain.setOnCompleteHandler((t) => {
				t.destroy();
			});
			chain.play();
		}

		void DisposeLoadSubscription()
		{
			if (_loadSubs != null)
			{
				foreach (var sub in _loadSubs)
				{
					if (sub != null)
						sub.Dispose();
				}
				_loadSubs.Clear();
				_loadSubs = null;
			}
		}

		private IEnumerator<WaitForSeconds> PlaySoundAfterWait()
		{
			// Starts the sound 0.4 s into the one-second drop tween begun just before this
			// coroutine.
			yield return new WaitForSeconds(0.4f);
			_putSE.PlaySE();
		}
    }
}
