/*
 * Plain level table row, found by level, rarity and exp_type in KeyRingVO's experience
 * calculations.
 */
using System;

namespace Jalriren.VO
{
	/// <summary>キーリングレベルマスターVO</summary>
	[Serializable]
	public class KeyRingLevelMasterVO
	{
		public int	level;				//キーリングレベル
		public int	rarity;				//レアリティ
		public int	exp_type;			//キーリング個別経験値テーブルの種別
		public int	required_quantity;	//このレベルを獲得するまでに必要な個別経験値の合計
	}
}
