/*
 * One row of the gacha list. Initialize shows the name, picks the normal or limited background
 * from the remaining days, sets the currency item icon and routes button clicks to the caller's
 * action. For free gachas, Update recomputes the free badge every frame from the player's gacha
 * state, which is looked up by code and cached. Dispose clears both references, which ends the
 * per-frame check.
 */
using Jalriren.Core;
using Jalriren.VO;
using Scenes.Shared;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Gacha
{
    public class GachaListItem : MonoBehaviour
    {
        [SerializeField]
        private GameObject _normalBg;
        [SerializeField]
        private GameObject _limitedBg;

        [SerializeField]
        private Text _nameText;
        [SerializeField]
        private Text _timeText;
        [SerializeField]
        private GameObject _timeGO;
        [SerializeField]
        private GameObject _limitedLabelGO;
        [SerializeField]
        private ItemIcon _itemIcon;
        [SerializeField]
        private GameObject _freeBadgeGO;

        [SerializeField]
        private Button _button;
        private GachaMasterVO _gachaMasterVO;
        private GachaVO _gachaVO;
        private GachaVO gachaVO
        {
            get
            {
                if (_gachaVO == null)
                {
                    // Stays null while the player has no entry for this code, so later reads
                    // repeat the lookup until an entry exists.
                    App.core.playerVO.gachas.TryGetValue(_gachaMasterVO.code, out _gachaVO);
                }
                return _gachaVO;
            }
        }

        public void Initialize(GachaMasterVO master, Action onClick)
        {
            _gachaMasterVO = master;

            _nameText.GetComponent<Text>().text = master.name;

            // Zero or negative remaining days means a permanent gacha; any positive count shows
            // the limited background, label and remaining time.
            if (master.remaining_days <= 0)
            {
                _normalBg.SetActive(true);
            }
            else
            {
                _limitedBg.SetActive(true);
                _timeGO.SetActive(true);
                _limitedLabelGO.SetActive(true);
                _timeText.text = master.RemainingTime();
            }

            var itemMasterVO = App.core.itemMasters[master.currency_item_code];
            _itemIcon.SetItemIcon(itemMasterVO);

            // ボタンのイベントセット
            _button.onClick.AddListener(() =>
            {
                onClick();
            });
        }

        private void Update()
        {
            // Dispose runs before the item is destroyed at the end of the frame.
            if (_gachaMasterVO != null && _gachaMasterVO.isFree)
            {
                UpdateFreeBadge();
            }
        }

        public void UpdateFreeBadge()
        {
            // The badge shows if the player has no record for this gacha, or has used fewer free
            // pulls than allowed and the wait has run out. For example, with a master free_count
            // of 1, a player count of 0 and 0 s remaining, it shows; with a player count of 1 it
            // hides.
            bool isActive = true;

            if (gachaVO == null)
            {
                isActive = true;
            }
            else if (gachaVO.free_count < _gachaMasterVO.free_count)
            {
                isActive = gachaVO.remainingTime.TotalSeconds <= 0;
            }
            else
            {
                isActive = false;
            }

            // Calls SetActive only when the state changes, since this runs every frame.
            if (isActive != _freeBadgeGO.activeSelf)
            {
                _freeBadgeGO.SetActive(isActive);
            }
        }

        public void Dispose()
        {
            // With the master cleared, Update no longer calls UpdateFreeBadge.
            _gachaMasterVO = null;
            _gachaVO = null;
        }
    }
}
