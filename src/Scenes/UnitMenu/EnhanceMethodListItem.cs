/*
 * One entry in the enhance-method list. It shows an item icon and name, or the soul icons and the
 * default name when no item master is given. A tap reports the entry's index through the callback
 * only when the entry is selectable. The selected flag is set by a tap or by ForceSelect.
 * ChangeSpriteAndFrame applies the look and clears the flag.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;
using Scenes.Shared;

namespace Scenes.UnitMenu
{
	public class EnhanceMethodListItem : MonoBehaviour
	{
		[SerializeField]
		ItemIcon _itemIcon;
		[SerializeField]
		GameObject _soulIcons;
		[SerializeField]
		Text _nameText;
		[SerializeField]
		Jalriren.UI.ShadingButton _button;
		[SerializeField]
		Transform _selectFrameParent;
		[SerializeField]
		Image _buttonImage;
		[SerializeField]
		Sprite _normalSprite;
		[SerializeField]
		Sprite _selectedSprite;
		[SerializeField]
		GameObject _selectFrameGO;

		int _index;
		bool _selectable;
		bool _selected=false;
		System.Action<int> _onClickCallback;
		ItemMasterVO _itemMasterVO;

		public bool selectable
		{
			get { return _selectable; }
		}

		public ItemMasterVO itemMasterVO
		{
			get { return _itemMasterVO; }
		}

		public Transform selectFrameParent
		{
			get { return _selectFrameParent; }
		}

		public void Initialize(int index, bool selectable, System.Action<int> onClickCallback, ItemMasterVO itemMasterVO = null)
		{
			_index = index;
			_selectable = selectable;
			_onClickCallback = onClickCallback;
			
			// A null argument leaves any earlier item in place for SetIcon, while the name below
			// uses the argument.
			if(itemMasterVO != null)
			{
				_itemMasterVO = itemMasterVO;
			}

			SetIcon();
			_nameText.text = (itemMasterVO != null) ? itemMasterVO.name : "御霊";
			_button.interactable = _selectable;
		}

		/// <summary>
		/// Once the selected look is shown, the flag is cleared. The next call then restores the
		/// normal sprite unless the entry is selected again in between.
		/// </summary>
		public void ChangeSpriteAndFrame()
		{
			if (_selected) {
				_buttonImage.sprite = _selectedSprite;
				_selectFrameGO.SetActive (true);
				_selected = false;
			}
			else
			{
				_buttonImage.sprite = _normalSprite;
				_selectFrameGO.SetActiveEx (false);
			}
				
		}

		public void ForceSelect()
		{
			_selected = true;
		}

		/// <summary>
		/// Only turns one icon on. Neither branch hides the other icon.
		/// </summary>
		void SetIcon()
		{
			if(_itemMasterVO != null)
			{
				_itemIcon.gameObject.SetActive(true);
				_itemIcon.SetItemIcon(_itemMasterVO);
			}
			else
			{
				_soulIcons.SetActive(true);
			}
		}

		public void OnClickListItem()
		{
			if(_selectable && _onClickCallback != null)
			{
				_selected=true;
				_onClickCallback.Invoke(_index);
			}
		}
	}
}
