/*
 * Stamp master row whose name is both its key and the asset file name under the stamp folder.
 */
using System;
using System.Collections.Generic;
using Jalriren.Core.AssetBundle;

namespace Jalriren.VO
{
	/// <summary>
	/// チャット・マッチング用スタンプのマスター。nameがキー。
	/// </summary>
	[Serializable]
	public class StampMasterVO
	{
		public string name;
		public List<int> categoris;		//所属するスタンプカテゴリ

		public string asset_path { get { return AssetBundlePaths.stamp_path + name; } }
	}
}
