/*
 * Central table of asset bundle folder paths: per-category subfolders relative to the bundle asset
 * root, the build output folder, and the platform folder and server base used when fetching
 * bundles. The all array lists every category, and buildTargetPaths prefixes each entry with the
 * root to give full project folders. Category folders end with a slash so asset names can be
 * appended directly.
 */
using System.Linq;

using UnityEngine;

namespace Jalriren.Core.AssetBundle {
	public class AssetBundlePaths {
		/// <summary>
		/// Project-relative root under which every category folder in all lives; buildTargetPaths
		/// joins it to each entry with a single slash.
		/// </summary>
		public const string assetRootPath = "Assets/BundleAssets";

		/// <summary>
		/// Recomputed on every access, keeping the order of all; for example face_icon_path yields
		/// "Assets/BundleAssets/texture2d/face_icon/".
		/// </summary>
		public static string[] buildTargetPaths { get { return all.Select(str => assetRootPath + "/" + str).ToArray(); } }

		public static readonly string buildOutputPath = "asset_bundles";
		public static readonly string face_icon_path = "texture2d/face_icon/";
		public static readonly string face_icon_mask_path = "texture2d/face_icon_mask/";
		private const string texture2dPath = "texture2d";
		public static readonly string face_scene_path = "gameobject/face_scene/";
		private const string gameobjectPath = "gameobject";
		private const string textassetPath = "textasset";
		private const string audioclipPath = "audioclip";
		public static readonly string char_chip_path = "gameobject/char_chip/";
		public static readonly string effect_chip_path = "gameobject/effect_chip/";
		public static readonly string monster_small_icon_path = "texture2d/monster_small_icon/";
		public static readonly string garden_object_path = "texture2d/garden_object/";
		public static readonly string tips_path = "texture2d/tips/";
		public static readonly string battle_face_path = "texture2d/battle_face/";
		public static readonly string battle_face_mask_path = "texture2d/battle_face_mask/";
		public static readonly string pack_icon_path = "texture2d/pack_icon/";
		public static readonly string boss_chip_path = "gameobject/boss_chip/";
		public static readonly string enemy_chip_path = "gameobject/enemy_chip/";
		public static readonly string bgm_path = "gameobject/bgm/";
		public static readonly string se_path = "gameobject/se/";
		public static readonly string system_voice_path = "gameobject/voice/system/";
		public static readonly string story_voice_path = "gameobject/voice/story/";
		public static readonly string jingle_path = "gameobject/jingle/";
		public static readonly string skill_icon_path = "texture2d/skill_icon/";
		public static readonly string battle_field_2d_path = "texture2d/battle_field_2d/";
		public static readonly string stamp_path = "texture2d/stamp/";
		public static readonly string item_icon_path = "texture2d/item_icon/";
		public static readonly string map_bg_path = "texture2d/map_bg/";
		public static readonly string face_scene_2d_path = "gameobject/face_scene_2d/";
		public static readonly string keyring_path = "texture2d/keyring/";
		public static readonly string keyring_icon_path = "texture2d/keyring_icon/";
		public static readonly string shop_icon_path = "texture2d/shop_icon/";
		public static readonly string story_symbol_path = "texture2d/story_symbol/";
		public static readonly string login_bonus_bg_path = "texture2d/login_bonus_bg/";
		public static readonly string bingo_title_path = "texture2d/bingo_title/";
		public static readonly string sub_story_banner_path = "texture2d/sub_story_banner/";
		public static readonly string emblem_icon_path = "texture2d/emblem_icon/";
		/// <summary>
		/// Only categories listed here appear in buildTargetPaths, so a new path field must also be
		/// added to this array. The first entry comes from MasterVO rather than from this class.
		/// </summary>
		public static readonly string[] all = new [] {
			Jalriren.VO.MasterVO.MASTER_ASSET_DIR, boss_chip_path, enemy_chip_path, bgm_path, se_path, system_voice_path, story_voice_path, jingle_path, char_chip_path, effect_chip_path, face_icon_path, face_icon_mask_path, monster_small_icon_path, pack_icon_path, tips_path, battle_face_path, battle_face_mask_path, skill_icon_path, battle_field_2d_path, face_scene_path, stamp_path, garden_object_path, item_icon_path, map_bg_path, face_scene_2d_path, keyring_path, keyring_icon_path, shop_icon_path, story_symbol_path, login_bonus_bg_path, bingo_title_path,
			sub_story_banner_path,
			emblem_icon_path,
		};

		/// <summary>
		/// Maps the running player platform to its bundle folder name. Any other platform,
		/// including the editor platforms, returns null, so callers building URLs from it must
		/// handle null.
		/// </summary>
		public static string GetPlatformFolderForAssetBundles() {
			switch (Application.platform) {
				case RuntimePlatform.IPhonePlayer:
					return "iOS";
				case RuntimePlatform.WindowsPlayer:
					return "StandaloneWindows64";
				case RuntimePlatform.Android:
					return "Android";
				default:
					return null;
			}
		}
		
		/// <summary>
		/// Returns the bundle server setting from ServerConfig unchanged, with no platform folder
		/// appended.
		/// </summary>
		public static string GetRelativePath() {
			return ServerConfig.Instance.assetBundleServer;
		}
	}
}
