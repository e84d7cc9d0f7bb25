/*
 * Money, experience and item rewards granted by one battle.
 */
using System.Collections.Generic;


namespace Jalriren.VO {
	public class BattleRewardVO {
    public int money;
    public int exp;
    public List<BattleRewardItemVO> battleRewardItemVOs;

  }
}
