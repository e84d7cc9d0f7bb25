/*
 * Builds a list of ten party slots for a raid and hands the chosen party back to the caller
 * through a callback. The Initialize overloads funnel into one method that stores the raid code,
 * its group code, the boss's barrier attribute and the callback, then fills the list. A slot tap
 * checks whether the party can break the boss's attribute barrier and asks for confirmation if it
 * cannot. The edit and recommend actions change the shared party data in App.core, then rebuild
 * the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalriren.Core;
using Jalriren.Proxy;
using Jalriren.SceneController;
using Jalriren.VO;
using Scenes.WorldMap;
using UnityEngine;

namespace Scenes.Matching
{
    public class RaidPartySelectScreen : ScreenBase
    {
        [SerializeField] private GameObject _partyEditScreenPrefab;
        [SerializeField] private GameObject _partyListItemPrefab;
        [SerializeField] private Transform _partyListParent;

        private Action<PartyVO> _onClickPartyListCallBack;
        private int _raidCode;
        /// <summary>
        /// Used as the party kind when filtering App.core.partyVOs, so the slots shown and edited
        /// belong to the raid's group rather than to the single raid code.
        /// </summary>
        private int _raidGroupCode;
        /// <summary>
        /// Zero or less means the boss has no attribute barrier, and selecting a party then skips
        /// the barrier check.
        /// </summary>
        private int _boss_barrier_attribute;
        private bool _displayAvatarBonus;

        public RaidPartySelectScreen()
        {
        }

        public void Initialize(MatchingVO matchingVO, bool displayAvatarBonus, Action<PartyVO> onClickPartyListCallBack)
        {
            Initialize(matchingVO.raid_code
                , matchingVO.hasBonusDrop()
                , matchingVO.enemyUnitMasterVO, onClickPartyListCallBack);
        }

        public void Initialize(RaidMasterVO raidMasterVO, bool displayAvatarBonus, Action<PartyVO> onClickPartyListCallBack)
        {
            Initialize(raidMasterVO.code, displayAvatarBonus, raidMasterVO.enemyUnitMaster, onClickPartyListCallBack);
        }

        /// <summary>
        /// Every Initialize overload ends here; the raid code must be a key in RaidMasterDic,
        /// because the group code is read from it before the list is built.
        /// </summary>
        public void Initialize(int raidCode, bool displayAvatarBonus, EnemyUnitMasterVO enemyUnitMasterVO, Action<PartyVO> onClickPartyListCallBack)
        {
            _raidCode = raidCode;
            _raidGroupCode = MasterVO.Instance.RaidMasterDic[_raidCode].group_code;
            _boss_barrier_attribute = enemyUnitMasterVO.attribute_barrier_kind;
            _displayAvatarBonus = displayAvatarBonus;
            _onClickPartyListCallBack = onClickPartyListCallBack;
            SetPartiesData();
        }

        public void SetPartiesData()
        {
            ClearList();

            // Rebuilds the list from scratch each time, so it can be called again after the party
            // data in App.core changes.
            var partyVOs = App.core.partyVOs.Where(a => a.kind == _raidGroupCode).OrderBy(vo => vo.index);
            // Slots are fixed at indexes 0 to 9; with parties stored at indexes 0 and 3, slots 1,
            // 2 and 4 to 9 get a blank PartyVO with only its index set.
            for (var i = 0; i < 10; i++)
            {
                var partyVO = partyVOs.FirstOrDefault(a => a.index == i) ?? new PartyVO { index = i };
                CreatePartyListItem(partyVO);
            }
        }

        private void CreatePartyListItem(PartyVO partyVO)
        {
            var partyListItem = Instantiate(_partyListItemPrefab).GetComponent<PartyListItem>();
            partyListItem.Initialize(partyVO
                , OnClickPartyListItem
                , OnClickPartyEditButton
                , displayAvatarBonus : _displayAvatarBonus);
            partyListItem.transform.SetParent(_partyListParent, false);
        }

        private void OnClickPartyListItem(PartyVO partyVO)
        {
            // A blank or empty slot does nothing on tap, so no empty party is ever passed to the
            // callback.
            if (partyVO.partyUnitVOs.Count <= 0)
            {
                return;
            }

            if (_boss_barrier_attribute <= 0)
            {
                setParty(partyVO);
                return;
            }

            // Only when no unit can hit the barrier attribute does the player get a warning
            // dialog, and only its Yes button proceeds to setParty.
            var hasSkill = HasBarrierBraker(partyVO);
            if (hasSkill)
            {
                setParty(partyVO);
                return;
            }

            var sentence =
                "妖の属性障壁に対して有効なスキルを持つ式姫がいません。\n\n※有効な属性の攻撃スキルを使用して属性障壁を破壊しない限りダメージは通りません\n\n\n本当に出撃しますか？";
            var windowParam = YesNoWindow.Build("注意", sentence, () => { setParty(partyVO); });
            WindowManager.OpenWithModal(windowParam);
        }

        /// <summary>
        /// Returns true as soon as any unit's active ability passes checkBarrierBrake.
        /// </summary>
        private bool HasBarrierBraker(PartyVO partyVO)
        {

            foreach (var unitVO in partyVO.unitVOs)
            {
                if (unitVO.active_abilities.Any(checkBarrierBrake))
                {
                    return true;
                }

            }

            return false;
        }

        private bool checkBarrierBrake(ActiveAbilityVO skill)
        {
            // Abilities whose kind is 12 never count, even if their attack attributes include the
            // barrier attribute.
            if (skill.ability_kind == 12) return false;

            if (skill.attack_attrs.Contains(_boss_barrier_attribute))
                return true;

            return false;
        }

        private void setParty(PartyVO partyVO)
        {
            _onClickPartyListCallBack?.Invoke(partyVO);
        }

        private void OnClickPartyEditButton(PartyVO partyVO)
        {
            var partyEditScreen = Instantiate(_partyEditScreenPrefab).GetComponent<PartyEditScreen>();
            // The close callback looks up the screen one step back in ScreenManager's history and
            // expects it to be this select screen, refreshing its slots before reopening it.
            partyEditScreen.Initialize(partyVO.index, _raidGroupCode, null, null, null, () =>
            {
                var screen = ScreenManager.GetPreScreen(1) as RaidPartySelectScreen;
                screen.SetPartiesData();
                ScreenManager.Open(screen, false, true, true, true);
            }, _displayAvatarBonus);
            ScreenManager.Open(partyEditScreen, false, true, true, true);
        }

        public void OnClickRecommendPartyButton()
        {
            var windowParam = YesNoWindow.Build("確認", "おまかせ編成を行うと討伐隊が自動的に編成され、\n元の状態は破棄されます。\n\nおまかせ編成を行ってもよろしいですか？", () => { 

                // The server recommendation only runs once the player confirms, and its result is
                // applied through SetRecommendParty.
                App.proxy.partyProxy.Recommend(_raidGroupCode, _raidCode, partyVOs =>
                {
                    SetRecommendParty(partyVOs);
                });
                });
           
            WindowManager.OpenWithModal(windowParam);
        }

        public void SetRecommendParty(List<PartyVO> partyVOs)
        {
            // First, each unit placed by the recommendation is removed from any other party in
            // this group whose index is not part of the recommendation, so the same unit does not
            // end up in two parties.
            var recommendIndexes = partyVOs.Select(a => a.index).ToList();
            partyVOs.SelectMany(partyVO => partyVO.partyUnitVOs).ForEach(partyUnitVO =>
            {
                var basisPartyVO = App.core.partyVOs.Where(a => a.kind == _raidGroupCode && !recommendIndexes.Contains(a.index) && a.unitIds.Contains(partyUnitVO.unit_id)).FirstOrDefault();
                if (basisPartyVO != null)
                {
                    var index = basisPartyVO.partyUnitVOs.FindIndex(a => a.unit_id == partyUnitVO.unit_id);
                    basisPartyVO.RemoveUnitVO(basisPartyVO.partyUnitVOs[index].unitVO);
                    // A party left with no units after the removal is taken out of
                    // App.core.selectedPartyVOs.
                    if (basisPartyVO.partyUnitVOs.Count == 0)//編成できる式姫がいない討伐隊は削除する
                    {
                        App.core.selectedPartyVOs.Remove(basisPartyVO);
                    }
                }
            });
            foreach (var partyVO in partyVOs)
            {
                // Recommended parties replace the units of an existing party at the same index, or
                // are cloned into App.core.partyVOs when that index has no party yet.
                var isExist = App.core.partyVOs.Where(a => a.kind == _raidGroupCode).Where(a => a.index == partyVO.index).FirstOrDefault();
                if (isExist != null)
                {
                    isExist.UpdatePartyUnitVOs(partyVO.partyUnitVOs);
                }
                else
                {
                    var copiedPartyVO = partyVO.Clone();
                    App.core.partyVOs.Add(copiedPartyVO);
                }
            }
            SetPartiesData();
        }

        private void ClearList()
        {
            // Destroy is deferred by Unity until the end of the frame, so destroying children
            // while iterating the parent's transforms does not disturb the loop.
            foreach (Transform n in _partyListParent)
            {
                Destroy(n.gameObject);
            }
        }
    }
}
