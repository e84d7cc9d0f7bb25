/*
 * Result of one gacha draw: rewards, stopper reward and final power and money.
 */
using System.Collections.Generic;
using UniLinq;

namespace Jalriren.VO
{
	/// <summary>
	/// ガチャ結果画面
	/// </summary>
	public class GachaResultVO
	{
		// 暫定 針千本予約の場合は1つしか無いので判定が以上です
		public GachaResultRewardVO gachaStopperReward; 

		//今回の獲得アイテムリスト
		public List<GachaResultRewardVO> rewardList = new List<GachaResultRewardVO> ();

		//ムービー再生リスト
		private List<GachaResultRewardVO> _playMovieRewardList;

		public List<GachaResultRewardVO> playMovieRewardList {
			// Filtered from rewardList on first read and cached, so rewards added later are not
			// included.
			get{ return _playMovieRewardList??(_playMovieRewardList = rewardList.Where (a => a.play_movie).ToList()); }
		}

		//最終的な献上品
		public int afterPower;
		//最終的な宮廷金
		public int afterMoney;



	}
}
