/*
 * Makes each child of this object a toggle for one difficulty, where child i stands for code i+1
 * and an active child named Mask marks that entry as off. Initialize must run first to build the
 * mask list and wire the clicks. DecideStatus later writes the choices back to FilterStatus and
 * saves them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.VO;

namespace Scenes.Matching
{
  public class DifficultyList : MonoBehaviour
  {
    private List<GameObject> _maskGOList;

    public void Initialize()
    {
      _maskGOList = new List<GameObject>();

      foreach (Transform e in transform) {
        Button button = e.gameObject.GetComponent<Button>();

        // Copied on each loop pass so that each listener keeps its own child position.
        int index = _maskGOList.Count;
        button.onClick.AddListener (() => {
          OnClickListItem(index);
        });

        GameObject mask = e.FindDeep ("Mask");
        mask.SetActive (SavableSingleton<FilterStatus>.Instance.difficultFilter.Contains(index+1));
        _maskGOList.Add (mask);        
      }
    }

    private void OnClickListItem(int index)
    {
      int count = 0;
      foreach (GameObject mask in _maskGOList) {
        if (!mask.activeSelf) count++;
      }

      // When every entry is on, a click first turns them all off, so with four on, clicking index
      // 2 leaves only entry 2 on.
      if (count == _maskGOList.Count) SetAllState (false);

      SetState (index, !IsSelect (index));
    }

    public void SetAllState(bool state)
    {
      for (int i = 0; i < _maskGOList.Count; i++) {
        SetState (i, state);
      }
    }

    private void SetState(int index, bool state)
    {
      if (IsSelect (index) != state) {
        _maskGOList [index].SetActive (!state);
      }
    }

    private bool IsSelect(int index)
    {
      return !_maskGOList [index].activeSelf;
    }

    public bool IsAllNotSelected()
    {
      bool ret = true;
      for (int i = 0; i < _maskGOList.Count; i++) {
        if (IsSelect(i)) {
          ret = false;
          break;
        }
      }
      return ret;
    }

    public void DecideStatus()
    {
      for (int i = 0; i < _maskGOList.Count; i++) {
        // Off entries are added to the saved filter and on entries are removed from it.
        SavableSingleton<FilterStatus>.Instance.SetDifficultFilterListItem(
          i+1, IsSelect(i));
      }
      SavableSingleton<FilterStatus>.Instance.Save ();
    }
  }
}
