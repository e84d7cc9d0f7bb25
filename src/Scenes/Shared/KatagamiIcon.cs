using System;
using System.Collections.Generic;
using Jalriren.Core.AssetBundle;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shared
{
	/// <summary>
	/// Icon of a katagami (a shikihime's card): the shikihime's face in the child "Icon".
	/// AvatarIcon shows avatars the same way.
	/// </summary>
	public class KatagamiIcon : MonoBehaviour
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

		private List<IDisposable> _loadSubs;

		/// <summary>
		/// A katagami item's kind_code is the shikihime code. Items of any other kind leave the
		/// icon unchanged.
		/// </summary>
		public void Initialize(ItemMasterVO itemMasterVO)
		{
			if (itemMasterVO.kind != (int)ItemMasterVO.ITEM_KIND.KATAGAMI) return;
			var shikihimeMasterVO = MasterVO.Instance.ShikihimeMasterDic[itemMasterVO.kind_code];
			SetIcon(UnitVO.GetImageNameFromAppearanceCode(shikihimeMasterVO.appearance_code));
		}

		public void Initialize(UnitVO unitVO)
		{
			SetIcon(unitVO.image_name);
		}

		/// <summary>
		/// Loads the face icon of imageName. The image stays hidden until it arrives, and a load
		/// still pending for an earlier face is dropped.
		/// </summary>
		protected void SetIcon(string imageName)
		{
			DisposeLoadSubscription();
			if (iconRawImage == null) return;

			var path = AssetBundlePaths.face_icon_path + imageName;
			iconRawImage.enabled = false;
			_loadSubs = Jalriren.Core.SceneLoader.Instance.LoadAssetBundlesAsync(new List<string> { path }, assets =>
			{
				if (this != null)
				{
					iconRawImage.texture = (Texture2D)assets[path];
					iconRawImage.enabled = true;
				}
				DisposeLoadSubscription();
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
