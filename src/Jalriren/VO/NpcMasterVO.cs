using System;
using Jalriren.Core.AssetBundle;

namespace Jalriren.VO
{
	/// <summary>
	/// ホームやショップに出てくるNPCのマスター。
	/// </summary>
	[Serializable]
	public class NpcMasterVO
	{
		public int code;
		public string name;
		public int required_area_code;	//ホームに出てくるのに必要なメインエリアの進行度。0なら最初から

		/// <summary>
		/// 式姫の"c_0_"に対してNPCは"c_1_"。code 4 gives "c_1_004_0001".
		/// </summary>
		public static string GetImageNameFromNpcCode(int npc_code)
		{
			return string.Format("c_1_{0:D3}_0001", npc_code);
		}

		/// <summary>
		/// 表情つきの顔。emotion 2 gives face_scene_path + "c_1_004_0002" for code 4.
		/// </summary>
		public string FaceScenePath(int emotion)
		{
			return AssetBundlePaths.face_scene_path + string.Format("c_1_{0:D3}_{1:D4}", code, emotion);
		}
	}
}
