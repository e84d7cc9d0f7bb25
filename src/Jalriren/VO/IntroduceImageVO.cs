/*
 * Plain data row giving an introduction image's type number, asset path and site link.
 */
using UnityEngine;
using Jalriren.Core.AssetBundle;
using Jalriren.Core;
namespace Jalriren.VO{
	public class IntroduceImageVO
	{
		//フィールド
		/// <summary>タイプ番号</summary>
		public int type;
		/// <summary>パス</summary>
		public string path;
		/// <summary>URL</summary>
		public string site_url;
	}
}
