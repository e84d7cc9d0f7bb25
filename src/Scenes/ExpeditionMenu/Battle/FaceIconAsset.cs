/*
 * Fetches battle face and enemy icon textures from BattleAssets and returns them as textures or
 * cropped sprites. Each method throws an Exception when the lookup returns null, instead of
 * returning an empty result.
 */
using UnityEngine;
using System;
using System.IO;
using Jalriren.Battle;
using Jalriren.Core.AssetBundle;

namespace Scenes.ExpeditionMenu.Battle
{
	public class FaceIconAsset : MonoBehaviour 
	{
		/// <summary>
		/// Side length of the square cut for character face sprites; enemy sprites use 128.
		/// </summary>
		private const int CUT_SIZE = 256;

	    public Sprite GetShikihimeSprite(string a_battle_face_name)
	    {
	        Texture2D tex = BattleAssets.Instance.GetAsset<Texture2D>(a_battle_face_name);
	        if (tex == null)
	        {
	            throw new Exception("FaceIcons.GetShikihimeSprite tex == null, face_name:" + a_battle_face_name);
	        }
	        // The rect starts at the texture's bottom-left corner, so only that 256 by 256 region
	        // becomes the sprite, with its pivot at the bottom-left.
	        return Sprite.Create(tex, new Rect(0, 0, CUT_SIZE, CUT_SIZE), Vector2.zero);
	    }

	    public Texture2D GetShikihimeBattleTexture(string a_battle_face_name)
	    {
	        Texture2D tex = BattleAssets.Instance.GetAsset<Texture2D>(a_battle_face_name);
	        if (tex == null)
	        {
	            throw new Exception("FaceIcons.GetShikihimeBattleTexture tex == null, face_name:" + a_battle_face_name);
	        }
	        return tex;
	    }

	    public Texture2D GetShikihimeBattleMaskTexture(string a_battle_mask_face_name)
	    {
	        Texture2D tex = BattleAssets.Instance.GetAsset<Texture2D>(a_battle_mask_face_name);
	        if (tex == null)
	        {
	            throw new Exception("FaceIcons.GetShikihimeBattleMaskTexture tex == null, a_battle_mask_face_name:" + a_battle_mask_face_name);
	        }
	        return tex;
	    }

	    public Sprite GetEnemySprite(string chip_path)
	    {
	        // Keeps only the bare file name, so icons/slime.png becomes slime before being
	        // appended to the small monster icon path.
	        var file_name = Path.GetFileNameWithoutExtension(chip_path);
	        var asset_bundle_path = AssetBundlePaths.monster_small_icon_path + file_name;
	        Texture2D tex = BattleAssets.Instance.GetAsset<Texture2D>(asset_bundle_path);
	        if (tex == null)
	        {
	            throw new Exception("FaceIcons.GetEnemySprite tex == null, chip_path:" + chip_path);
	        }
	        return Sprite.Create(tex, new Rect(0, 0, 128, 128), Vector2.zero);
	    }
	}
}
