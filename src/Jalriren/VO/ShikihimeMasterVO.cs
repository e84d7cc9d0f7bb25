/*
 * Shikihime master record whose properties build face-scene, 2D face-scene and chip asset bundle
 * paths.
 */
using Jalriren.Core.AssetBundle;
using System;

namespace Jalriren.VO
{
    [Serializable]
	public class ShikihimeMasterVO
    {
		public int code;
		public int appearance_code;
		public int super_appearance_code;
		public string message;
		public string description;
		public int first_story_code;
		public string name;
		public int first_rarity;
		public string ruby;
		public string full_message;
		public string full_description;

        /// <summary>
        /// Both face paths use the same image name and differ only in their root path.
        /// </summary>
        public string face_scene_image_path { get { return AssetBundlePaths.face_scene_path + UnitVO.GetImageNameFromAppearanceCode(code); } }
        public string face_scene_2d_image_path { get { return AssetBundlePaths.face_scene_2d_path + UnitVO.GetImageNameFromAppearanceCode(code); } }
        /// <summary>
        /// For appearance_code 12 the chip path is char_chip_path + "c_0_12_0001".
        /// </summary>
        public string chip_path { get { return AssetBundlePaths.char_chip_path + "c_0_" + appearance_code + "_0001"; } }
	}
}
