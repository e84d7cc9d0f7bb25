/*
 * Prefab component for one gacha result slot. Each Initialize method switches on the icon child
 * for one reward kind: unit, item, katagami, garden object, key ring or avatar. It also sets the
 * shared new badge, the count label and the rarity glow effects. Icon and effect children are only
 * switched on, never off, so a second Initialize call on the same instance leaves the first icon
 * active.
 */
using Jalriren.VO;
using Scenes.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Gacha
{
	public class GachaResultListItem : MonoBehaviour
	{
		[SerializeField]
		GameObject _unitFaceIconGO;
		[SerializeField]
		GameObject _keyRingIconGO;
		[SerializeField]
		GameObject _katagamiIconGO;
		[SerializeField]
		GameObject _avatarIconGO;
		[SerializeField]
		GameObject _itemIconGO;
		[SerializeField]
		GameObject _gardenObjectIconGO;
		[SerializeField]
		GameObject _newIconGO;
		[SerializeField]
		GameObject _countGO;
		[SerializeField]
		GameObject _getAvatarGO;
		[SerializeField]
		GameObject _effectUnitGold;
		[SerializeField]
		GameObject _effectUnitRainbow;
		[SerializeField]
		GameObject _effectKatagamiGold;
		[SerializeField]
		GameObject _effectKatagamiRainbow;

		/// <summary>
		/// Write-only toggle for the get-avatar marker, independent of which icon Initialize
		/// showed.
		/// </summary>
		public bool getAvatarGO {
			set {
				_getAvatarGO.SetActive (value);
			}
		}

		/// <summary>
		/// ユニットアイコンの初期化
		/// </summary>
		public void InitializeUnitIcon (UnitVO vo, int rarity, bool isNew = false)
		{
			_unitFaceIconGO.SetActive (true);
			_unitFaceIconGO.GetComponent<UnitFaceIcon> ().Initialize (vo, 0, null, null, null, false, true);
			_newIconGO.SetActive (isNew);

			// Rarity 3 or above shows the rainbow effect, exactly 2 shows gold, and 1 or below
			// shows none; e.g. rarity 4 picks rainbow.
			if (3 <= rarity) {
				_effectUnitRainbow.SetActive (true);
			} else if (2 <= rarity) {
				_effectUnitGold.SetActive (true);
			}
		}

		/// <summary>
		/// アイテムアイコンの初期化
		/// </summary>
		public void InitializeItemIcon (ItemMasterVO vo, int rarity, bool isNew = false, int value = 0)
		{
			// KATAGAMI uses the katagami icon with its own rarity effects, GARDEN_OBJECT uses the garden
			// object icon, and every other kind uses the plain item icon.
			if (vo.kind == (int)ItemMasterVO.ITEM_KIND.KATAGAMI) {
				_katagamiIconGO.SetActive (true);
				_katagamiIconGO.GetComponent<KatagamiIcon> ().Initialize (vo);
				if (3 <= rarity) {
					_effectKatagamiRainbow.SetActive (true);
				} else if (2 <= rarity) {
					_effectKatagamiGold.SetActive (true);
				}
			} else if (vo.kind == (int)ItemMasterVO.ITEM_KIND.GARDEN_OBJECT) {
				_gardenObjectIconGO.SetActive (true);
				_gardenObjectIconGO.GetComponent<GardenObjectIcon> ().SetGardenObjectIcon (vo);
			} else {
				_itemIconGO.SetActive (true);
				_itemIconGO.GetComponent<ItemIcon> ().Initialize (vo);
			}
			_newIconGO.SetActive (isNew);

			// The count label appears only for a positive value, so the default 0 keeps it hidden;
			// a value of 5 renders as "x5".
			if (0 < value) {
				_countGO.SetActive (true);
				_countGO.FindDeep ("Value").GetComponent<Text> ().text = "x" + value;
			}
		}

		/// <summary>
		/// キーリングアイコンの初期化
		/// </summary>
		public void InitializeKeyrRingIcon (KeyRingVO vo, int rarity, bool isNew = false, int value = 0)
		{
			_keyRingIconGO.SetActive (true);
			_keyRingIconGO.GetComponent<KeyRingIcon> ().Initialize (vo, true);
			_newIconGO.SetActive (isNew);

			// Same count rule as for items: only a positive value shows "x" plus the number.
			if (0 < value) {
				_countGO.SetActive (true);
				_countGO.FindDeep ("Value").GetComponent<Text> ().text = "x" + value;
			}
		}

		/// <summary>
		/// Avatarアイコンの初期化
		/// </summary>		
		public void InitializeAvatarIcon (AvatarVO vo, int rarity, bool isNew = false)
		{
			// Unlike the other kinds, avatars get no rarity effect and no count label.
			_avatarIconGO.SetActive (true);
			_avatarIconGO.GetComponent<AvatarIcon> ().Initialize (vo);
			_newIconGO.SetActive (isNew);
		}
	}
}
