using Jalriren.Core;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Guild
{
	/// <summary>
	/// A guild's icon, which is a key ring icon picture.
	/// </summary>
	public class GuildIcon : MonoBehaviour
	{
		[SerializeField] private RawImage _iconImage;

		/// <summary>
		/// With no key ring the icon is left empty.
		/// </summary>
		public void Initialize(KeyRingMasterVO keyRingMaster)
		{
			SetGuildIcon(keyRingMaster == null ? string.Empty : keyRingMaster.asset_bundle_keyring_icon_path);
		}

		/// <summary>
		/// The path is the asset bundle of the icon picture, as a guild stores it in icon_name.
		/// </summary>
		public void SetGuildIcon(string iconPath)
		{
			_iconImage.texture = null;
			_iconImage.enabled = false;
			if (string.IsNullOrEmpty(iconPath)) {
				return;
			}
			SceneLoader.Instance.LoadAssetBundleAsync(iconPath, asset => {
				// A later call may have asked for another icon meanwhile; the last one wins.
				_iconImage.texture = (Texture2D)asset;
				_iconImage.enabled = true;
			});
		}
	}
}
