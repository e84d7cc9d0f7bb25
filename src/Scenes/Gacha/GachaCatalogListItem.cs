/*
 * Fills one gacha catalog row from a prize master: its odds, name, icon, and which of three detail
 * buttons is visible. The owning window passes callbacks, and each row button invokes its stored
 * callback if one is present. Child objects are found by name on first use and then cached.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Jalriren.Core;
using Jalriren.VO;
using Scenes.Shared;
using UniLinq;

namespace Scenes.Gacha
{
    public class GachaCatalogListItem : MonoBehaviour
    {
        private GameObject _unitFaceIconGO;
        /// <summary>
        /// Each accessor searches the children by name and caches the result; while the cache is
        /// still null, every access searches again.
        /// </summary>
        private GameObject unitFaceIconGO { get { return _unitFaceIconGO == null ? _unitFaceIconGO = gameObject.FindDeep("UnitFaceIcon") : _unitFaceIconGO; } }

        private GameObject _itemIconGO;
        private GameObject itemIconGO { get { return _itemIconGO == null ? _itemIconGO = gameObject.FindDeep("ItemIcon") : _itemIconGO; } }

        private GameObject _nameGO;
        private GameObject nameGO { get { return _nameGO == null ? _nameGO = gameObject.FindDeep("Name") : _nameGO; } }

        private GameObject _valueGO;
        private GameObject valueGO { get { return _valueGO == null ? _valueGO = gameObject.FindDeep("Value") : _valueGO; } }

        private GameObject _detailButtonGO;
        private GameObject detailButtonGO { get { return _detailButtonGO == null ? _detailButtonGO = gameObject.FindDeep("DetailButton") : _detailButtonGO; } }

        private GameObject _avatarDetailButtonGO;
        private GameObject avatarDetailButtonGO { get { return _avatarDetailButtonGO == null ? _avatarDetailButtonGO = gameObject.FindDeep("AvatarDetailButton") : _avatarDetailButtonGO; } }

        private GameObject _keyRingDetailButtonGO;
        private GameObject keyRingDetailButtonGO { get { return _keyRingDetailButtonGO == null ? _keyRingDetailButtonGO = gameObject.FindDeep("KeyRingDetailButton") : _keyRingDetailButtonGO; } }

        System.Action _onClickDetailButton;
        System.Action _onClickAvatarDetailButton;
        System.Action _onClickKeyRingDetailButton;

        /// <summary>
        /// Call after instantiation. dispProbability false hides the percentage, and a non-null
        /// avatar callback both colours a shikihime's name yellow and shows the avatar button.
        /// </summary>
        public void Initialize(GachaItemMasterVO vo, int total_weight, bool dispProbability = true, System.Action onClickDetailButton = null, System.Action onClickAvatarDetailButton = null, System.Action onClickKeyRingDetailButton = null)
        {
            var nameTextComponent = nameGO.GetComponent<Text>();
            if (dispProbability)
            {
                valueGO.SetActive(true);
                // The custom format 0.000% multiplies by 100 and keeps three decimals; for
                // example, weight 3 of total 1000 shows 0.300%.
                valueGO.GetComponent<Text>().text = ((float)vo.weight / (float)total_weight).ToString("0.000%");
            }
            else
            {
                valueGO.SetActiveEx(false);
            }

            _onClickDetailButton = onClickDetailButton;
            _onClickAvatarDetailButton = onClickAvatarDetailButton;
            _onClickKeyRingDetailButton = onClickKeyRingDetailButton;
           
// Branches on kind only, so a key ring ticket whose kind is not KEYRING takes the default branch
// and gets neither a key ring button nor a quantity suffix.
switch (vo.item_master.kind)
            {
                case (int)ItemMasterVO.ITEM_KIND.KATAGAMI:
                    nameTextComponent.text = vo.shikihime_master.name;
                    if (onClickAvatarDetailButton != null)
                    {
                        nameTextComponent.color = Color.yellow;
                    }

                    // Takes the first job for this shikihime regardless of rarity, and First
                    // throws if none exists.
                    JobMasterVO jobMasterVO = App.core.jobMasters.Where(a => a.Value.shikihime_code == vo.shikihime_master.code).First().Value;

                    if (unitFaceIconGO != null)
                    {
                        unitFaceIconGO.SetActive(true);
                        // A new UnitVO is filled from master and job data only to set up the face
                        // icon.
                        UnitVO unitVO = new UnitVO();
                        unitVO.rarity = vo.shikihime_master.first_rarity;
                        unitVO.appearance_code = vo.shikihime_master.appearance_code;
                        unitVO.job_kind = jobMasterVO.kind;
                        unitVO.attribute_kind = jobMasterVO.attribute_kind;
                        var UnitFaceIconComponent = unitFaceIconGO.GetComponent<UnitFaceIcon>();
                        UnitFaceIconComponent.Initialize(unitVO);
                        // A nonzero avatar code swaps the face for that avatar after the normal
                        // icon setup.
                        if (vo.avatar_code != 0)
                        {
                            UnitFaceIconComponent.SetUnitFaceIcon(MasterVO.Instance.AvatarMasterDic[vo.avatar_code]);
                        }
                    }
                    detailButtonGO.SetActive(true);
                    avatarDetailButtonGO.SetActive(_onClickAvatarDetailButton != null);
                    keyRingDetailButtonGO.SetActive(false);
                    break;
                case (int)ItemMasterVO.ITEM_KIND.KEYRING:
                    nameTextComponent.text = vo.item_master.name;
                    if (itemIconGO != null)
                    {
                        itemIconGO.SetActive(true);
                        itemIconGO.GetComponent<ItemIcon>().Initialize(vo.item_master);
                    }
                    detailButtonGO.SetActive(false);
                    avatarDetailButtonGO.SetActive(false);
                    keyRingDetailButtonGO.SetActive(_onClickKeyRingDetailButton != null);
                    break;
                default:
                    nameTextComponent.text = vo.item_master.name;
                    // Plain items get a quantity suffix, for example the name followed by ×5 for
                    // quantity 5; garden objects and key ring tickets do not.
                    if (vo.item_master.kind != (int)ItemMasterVO.ITEM_KIND.GARDEN_OBJECT && !vo.item_master.is_key_ring_ticket)
                    {
                        nameTextComponent.text = nameTextComponent.text + " ×" + vo.quantity;
                    }

                    if (itemIconGO != null)
                    {
                        itemIconGO.SetActive(true);
                        itemIconGO.GetComponent<ItemIcon>().Initialize(vo.item_master);
                    }
                    detailButtonGO.SetActive(false);
                    avatarDetailButtonGO.SetActive(false);
                    keyRingDetailButtonGO.SetActive(false);
                    break;
            }
        }

        /// <summary>
        /// Each handler does nothing when no callback was given.
        /// </summary>
        public void OnClickDetailButton()
        {
            if(_onClickDetailButton != null) _onClickDetailButton();
        }
        public void OnClickAvatarDetailButton()
        {
            if (_onClickAvatarDetailButton != null) _onClickAvatarDetailButton();
        }
        public void OnClickKeyRingDetailButton()
        {
            if (_onClickKeyRingDetailButton != null) _onClickKeyRingDetailButton();
        }
    }
}
