/*
 * Shows the result of an upgrade: an icon of the key ring as it was, an icon of it as it is now,
 * and a one-line list of the passive abilities it gained. Initialize takes the earlier snapshot
 * and reads the current state back from the player's key ring list by id. It then diffs the two
 * ability lists before building the text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Scenes.Shared;
using Scenes.UnitMenu;
using Jalriren.VO;
using Jalriren.Core;

namespace Jalriren.SceneController
{
    public class ProduceResultWindow : WindowBase
    {
        [SerializeField]
        private Text _abilityText;

        [SerializeField]
        private CreateKeyRing _beforeKeyRingItem;

        [SerializeField]
        private CreateKeyRing _afterKeyRingItem;

        [SerializeField]
        private KeyRingAbilityModule _keyRingAbilityModule;

        public void Initialize(KeyRingVO beforeKeyRing)
        {
            // The argument is the pre-upgrade snapshot, so the player list must already hold the
            // updated ring with the same id when this runs.
            var afterKeyRingVO = App.core.playerVO.keyRings.Find(x => x.id == beforeKeyRing.id);

            _beforeKeyRingItem.CreateKeyRingItem(beforeKeyRing);
            _afterKeyRingItem.CreateKeyRingItem(afterKeyRingVO);

            // Takes a multiset difference. Each code in the old list removes one matching
            // occurrence from a copy of the new list. For example, old [3,5] and new [3,5,5,8]
            // leave [5,8], and an old code missing from the new list is ignored.
            var afterAbilityCodeList = new List<int>(afterKeyRingVO.passiveAbilityCodes);

            foreach(var passiveAbilityCode in beforeKeyRing.passiveAbilityCodes)
            {
                var index = afterAbilityCodeList.IndexOf(passiveAbilityCode);

                if(index != -1)
                    afterAbilityCodeList.RemoveAt(index);
            }

            var addAbilityMasters = new List<PassiveAbilityMasterVO>();

            foreach(var addAbilityCode in afterAbilityCodeList)
            {
                // Every remaining code must be present in the passive ability master dictionary
                // for the lookup to succeed.
                addAbilityMasters.Add(MasterVO.Instance.PassiveAbilityMasterDic[addAbilityCode]);
            }

            _abilityText.text = _keyRingAbilityModule.CreateOneLineAbilityList(addAbilityMasters);
        }

        public void OnClickCloseButton()
        {
            Close();
        }

        protected override void Dispose()
        {
            base.Dispose();

            // Base cleanup runs first, then the whole window object is destroyed.
            Destroy(this.gameObject);
        }
    }
}
