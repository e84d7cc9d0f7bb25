/*
 * Holds one login bonus campaign row with its reward list and background image path. Start and end
 * strings are parsed on each read, and empty values give MinValue and MaxValue, so a missing bound
 * leaves the campaign open on that side.
 */
using System;
using System.Collections.Generic;
using Jalriren.Core.AssetBundle;
namespace Jalriren.VO{
	/// <summary>ログインボーナスマスターVO</summary>
	[Serializable]
	public class LoginBonusMasterVO
	{
		public int code;
		public string name;
		public string image_name;
		public string beginning_at_str;//サーバから送られてくるのはstring
		public string end_at_str;//サーバから送られてくるのはstring
		public List<LoginBonusItemMasterVO> itemList;//ログインボーナスアイテムのリスト
		
		public string image_path {get{return AssetBundlePaths.login_bonus_bg_path + image_name;}}
		
		public DateTime beginning_at
		{
			get
			{
				// DateTime.Parse throws on text it cannot read.
				return !string.IsNullOrEmpty(beginning_at_str) ? DateTime.Parse(beginning_at_str) : DateTime.MinValue;
			}
		}
		public DateTime end_at
		{
			get
			{
				return !string.IsNullOrEmpty(end_at_str) ? DateTime.Parse(end_at_str) : DateTime.MaxValue;
			}
		}
	}
}
