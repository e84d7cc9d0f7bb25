/*
 * Stores a selected index and shows one of two GameObjects: SetImage(true) activates the main one
 * and hides the sub one, and SetImage(false) does the reverse.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.SceneController;
using Jalriren.Core;
using Jalriren.VO;
using Scenes.Shared;
namespace Scenes.WorldMap
{
  public class PartySelectedFrame : ScreenBase
  {
    public int selectedIndex {
      get { return _selectedIndex;}
      set { _selectedIndex = value;}
    }
        
    [SerializeField] GameObject _mainGO;
    [SerializeField] GameObject _subGO;        
    public void SetImage(bool isMain) {        
      _mainGO.SetActive(isMain);
      _subGO.SetActive(!isMain);            
    }
    int _selectedIndex;
  }   
}
