/*
 * Shows the skills a unit can equip, lets the player pick up to a fixed number of them, and saves
 * the choice. Initialize gathers candidates from the unit's job, from the player's avatars sharing
 * its shikihime_code, and from key rings attached to the unit. It creates one list item per
 * candidate and pre-marks those already equipped. Clicks toggle entries in a shared selection list
 * that drives the slot icons. Saving goes through the avatar proxy, which either hands back the
 * unit and returns or resets the selection on error. Awake and OnDestroy show and hide a modal and
 * flip the overlay's key-ring flag as a pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.SceneController
{
    public class SkillSelectScreen : ScreenBase
    {
        /// <summary>
        /// Scripts of every created list item, kept so the failure path in OnClickDecideButton can
        /// clear each item's cursor.
        /// </summary>
        List<SelectableSkillListItem> _selectableSkillListItem = new List<SelectableSkillListItem>();

        [SerializeField]
        GameObject _skillListItemPrefab;
        [SerializeField]
        Transform _content;

        [SerializeField]
        Text _titleText;
        [SerializeField]
        Text _descriptionText;
        [SerializeField]
        ScrollRect _descriptionScroll;

        [SerializeField]
        Scenes.UnitMenu.SkillDetailIcon _clickedSkill;
        [SerializeField]
        List<Scenes.UnitMenu.SkillDetailIcon> _selectedSkillList;

        /// <summary>
        /// Candidate skills in list order: job skills, then avatar skills, then key-ring skills. A
        /// code granted by two sources appears twice.
        /// </summary>
        List<ActiveAbilityMasterVO> _skillVOs = new List<ActiveAbilityMasterVO>();
        /// <summary>
        /// Chosen skills in choice order; slot i of _selectedSkillList shows entry i, and
        /// membership is tested by code, not by reference.
        /// </summary>
        List<ActiveAbilityMasterVO> _selectedSkillVOs = new List<ActiveAbilityMasterVO>();

        UnitVO _unitVO;
        Action<UnitVO> _callback;

        Transform _modal;

        MainOverlayController _mainOverlayController;

        /// <summary>
        /// Flags the overlay as outside the key ring screen and shows the "Image" child of
        /// KeyRingEquipScreenModal when the scene has one; OnDestroy undoes both.
        /// </summary>
        void Awake()
        {
            _mainOverlayController = SceneLoader.Instance.mainOverlay;
            _mainOverlayController.InKeyRingScreen(false);

            var keyRingEquipScreenModal = GameObject.Find("KeyRingEquipScreenModal");
            if (keyRingEquipScreenModal != null)
            {
                _modal = keyRingEquipScreenModal.transform.Find("Image");
            }

            if (_modal != null)
            {
                _modal.gameObject.SetActive(true);
            }
        }

        public void Initialize(UnitVO unitVO, Action<UnitVO> callback)
        {
            _callback = callback;
            _unitVO = unitVO;

            // New lists on each call, so calling Initialize again does not keep an earlier
            // selection.
            _selectedSkillVOs = new List<ActiveAbilityMasterVO>();
            _skillVOs = new List<ActiveAbilityMasterVO>();

            foreach(var skill in unitVO.active_abilities)
            {
                _selectedSkillVOs.Add(skill.master);
            }

            var jobMaster = App.core.jobMasters[unitVO.job_code];

            foreach(var skillCode in jobMaster.active_ability_codes)
            {
                _skillVOs.Add(MasterVO.Instance.ActiveAbilityMasterDic[skillCode]);
            }

            // Each owned avatar with the unit's shikihime_code adds its single active ability.
            var avatars = App.core.playerVO.avatars.FindAll((a) =>
            {
                return a.master.shikihime_code == unitVO.shikihime_code;
            }
            );

            foreach (var avatar in avatars)
            {
                _skillVOs.Add(MasterVO.Instance.ActiveAbilityMasterDic[avatar.master.active_ability_code]);
            }

            var keyRings = App.core.playerVO.keyRings.FindAll((x) =>
            {
                return x.unit_id == _unitVO.id;
            });

            foreach (var keyRing in keyRings)
            {
                // Key-ring codes missing from the master dictionary are skipped, while the job and
                // avatar lookups above index directly and throw KeyNotFoundException on an unknown
                // code.
                if (!MasterVO.Instance.ActiveAbilityMasterDic.Keys.Contains(keyRing.active_ability_code))
                    continue;

                var activeAbilityVO = MasterVO.Instance.ActiveAbilityMasterDic[keyRing.active_ability_code];

                _skillVOs.Add(activeAbilityVO);
            }

            // Unity's Destroy takes effect at the end of the frame, so the old children go away
            // while the new items are being appended.
            foreach (Transform item in _content) Destroy(item.gameObject);

            foreach (var vo in _skillVOs)
            {
                CreateSkillListItem(vo);
            }

            // The details panel opens on the first equipped skill.
            SetClickedSkillData(_selectedSkillVOs[0]);

            SetSelectedSkillLists();

        }

        void CreateSkillListItem(ActiveAbilityMasterVO vo)
        {
            var skillListItem = Instantiate(_skillListItemPrefab);
            skillListItem.SetActive(true);
            skillListItem.transform.SetParent(_content, false);

            var skillListItemScript = skillListItem.GetComponent<SelectableSkillListItem>();

            _selectableSkillListItem.Add(skillListItemScript);

            // The lambda captures vo so each item reports its own skill, and the third argument
            // pre-marks items whose code is already equipped.
            skillListItemScript.SetData(
                vo,
                () => OnClickSkillIcon(vo),
                _selectedSkillVOs.Find((a) => a.code == vo.code) != null
            );
        }

        /// <summary>
        /// Toggles vo in the selection and returns whether it is now selected; the details panel
        /// updates first, even when the click is refused. With a limit of 3 and A, B, C chosen,
        /// clicking D changes nothing and returns false, while clicking B removes it, returns
        /// false, and the slots show A, C, empty.
        /// </summary>
        bool OnClickSkillIcon(ActiveAbilityMasterVO vo)
        {
            _clickedSkill.SetData(vo);
            SetDesctiption(vo);

            var tmpVO = _selectedSkillVOs.Find((a) => a.code == vo.code);
            bool isSelected = tmpVO != null;

            if (isSelected)
            {
                _selectedSkillVOs.Remove(tmpVO);
            }
            else
            {
                //新装備が空いていない場合はボタンを押下しない
                if (_selectedSkillVOs.Count >= App.core.gameInfoVO.max_active_ability_count)
                    return false;

                _selectedSkillVOs.Add(vo);
            }

            SetSelectedSkillLists();

            return !isSelected;
        }

        void SetClickedSkillData(ActiveAbilityMasterVO vo)
        {
            SetDesctiption(vo);   

            _clickedSkill.SetData(vo);
        }

        /// <summary>
        /// Fills slots 0 to max-1 from the selection and clears the rest, so _selectedSkillList
        /// needs at least max_active_ability_count entries or the index throws.
        /// </summary>
        void SetSelectedSkillLists()
        {
            for (var i = 0; i < App.core.gameInfoVO.max_active_ability_count; i++)
            {
                if (_selectedSkillVOs.Count > i)
                {
                    _selectedSkillList[i].SetData(_selectedSkillVOs[i]);
                }
                else
                {
                    _selectedSkillList[i].Clear();
                }
            }
        }

        /// <summary>
        /// Saves only when exactly the limit is chosen; any other count opens a notice stating the
        /// required number.
        /// </summary>
        public void OnClickDecideButton()
        {
            //セットするスキルの数が上限ではない場合は実行しない
            if (_selectedSkillVOs.Count != App.core.gameInfoVO.max_active_ability_count)
            {
                //未選択の場合はモーダルを表示する

                var window = ConfirmWindow.Build(
                    "確認", 
                    "セットするスキルを" + App.core.gameInfoVO.max_active_ability_count + "つ選択してください",
                    null, 
                    closeButtonText: "閉じる");

                WindowManager.OpenWithModal(window);

                return;
            }

            // Codes are sent in selection order, which is also the order the slots show.
            var active_ability_codes = _selectedSkillVOs.Select(a => a.code).ToList();

            App.proxy.avatarProxy.SetAbilities(_unitVO.id, active_ability_codes, ()=>{

                if (_callback != null)
                {
                    // The callback receives the entry for this id from App.core.unitVOs, not the
                    // _unitVO that Initialize received.
                    var unitVO = App.core.unitVOs.Find((a)=>
                    {
                        return a.id == _unitVO.id;
                    });

                    _callback(unitVO);
                }
                onReturnClick();

            }, (error)=>{
                
                var window = ConfirmWindow.Build(
                    "確認",
                    "スキルのセットに失敗しました。",
                    null,
                    closeButtonText: "閉じる");

                WindowManager.OpenWithModal(window);

                // On failure every item's cursor is cleared and the selection is emptied, so the
                // player has to pick every skill again.
                foreach(var item in _selectableSkillListItem)
                {
                    item.ClearCursor();
                }

                 _selectedSkillVOs.Clear();

                SetSelectedSkillLists();

            });
        }

        /// <summary>
        /// The title reads "name Lv.level". The scroll resets to the top (normalized 1), and the
        /// text height is set to flexibleHeight before the new text is assigned.
        /// </summary>
        public void SetDesctiption(ActiveAbilityMasterVO vo)
        {
            _titleText.text = vo.name + " Lv." + vo.level.ToString();
            _descriptionScroll.verticalNormalizedPosition = 1f;
            _descriptionText.GetRectTransform().sizeDelta = new Vector2(_descriptionText.GetRectTransform().sizeDelta.x, _descriptionText.flexibleHeight);
            _descriptionText.text = vo.description;
        }

        /// <summary>
        /// Pairs with Awake: restores the overlay's key-ring flag and hides the modal image.
        /// </summary>
        void OnDestroy()
        {
            if (_mainOverlayController != null)
            {
                _mainOverlayController.InKeyRingScreen(true);
            }

            if (_modal != null)
            {
                _modal.gameObject.SetActive(false);
            }
        }
    }
}
