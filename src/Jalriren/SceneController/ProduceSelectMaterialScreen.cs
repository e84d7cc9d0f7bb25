/*
 * Lets the player pick material key rings to feed into a base key ring. Initialize fills the
 * scroll view with candidates, restores earlier picks from the material list and sets the cursor
 * shading. The click handler then toggles ids in the scroll view's _selectedList, which this class
 * shares with the scroll view. Adding is capped by MATERIAL_MAX_NUM and by IsEnhancementLimit, and
 * a ring with code 12201 can only be picked when nothing else is picked. The decide button hands
 * the selection back to the ProduceMaterialScreen given to Initialize, so Initialize must run
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Jalriren.Core;
using Scenes.Shared;
using Scenes.UnitMenu;
using Jalriren.VO;
using Scenes.UnitMenu.KeyRingsList;

namespace Jalriren.SceneController
{
    public class ProduceSelectMaterialScreen : ScreenBase
    {
        private ProduceMaterialScreen _materialScreen;

        [SerializeField]
        private List<GameObject> _whenNothingInActiveList;

        [SerializeField]
        private List<GameObject> _whenNothingActiveList;

        [SerializeField]
        private KeyRingsListScrollView _keyRingsListScrollView;

        private KeyRingVO _baseKeyRingVO;

        public void Initialize(List<KeyRingVO> keyRingVOs, List<KeyRingVO> materialList, ProduceMaterialScreen materialScreen, KeyRingVO baseKeyRingVO)
        {
            _materialScreen = materialScreen;
            _baseKeyRingVO = baseKeyRingVO;

            // With no candidates, the empty state is shown and the list is never initialized,
            // though the material screen and base ring are still stored.
            if (keyRingVOs.Count == 0)
            {
                Nothing();
                return;
            }

            _keyRingsListScrollView.Init(keyRingVOs, OnClickKeyRingsListItem, true, null, KeyRingsListScrollView.ShadowState.none);

            var keyRingObject = _keyRingsListScrollView.keyRingsItemList[0];
            // The first list item gets the tutorial key ring name; the early return above
            // guarantees index 0 exists.
            keyRingObject.name = TutorialVO.TUTORIAL_KEYRING_NAME;

            // Null slots in the incoming material list are skipped, and only ids are kept as the
            // starting selection.
            _keyRingsListScrollView._selectedList = materialList.Where(x => x != null).Select(x => x.id).ToList();

            if (_keyRingsListScrollView._selectedList.Count == ProduceMaterialScreen.MATERIAL_MAX_NUM || IsEnhancementLimit())
            {
                _keyRingsListScrollView.SetCursors(KeyRingsListScrollView.ShadowState.set);
            }
            else
            {
                _keyRingsListScrollView.SetCursors(KeyRingsListScrollView.ShadowState.none);
            }

            if (_keyRingsListScrollView._selectedList.Count > 0)
            {
                foreach (var keyRingObj in _keyRingsListScrollView.keyRingsItemList)
                {
                    // Shades every 12201 ring except the first selected id, so a 12201 ring that
                    // was picked first stays unshaded.
                    if(keyRingObj._keyRingVO.id != _keyRingsListScrollView._selectedList.First() && keyRingObj._keyRingVO.key_ring_code == 12201)
                    {
                        keyRingObj.SetShadow(true);
                    }
                }
            }
        }

        public void OnClickKeyRingsListItem(KeyRingsListItem keyRingsListItem)
        {
            if (_keyRingsListScrollView._selectedList.Contains(keyRingsListItem._keyRingVO.id))
            {
                _keyRingsListScrollView._selectedList.Remove(keyRingsListItem._keyRingVO.id);

                // After a removal, the list stays fully shaded if the remaining picks still hit
                // the limit; otherwise the remove state is applied.
                if(IsEnhancementLimit())
                {
                    _keyRingsListScrollView.SetCursors(KeyRingsListScrollView.ShadowState.set);
                }
                else
                {
                    _keyRingsListScrollView.SetCursors(KeyRingsListScrollView.ShadowState.remove);
                }
            }
            else if (_keyRingsListScrollView._selectedList.Count < ProduceMaterialScreen.MATERIAL_MAX_NUM && !IsEnhancementLimit())
            {
                // A 12201 ring may only be added as the first pick. Once one is picked,
                // IsEnhancementLimit returns true and blocks further additions.
                if (_keyRingsListScrollView._selectedList.Count > 0 && keyRingsListItem._keyRingVO.key_ring_code == 12201)
                    return;

                _keyRingsListScrollView._selectedList.Add(keyRingsListItem._keyRingVO.id);

                if (_keyRingsListScrollView._selectedList.Count == ProduceMaterialScreen.MATERIAL_MAX_NUM || IsEnhancementLimit())
                {
                    _keyRingsListScrollView.SetCursors(KeyRingsListScrollView.ShadowState.set);
                }
                else
                {
                    _keyRingsListScrollView.SetCursors(KeyRingsListScrollView.ShadowState.none);
                }
            }

            if(_keyRingsListScrollView._selectedList.Count > 0)
            {
                foreach(var keyRingObj in _keyRingsListScrollView.keyRingsItemList)
                {
                    if(keyRingObj._keyRingVO.id != _keyRingsListScrollView._selectedList.First() && keyRingObj._keyRingVO.key_ring_code == 12201)
                    {
                        keyRingObj.SetShadow(true);
                    }
                }
            }
            
        }

        /// <summary>
        /// Returns true when any picked ring has code 12201. It also returns true when the base
        /// ring's progress plus the picked material exp reaches a level whose requirement is 0.
        /// Each material adds its exp plus 1. Example: the next level needs 100 and 40 remain, so
        /// 60 is earned; one material with exp 49 gives 110. Level 5 costs 100, leaving 10. If
        /// level 6's requirement is 0, the loop breaks and the result is true; if it is 120, the
        /// total drops below 0 and the result is false.
        /// </summary>
        private bool IsEnhancementLimit()
        {
            foreach(var id in _keyRingsListScrollView._selectedList)
            {
                var keyRingVO = App.core.playerVO.keyRings.Find(a => a.id == id);

                if(keyRingVO.key_ring_code == 12201)
                {
                    return true;
                }
            }

            // This is the exp already earned inside the current level: the requirement for the
            // next level minus what remains.
            var nextExp = _baseKeyRingVO.GetNextExp(-1, -1, -1, -1) - _baseKeyRingVO.GetRemainingEXP(-1, -1, -1, -1, -1);

            var totalExp = nextExp;

            foreach (var id in _keyRingsListScrollView._selectedList)
            {
                var selectedKeyRing = App.core.playerVO.keyRings.Find(a => a.id == id);

                totalExp += selectedKeyRing.exp + 1;
            }

            var level = _baseKeyRingVO.level;

            int nextLevelExp;

            do{
                nextLevelExp = _baseKeyRingVO.GetNextExp(level, -1, -1, -1);

                if(nextLevelExp == 0)
                    break;

                totalExp -= nextLevelExp;
                level++;
            }while(totalExp >= 0);

            // The result is true only if the loop stopped on a zero requirement rather than on
            // running out of exp.
            return nextLevelExp == 0;
        }

        public void OnClickDecideButton()
        {
            // Pushes the full selection to the material screen before leaving through
            // onReturnClick.
            _materialScreen.SetData(_keyRingsListScrollView.FindAllSelectedKeyRings());

            onReturnClick();
        }

        /// <summary>
        /// Switches the screen to its empty state by hiding one group of objects and showing the
        /// other.
        /// </summary>
        private void Nothing()
        {
            foreach (var display in _whenNothingInActiveList)
            {
                display.SetActive(false);
            }

            foreach (var display in _whenNothingActiveList)
            {
                display.SetActive(true);
            }
        }
    }
}
