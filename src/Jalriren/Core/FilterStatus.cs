/*
 * Records, in two saved int lists, which battle and difficulty filter codes are switched off:
 * passing isSelect false adds a code, and passing true removes it.
 */
using System.Collections.Generic;

namespace Jalriren.Core
{
  public class FilterStatus : SavableSingleton<FilterStatus>
  {
    public List<int> battleFilter = new List<int> ();
    public List<int> difficultFilter = new List<int> ();
  
    public void SetBattleFilterListItem(int code, bool isSelect)
    {
      if (!isSelect) {
        // The Contains check keeps each code at most once, so one Remove clears it.
        if (!battleFilter.Contains (code)) {
          battleFilter.Add (code);
        }
      } else if(battleFilter.Contains(code)){
        battleFilter.Remove (code);
      }
    }

    public void SetDifficultFilterListItem(int num, bool isSelect)
    {
      if (!isSelect) {
        if (!difficultFilter.Contains (num)) {
          difficultFilter.Add (num);
        }
      } else if(difficultFilter.Contains(num)){
        difficultFilter.Remove (num);
      }
    }
  }
}
