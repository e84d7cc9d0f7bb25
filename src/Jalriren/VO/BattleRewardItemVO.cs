/*
 * Reward item tagged with a KIND stored as int; item_code gives 0 when no item is attached.
 */
using Jalriren.Core;
using Jalriren.Battle;
using Jalriren.Util;

namespace Jalriren.VO {
  public class BattleRewardItemVO  {

    public enum KIND {
      OWNER = 0,    
      MEMBER,       
      BONUS,        
   };
    public const int KIND_BONUS = (int)KIND.BONUS;
    public int kind;
    public ItemVO itemVO;
    public int item_code{
      get{
        if (itemVO == null) {
          return 0;
        }
        return itemVO.item_code;
      }
    }
   
   /// <summary>
   /// Reuses the existing itemVO, creating one only when it is null, then copies the source item
   /// into it.
   /// </summary>
   public void copyFrom(BattleRewardItemVO a_vo) {
      kind = a_vo.kind;
      if(itemVO == null) {
        itemVO = new ItemVO();
      }
      itemVO.copyFrom(a_vo.itemVO);
    }

  }
}
