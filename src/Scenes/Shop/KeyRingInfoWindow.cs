/*
 * Shows the details of a key ring item. Initialize looks up the key ring master by the item's
 * kind_code and gives that one master to the preview builder, the equipment and max level texts,
 * and the ability module. The close button plays the close animation, and Dispose destroys the
 * window.
 */
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using Scenes.Shared;
using UnityEngine;
using UnityEngine.UI;
using Scenes.UnitMenu;

namespace Scenes.Shop
{
    public class KeyRingInfoWindow : WindowBase
    {
        [SerializeField] Text _itemName;

        [SerializeField] Text _equipment;

        [SerializeField] Text _maxLevel;
        

        [SerializeField] CreateKeyRing _createkeyRing;
        [SerializeField] KeyRingAbilityModule _keyRingAbilityModule;

        public void Initialize(ItemMasterVO itemMasterVO)
        {
            _itemName.text = itemMasterVO.name;
            var master = App.core.keyRingMasterDic[itemMasterVO.kind_code];
            _createkeyRing.CreateKeyRingItem(master);
            _equipment.text = master.equipmentRequired;
            _maxLevel.text = master.max_level.ToString();
            _keyRingAbilityModule.SetAbility(master);
        }

        public void OnClickCloseButton()
        {
            AnimationClose();
        }

        protected override void Dispose()
        {
            base.Dispose();
            Destroy(gameObject);
        }
    }

}
