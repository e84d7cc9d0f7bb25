using System;
using System.Collections.Generic;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shared
{
	/// <summary>
	/// Icon of a garden object in the child "Icon". Garden objects differ in shape, so the image
	/// is fitted into the icon's size keeping the artwork's proportions.
	/// </summary>
	public class GardenObjectIcon : MonoBehaviour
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
						_frameSize = go.GetRectTransform().sizeDelta;
					}
				}
				return _iconRawImage;
			}
		}

		/// <summary>
		/// The icon's size as the prefab gives it, which the artwork is fitted into.
		/// </summary>
		private Vector2 _frameSize;
		private List<IDisposable> _loadSubs;

		public void SetGardenObjectIcon(ItemMasterVO itemMasterVO)
		{
			SetGardenObjectIcon(itemMasterVO.asset_bundle_icon_path);
		}

		/// <summary>
		/// Loads the artwork from an asset bundle path. The image stays hidden until it arrives,
		/// and a load still pending for an earlier path is dropped.
		/// </summary>
		public void SetGardenObjectIcon(string iconPath)
		{
			DisposeLoadSubscription();
			if (iconRawImage == null) return;

			iconRawImage.enabled = false;
			_loadSubs = Jalriren.Core.SceneLoader.Instance.LoadAssetBundlesAsync(new List<string> { iconPath }, assets =>
			{
				if (this != null)
				{
					var texture = (Texture2D)assets[iconPath];
					iconRawImage.texture = texture;
					FitToFrame(texture);
					iconRawImage.enabled = true;
				}
				DisposeLoadSubscription();
			});
		}

		/// <summary>
		/// Example: a 200 by 100 texture in a 100 by 100 frame is shown 100 by 50.
		/// </summary>
		private void FitToFrame(Texture texture)
		{
			if (texture.width <= 0 || texture.height <= 0) return;
			var scale = Mathf.Min(_frameSize.x / texture.width, _frameSize.y / texture.height);
			iconRawImage.GetRectTransform().sizeDelta = new Vector2(texture.width * scale, texture.height * scale);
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
