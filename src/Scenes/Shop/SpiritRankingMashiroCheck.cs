using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shop{
	/// <summary>
	/// Panel shown in place of the clerk's speech bubble in the ranking medal shop: how many
	/// medals the player has used.
	/// </summary>
	public class SpiritRankingMashiroCheck : MonoBehaviour {

		[SerializeField]
		Text _medalNumText;

		public void SetData(int medalNum) {
			_medalNumText.text = string.Format("{0:#,0}", medalNum) + "枚";
		}
	}
}
