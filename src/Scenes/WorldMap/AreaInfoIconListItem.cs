/*
 * Draws one icon cell in an area info list, showing either an enemy or a drop item depending on
 * which Initialize overload is used. Each overload hides the other kind's icon and rare marker,
 * and clears the selection cursor. Clicking an enemy icon runs the caller's callback and then
 * shows the cursor; the caller hides it again through SelectedCursorActive.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

using Jalriren.VO;
using Jalriren.Core;

namespace Scenes.WorldMap
{
    public class AreaInfoIconListItem : MonoBehaviour
    {
        [SerializeField] private GameObject _itemIconGO;
        [SerializeField] private GameObject _enemyIconGO;
        [SerializeField] private GameObject _selectedCursorGO;
        [SerializeField] private GameObject _itemRareIconGO;
        [SerializeField] private GameObject _enemyRareIconGO;

        public void Initialize(EnemyUnitMasterVO enemyUnitMasterVO, bool isRare, Action onClickCallback)
        {
            _enemyIconGO.GetComponent<Scenes.Shared.EnemyUnitIcon>().Initialize(enemyUnitMasterVO);

            var button = _enemyIconGO.GetComponent<Button>();
            // Each call adds another listener, so initializing the same cell twice runs the
            // callback twice per click.
            button.onClick.AddListener(() => 
            {
                onClickCallback();
                SelectedCursorActive(true);
            });

            _enemyRareIconGO.SetActive(isRare);
            _itemRareIconGO.SetActive(false);

            _itemIconGO.SetActive(false);

            _selectedCursorGO.SetActive(false);
        }

        /// <summary>
        /// Does nothing on an enemy cell, because the enemy overload has deactivated the item icon.
        /// </summary>
        public void SetDropItemNum()
        {
            if(_itemIconGO.activeSelf)
            {
                _itemIconGO.GetComponent<Scenes.Shared.ItemIcon>().SetDropNum();
            }
        }

        public void Initialize(DropItem dropItem, bool isRare)
        {
            // The item overload does not activate the item icon itself; it only hides the enemy
            // icon.
            _itemIconGO.GetComponent<Scenes.Shared.ItemIcon>().Initialize(dropItem, null);

            _itemRareIconGO.SetActive(isRare);
            _enemyRareIconGO.SetActive(false);

            _enemyIconGO.SetActive(false);

            _selectedCursorGO.SetActive(false);
        }

        public void SelectedCursorActive(bool active)
        {
            _selectedCursorGO.SetActive(active);
        }
    }
}
