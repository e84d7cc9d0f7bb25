/*
 * Shows sell figures: the held count of the first item master whose kind is KEYRING_SOUL, and the
 * selection count and soul total passed in by the sell screen.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;
using Jalriren.Core;

namespace Scenes.Produce {

	public class ProduceSellModule : MonoBehaviour {

		[SerializeField]
		Text _sellNumText;

		[SerializeField]
		Text _getSoulText;

		[SerializeField]
		Text _keyRingNumText;

		public void SetSoulNum() {
			_keyRingNumText.text = App.core.itemMasters.FirstOrDefault(x => x.Value.kind == (int)ItemMasterVO.ITEM_KIND.KEYRING_SOUL).Value.have_num.ToString();
		}

		public void SetData (int num, int value) {

			_sellNumText.text = num.ToString();
			_getSoulText.text = value.ToString();
		}
	}
}
