/*
 * A tip shown during loading, with an optional image and a display window checked against App.Now.
 */
using System;
using Jalriren.Core;
using Jalriren.Core.AssetBundle;

namespace Jalriren.VO
{
	/// <summary>
	/// ロード中に出すTIPS。kind 0:画像のみ 1:画像と文。画像がなければimage_pathは空文字。
	/// </summary>
	[Serializable]
	public class TipsVO
	{
		public int kind;
		public string content;
		public string image_name;
		public string beginning_at_str;
		public string end_at_str;

		public string image_path
		{
			// Returns an empty string rather than the bare folder path when no image name is set.
			get { return string.IsNullOrEmpty(image_name) ? string.Empty : AssetBundlePaths.tips_path + image_name; }
		}

		/// <summary>表示期間内か</summary>
		public bool isDisplay
		{
			get
			{
				DateTime now = App.Now;
				// Both bounds are parsed on every read, an empty string opens that side, and the
				// window is inclusive at both ends.
				DateTime beginning_at = !string.IsNullOrEmpty(beginning_at_str) ? DateTime.Parse(beginning_at_str) : DateTime.MinValue;
				DateTime end_at = !string.IsNullOrEmpty(end_at_str) ? DateTime.Parse(end_at_str) : DateTime.MaxValue;
				return beginning_at <= now && now <= end_at;
			}
		}
	}
}
