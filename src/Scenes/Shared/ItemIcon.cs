using System;
using System.Collections.Generic;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shared
{
	/// <summary>
	/// Icon of one item: the artwork in the child "Icon" and, for a drop, the drop count in the
	/// child "NumText". Tapping it hands the item to the click handler given to Initialize.
	/// Children are looked up on first use, so the icon works before it has been activated.
	/// </summary>
	public class ItemIcon : MonoBehaviour
	{
		private RawImage _iconRawImage;
		private RawImage iconRawImage
		{
			get
			{
				if (_iconRawImage == null)
				{
					var go = this.FindDeep("Icon");
					if (go != null)
					{
						_iconRawImage = go.GetComponent<RawImage>();
					}
				}
				return _iconRawImage;
			}
		}

		private Text _numText;
		private Text numText
		{
			get
			{
				if (_numText == null)
				{
					var go = this.FindDeep("NumText");
					if (go != null)
					{
						_numText = go.GetComponent<Text>();
					}
				}
				return _numText;
			}
		}

		private ItemMasterVO _itemMasterVO;
		private DropItem _dropItem;
		private Action<ItemMasterVO> _onClick;
		private bool _isListening;
		private List<IDisposable> _loadSubs;

		/// <summary>
		/// Shows the item; onClick, when given, runs with it on a tap.
		/// </summary>
		public void Initialize(ItemMasterVO itemMasterVO, Action<ItemMasterVO> onClick = null)
		{
			_dropItem = null;
			_onClick = onClick;
			ListenClick();
			SetItemIcon(itemMasterVO);
		}

		/// <summary>
		/// Shows a drop's item and keeps the drop for SetDropNum.
		/// </summary>
		public void Initialize(DropItem dropItem, Action<ItemMasterVO> onClick)
		{
			Initialize(dropItem.master, onClick);
			_dropItem = dropItem;
		}

		/// <summary>
		/// Shows the drop count, for example "×3"; an icon not made from a drop shows nothing.
		/// </summary>
		public void SetDropNum()
		{
			if (_dropItem == null || numText == null) return;
			numText.gameObject.SetActive(true);
			numText.text = "×" + _dropItem.drop_num;
		}

		public void SetItemIcon(ItemMasterVO itemMasterVO)
		{
			_itemMasterVO = itemMasterVO;
			SetItemIcon(itemMasterVO.asset_bundle_icon_path);
		}

		/// <summary>
		/// Loads the artwork from an asset bundle path. The image stays hidden until it arrives,
		/// and a load still pending for an earlier path is dropped.
		/// </summary>
		public void SetItemIcon(string iconPath)
		{
			DisposeLoadSubscription();
			if (iconRawImage == null) return;

			iconRawImage.enabled = false;
			_loadSubs = Jalriren.Core.SceneLoader.Instance.LoadAssetBundlesAsync(new List<string> { iconPath }, assets =>
			{
				// The callback can arrive after this object is destroyed.
				if (this != null)
				{
					iconRawImage.texture = (Texture2D)assets[iconPath];
					iconRawImage.enabled = true;
				}
				DisposeLoadSubscription();
			});
		}

		private void ListenClick()
		{
			if (_isListening) return;
			var button = GetComponent<Button>();
			if (button == null) return;
			_isListening = true;
			button.onClick.AddListener(() =>
			{
				if (_onClick != null)
				{
					_onClick(_itemMasterVO);
				}
			});
		}

		private void DisposeLoadSubscription()
		{
			if (_loadSubs != null)
			{
				foreach (var sub in _loadSubs)
				{
					if (sub != null)
						sub.Dispose();
				}
				_loadSubs = null;
			}
		}

		private void OnDestroy()
		{
			DisposeLoadSubscription();
		}
	}
}
