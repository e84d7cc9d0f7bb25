/*
 * Sale confirmation window. Initialize makes one KeyRingIcon for each given KeyRingVO under
 * _content, using the alpha materials, and shows the summed selling_item_num. Deciding sends the
 * ids of the icons still present to keyRingProxy.SellKeyRings. When that call completes, the
 * window reloads the sell screen, clears its selection and closes.
 */
using System.Collections.Generic;
using UniLinq;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.SceneController;

namespace Scenes.Shared {

	public class ProduceSellConfirmWindow : WindowBase {

		[SerializeField]
		GameObject _keyRingPrefab;

		[SerializeField]
		Material _alphaMaterial;

		[SerializeField]
		Material _alphaTextMaterial;

		[SerializeField]
		Transform _content;

		[SerializeField]
		Text _getSoulsNumText;

		List<KeyRingIcon> _keyRingIconList = new List<KeyRingIcon>();

		ProduceSellScreen _produceSellScreen;

		public void Initialize (List<KeyRingVO> keyRingList, ProduceSellScreen produceSellScreen) {

			_produceSellScreen = produceSellScreen;

			foreach(var keyRingVO in keyRingList) {
				var keyRing = Instantiate(_keyRingPrefab);
				keyRing.SetActive(true);
				var keyRingIcon = keyRing.GetComponent<KeyRingIcon>();
				keyRingIcon.Initialize(keyRingVO, true);
				keyRingIcon.SetMaterial(_alphaMaterial, _alphaTextMaterial);
				keyRingIcon.transform.SetParent(_content, false);
				_keyRingIconList.Add(keyRingIcon);
			}

			// The total is summed from the created icons; for example, rings worth 5, 5 and 2 show
			// 12.
			_getSoulsNumText.text = _keyRingIconList.Sum(x => x._keyRingVO.master.selling_item_num).ToString();
		}

		public void OnClickDecideButton() {
			var keyRingIdList = new List<int>();
			foreach(var keyRingIcon in _keyRingIconList) {
				// Destroyed icons compare equal to null in Unity and are skipped.
				if (keyRingIcon != null) keyRingIdList.Add(keyRingIcon._keyRingVO.id);
			}

			App.proxy.keyRingProxy.SellKeyRings(keyRingIdList, () => {
				// Reloads the list without a mask, then clears the selection and sell figures
				// before closing.
				_produceSellScreen.Initialize();
                _produceSellScreen.OnClickRemoveButton();
				AnimationClose();
			});
		}


		public void OnClickCancelButton() {
			AnimationClose();
		}

        #region implemented abstract members of WindowBase

        protected override void Dispose ()
        {
            base.Dispose ();
            Destroy(this.gameObject);
        }
        #endregion
	}
}
