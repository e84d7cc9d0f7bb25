/*
 * A story made of its scenes, a reward amount and a flag that asks for confirmation before
 * skipping.
 */
using System.Collections.Generic;

namespace Jalriren.VO
{
	/// <summary>
	/// ストーリー。sceneVOsを順に再生する。
	/// </summary>
	public class StoryVO
	{
		public int code;
		public bool skip_dialog_flg;	//スキップ時に確認ダイアログを出すか
		public int reward_power;
		public List<SceneVO> sceneVOs = new List<SceneVO>();
	}
}
