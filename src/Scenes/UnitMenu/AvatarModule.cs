/*
 * Avatar panel for one unit: lists its normal look plus the outfits for the unit's shikihime_code,
 * tracks the selected outfit by appearance code, and drives the equip, bonus and detail buttons.
 * Initialize stores the unit and callback, builds the list and shows the equipped outfit's name.
 * Clicking a list entry changes the selection, moves the cursor and calls SetData, which refreshes
 * the name and runs SetButtonGroup. The button handlers call the avatar proxy or open
 * AddAvatarBonusWindow or AvatarStatusDetailWindow, and the stored callback tells the owner when
 * equipment or bonus data changed.
 */
using Jalriren.Core;
using Jalriren.SwfMovieClip;
using Jalriren.UI;
using Jalriren.VO;
using Scenes.Shared;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Jalriren.SceneController;
using UnityEngine.EventSystems;
using UniLinq;

namespace Scenes.UnitMenu
{
    public class AvatarModule : MonoBehaviour
    {
        [SerializeField]
        private GameObject _avatarListItemPrefab;
        [SerializeField]
        private Transform _cursor;
        [SerializeField]
        private Transform _content;
        [SerializeField]
        private Text _avatarNameText;
        [SerializeField]
        private ShadingButton _statusDetailButton;
        [SerializeField]
        private ShadingButton _addBonusButton;
        [SerializeField]
        private ShadingButton _equipButton;
        [SerializeField]
        private GameObject _statusDetailWindowPrefab;
        [SerializeField]
        private GameObject _addBonusWindowPrefab;

        /// <summary>
        /// Every built entry, the normal one first, used to find an entry again by appearance code.
        /// </summary>
        private List<AvatarListItem> _avatarListItemList = new List<AvatarListItem>();
        private UnitVO _unitVO;
        private Action _callback;
        /// <summary>
        /// 0 means the normal look; otherwise it holds the appearance code of the selected outfit.
        /// </summary>
        private int _selectedAppearanceCode;

        /// <summary>
        /// call only when initialize
        /// </summary>
        /// <param name="unitVO"></param>
        /// <param name="callback"></param>
        public void Initialize(UnitVO unitVO, Action callback)
        {
            _callback = callback;
            _unitVO = unitVO;
            // Starts on the equipped outfit's appearance code, or 0 when no avatar is equipped.
            _selectedAppearanceCode = unitVO.avatar_id != 0 ? unitVO.appearance_code : 0;
            CreateAvatarList();

            if (unitVO.avatar_id == 0)
            {
                SetData(0);
            }
            else
            {
                SetData(App.core.playerVO.avatars.Find(a => a.id == unitVO.avatar_id).master.code);
            }
        }

        public void CreateAvatarList()
        {
            // The cursor is moved out from under the entries first, so destroying them does not
            // destroy it too.
            _cursor.SetParent(_content.parent, false);
            _avatarListItemList.Clear();

            // 既に生成済みのリストを削除
            foreach (Transform tr in _content)
            {
                // Destroy is deferred to the end of the frame, so old entries remain children
                // until then.
                Destroy(tr.gameObject);
            }

            // 通常衣装リスト作成
            AvatarListItem normalAvatarListItem = Instantiate(_avatarListItemPrefab).GetComponent<AvatarListItem>();
            normalAvatarListItem.transform.SetParent(_content, false);
            normalAvatarListItem.SetData(_unitVO, () =>
            {
                // Clicking the entry that is already selected does nothing.
                if (_selectedAppearanceCode == 0)
                {
                    return;
                }
                else
                {
                    _selectedAppearanceCode = 0;
                    SetCursor(normalAvatarListItem.transform);
                    SetData(0);
                }
            });
            _avatarListItemList.Add(normalAvatarListItem);
            // The cursor starts on the normal entry and moves in the loop below if an equipped
            // outfit is found.
            SetCursor(normalAvatarListItem.transform);

            var appearanceCodes = App.core.playerVO.avatars.Select(a => a.master.appearance_code).ToList();
            var codes = App.core.playerVO.avatars.Select(a => a.master.code).ToList();
            // Keeps this shikihime's outfits that the player owns, plus level 1 outfits of
            // appearances the player owns nothing of, sorted by code. For example, if the player
            // owns code 12 with appearance 5, master 11 (level 1, appearance 5) is dropped, 12 is
            // kept, and 21 (level 1, appearance 6) is kept.
            var avatarMasterVOs = MasterVO.Instance.AvatarMasterDic.Values.Where(a =>
                a.shikihime_code == _unitVO.shikihime_code && (codes.Contains(a.code) || a.level == 1 && !appearanceCodes.Contains(a.appearance_code))).ToList().OrderBy(a =>
            a.code);
            AvatarMasterVO avatarMasterVO = null;

            if (_unitVO.avatar_id != 0)
            {
                avatarMasterVO = App.core.playerVO.avatars.Find(a => a.id == _unitVO.avatar_id).master;
            }

            foreach (var vo in avatarMasterVOs)
            {
                AvatarListItem avatarListItem = Instantiate(_avatarListItemPrefab).GetComponent<AvatarListItem>();
                avatarListItem.transform.SetParent(_content, false);
                // The equipped outfit's entry gets the cursor, matched by appearance code.
                if (avatarMasterVO != null && vo.appearance_code == avatarMasterVO.appearance_code)
                {
                    SetCursor(avatarListItem.transform);
                }

                avatarListItem.SetData(vo, () =>
                {
                    if (_selectedAppearanceCode == vo.appearance_code)
                    {
                        return;
                    }
                    else
                    {
                        _selectedAppearanceCode = vo.appearance_code;
                        SetCursor(avatarListItem.transform);
                        SetData(vo.code);
                    }
                });
                _avatarListItemList.Add(avatarListItem);
            }
        }

        /// <summary>
        /// Takes a master avatar code, not an appearance code; 0 shows the normal-look label.
        /// </summary>
        public void SetData(int avatarCode)
        {
            if (avatarCode == 0)
            {
                // 通常衣装用
                _avatarNameText.text = "通常衣装";
            }
            else
            {
                // The dictionary indexer throws if the code is missing.
                AvatarMasterVO avatarMasterVO = MasterVO.Instance.AvatarMasterDic[avatarCode];
                _avatarNameText.text = avatarMasterVO.name;
            }

            SetButtonGroup();
        }

        public void SetCursor(Transform tr)
        {
            _cursor.SetParent(tr, false);
            _cursor.GetRectTransform().anchoredPosition = Vector3.zero;
            // Puts the cursor just before the entry's last original child. With 3 children plus
            // the cursor, childCount is 4, so the cursor lands at index 2, behind the former last
            // child.
            _cursor.SetSiblingIndex(tr.childCount - 2);
        }

        public void SetButtonGroup()
        {
            // Owned avatar for the selected appearance, or null when the selection is the normal
            // look or unowned.
            AvatarVO avatarVO = App.core.playerVO.avatars.Find(a => a.master.appearance_code == _selectedAppearanceCode);

            if (_selectedAppearanceCode == 0 || avatarVO == null)
            {
                _addBonusButton.interactable = false;
            }
            else
            {
                _addBonusButton.interactable = true;
            }
            if (_selectedAppearanceCode == 0)
            {
                _statusDetailButton.interactable = false;
            }
            else
            {
                _statusDetailButton.interactable = true;
            }
            if (_selectedAppearanceCode == 0)
            {
                // On the normal look, equipping means removing the current avatar, so the button
                // is enabled only while one is equipped.
                _equipButton.interactable = _unitVO.avatar_id != 0
                            ? true
                            : false;
            }
            else
            {
                var equippedAvatarVO = App.core.playerVO.avatars.FirstOrDefault(a => a.id == _unitVO.avatar_id);
                // -1 is used when nothing is equipped.
                var equippedAvatarAppearanceCode =
                    equippedAvatarVO == null
                    ? -1
                    : equippedAvatarVO.appearance_code;
                // Enabled only for an owned outfit that differs from the equipped one.
                _equipButton.interactable = avatarVO != null && equippedAvatarAppearanceCode != _selectedAppearanceCode
                            ? true
                            : false;
            }
        }

        public void OnClickEquipButton()
        {
            if (_selectedAppearanceCode == 0)
            {
                App.proxy.avatarProxy.ResetAvatar(_unitVO.id, () =>
                {
                    // If this unit's shikihime is the favorite, the favorite is updated with the
                    // unit's appearance code, and the callback fires after that.
                    if (_unitVO.shikihime_code == App.core.playerVO.favoriteShikihimeMasterVO.code)
                        App.proxy.playerProxy.UpdateFavoriteUnit(_unitVO.appearance_code, () =>
                        {
                            if (_callback != null) _callback();
                        });
                    else if (_callback != null) _callback();
                    // Runs right after the reset returns, without waiting for the favorite update.
                    SetButtonGroup();
                });
            }
            else
            {
                var avatarVO = App.core.playerVO.avatars.Find(a => a.master.appearance_code == _selectedAppearanceCode);
                if (avatarVO == null)
                {
                    return;
                }

                // Uses the id of the owned avatar found by the selected appearance code.
                App.proxy.avatarProxy.SetAvatar(_unitVO.id, avatarVO.id, () =>
                {
                    if (_unitVO.shikihime_code == App.core.playerVO.favoriteShikihimeMasterVO.code)
                        App.proxy.playerProxy.UpdateFavoriteUnit(_unitVO.appearance_code, () =>
                        {
                            if (_callback != null) _callback();
                        });
                    else if (_callback != null) _callback();
                    SetButtonGroup();
                });
            }
        }

        public void OnClickAddBonusButton()
        {
            if (_selectedAppearanceCode == 0)
            {
                return;
            }

            AvatarVO avatarVO = App.core.playerVO.avatars.Find(a => a.master.appearance_code == _selectedAppearanceCode);
            if (avatarVO == null)
            {
                return;
            }

            // The window calls AddBonusCallback with the updated avatar after the player confirms.
            var window = Instantiate(_addBonusWindowPrefab).GetComponent<AddAvatarBonusWindow>();
            window.Initialize(avatarVO, AddBonusCallback);
            WindowManager.OpenWithModal(window);
        }

        public void AddBonusCallback(AvatarVO newAvatarVO)
        {
            // Refreshes the name and buttons, then the badges of the matching list entry, found
            // through the master's appearance code.
            SetData(newAvatarVO.avatar_code);
            var vo = MasterVO.Instance.AvatarMasterDic[newAvatarVO.avatar_code];
            var listItem = _avatarListItemList.FirstOrDefault(l => l.avatarAppearanceCode == vo.appearance_code);
            listItem.UpdateData();
            if (_callback != null) _callback();
        }

        public void OnClickStatusDetailButton()
        {
            if (_selectedAppearanceCode == 0)
            {
                return;
            }

            AvatarVO avatarVO = App.core.playerVO.avatars.Find(a => a.master.appearance_code == _selectedAppearanceCode);
            // Unowned outfits fall back to the first master with the selected appearance code.
            AvatarMasterVO avatarMasterVO = avatarVO == null ? MasterVO.Instance.AvatarMasterVOs.First(vo => vo.appearance_code == _selectedAppearanceCode) : avatarVO.master;
            AvatarStatusDetailWindow window = Instantiate(_statusDetailWindowPrefab).GetComponent<AvatarStatusDetailWindow>();
            WindowManager.OpenWithModal(window);
            // Initialize runs after the window has been opened.
            window.Initialize(avatarMasterVO);
        }
    }
}
