/*
 * Provides a table view of key rings with fixed-size cells, a selection kept as an ordered list of
 * ids, and per-cell cursor and shadow rules. Cells register themselves through
 * AddKeyRingsItemList, which wires their button to the handler stored by Init. SetCursors applies
 * the chosen ShadowState to every registered cell; the ShadowType field set on the component
 * decides how shadows are computed. Lookups of selected rings go to the player's full key ring
 * list rather than the displayed data.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Jalriren.UI;
using UnityEngine.UI;

using Scenes.Shared;
using Jalriren.VO;
using Jalriren.Core;

namespace Scenes.UnitMenu.KeyRingsList
{
    public class KeyRingsListScrollView : TableViewController<KeyRingVO>
    {
        public enum ShadowState
        {
            none,
            remove,
            set
        }

        /// <summary>
        /// Stored by SetCursors so cells refilled later through UpdateContent use the same state.
        /// </summary>
        private ShadowState _shadowState = ShadowState.none;

        public enum ShadowType
        {
            none,
            equip,
            produce,
            material
        }

        [SerializeField]
        private ShadowType _shadowType = ShadowType.none;

        [SerializeField] private RectTransform _content;

        private UnitVO _unitVO;

        private Action<KeyRingsListItem> _onClick;

        [SerializeField] private float _cellWidthAtIndex = 128;
        [SerializeField] private float _cellHeightAtIndex = 128;

        /// <summary>
        /// Order matters: a ring's position plus one is its cursor number, and the first id is what
        /// FindSelectedKeyRing returns.
        /// </summary>
        [HideInInspector]
        public List<int> _selectedList = new List<int>();

        /// <summary>
        /// Every registered cell, whether or not it currently shows a ring.
        /// </summary>
        private List<KeyRingsListItem> _keyRingsItemList = new List<KeyRingsListItem>();
        public List<KeyRingsListItem> keyRingsItemList
        {
            get { return _keyRingsItemList; }
        }


        public void Init(List<KeyRingVO> vos, Action<KeyRingsListItem> onClick = null, bool fixPos = true, List<int> selected = null, ShadowState shadowState = ShadowState.none)
        {
            // The handler and selection are only replaced when given, so later calls without them
            // keep the earlier ones; the given selection list is kept by reference, not copied.
            tableData = vos;

            if (onClick != null)
            {
                _onClick = onClick;
            }
            if(selected != null)
            {
                _selectedList = selected;
            }

            UpdateContents(fixPos);

            //要素が一列の時（要素が始めから全て見える状態) コンテンツサイズの高さを0に
            if (vos.Count <= constraintCount * raneNum)
            {
                _content.sizeDelta = new Vector2(_content.sizeDelta.x, 0);
            }

            SetCursors(shadowState);
        }

        public void SetCursors( ShadowState shadowState = ShadowState.none)
        {
            _shadowState = shadowState;
            foreach (var icon in _keyRingsItemList)
            {
                SetCursor(icon);
            }
        }

        public void SetCursor(KeyRingsListItem icon)
        {
            // Cells without a ring keep their current cursor and shadow.
            if (icon._keyRingVO != null)
            {
                var isActive = _selectedList.Contains(icon._keyRingVO.id);
                icon.SetCursor(isActive,
                               _selectedList.IndexOf(icon._keyRingVO.id) + 1);

                if (_shadowState == ShadowState.remove)
                {
                    icon.SetShadow(false);
                }
                else if (_shadowState == ShadowState.set)
                {
                    //装備の場合（条件を満たす人形は明るくする、それ以外は暗くする
                    //生産の場合（レベル最大でなく、かつ生産キーリングでない場合は明るくする、それ以外暗くする
                    //素材の場合（除外で選択されていない場合は明るくする、それ以外は暗くする
                    switch (_shadowType)
                    {
                        case ShadowType.none:
                            break;
                        case ShadowType.equip:
                            // Without a unit the equip rule is skipped and earlier shadows remain.
                            if (_unitVO != null)
                            {
                                // Each requirement of -1 accepts any unit; otherwise it must equal
                                // the unit's field. A ring is lit only when all three pass.
                                var isMatch = ((icon._keyRingVO.master.required_shikihime_code == -1 ||
                                icon._keyRingVO.master.required_shikihime_code == _unitVO.shikihime_code) &&
                                (icon._keyRingVO.master.required_tribe_kind == -1 ||
                                icon._keyRingVO.master.required_tribe_kind == _unitVO.job_kind) &&
                                (icon._keyRingVO.master.required_attribute_kind == -1 ||
                                icon._keyRingVO.master.required_attribute_kind == _unitVO.attribute_kind));

                                icon.SetShadow(!isMatch);
                            }
                            break;
                        case ShadowType.produce:
                            // Lit only below max level and when required_shikihime_code is neither
                            // 999 nor 1000.
                            var isNotMax = (icon._keyRingVO.level < icon._keyRingVO.master.max_level && 
                                            icon._keyRingVO.master.required_shikihime_code != 999 && 
                                            !(icon._keyRingVO.master.required_shikihime_code == 1000));
                            icon.SetShadow(!isNotMax);
                            break;
                        case ShadowType.material:
                            // Shadows every ring that is not in the selection.
                            icon.SetShadow(!isActive);
                            break;
                        default:
                            break;
                    }

                }
            }
        }

        public void SetScrollPos(KeyRingVO item, ShadowState shadowState = ShadowState.none, List<KeyRingVO> list = null)
        {
            if (list != null)
            {
                tableData = list;
            }
            // After scrolling, cursors are reapplied so the visible cells match the selection.
            base.SetScrollPos(item,true);

            SetCursors(shadowState);
        }

        public KeyRingVO FindSelectedKeyRing()
        {
            if(_selectedList.Count >= 1)
            {
                // Returns the ring for the first selected id, or null if no owned ring has that
                // id; an empty selection gives a fresh KeyRingVO.
                return App.core.playerVO.keyRings.Find(x => x.id == _selectedList[0]);
            }
            else
            {
                return new KeyRingVO();
            }
        }
        public List<KeyRingVO> FindAllSelectedKeyRings()
        {
            if (_selectedList.Count >= 1)
            {
                // The result follows the player's list order, not selection order.
                return App.core.playerVO.keyRings.FindAll(x => _selectedList.Contains(x.id));
            }
            else
            {
                return new List<KeyRingVO>();
            }
        }

        public void AddKeyRingsItemList(KeyRingsListItem listItem)
        {
            listItem.GetComponent<Button>().onClick.AddListener(
                () => 
                {
                    // The handler is read at click time, so a later Init with a new handler
                    // affects cells registered earlier.
                    _onClick?.Invoke(listItem);
                });
            _keyRingsItemList.Add(listItem);
        }

        public void SetUnitVO(UnitVO unitVO)
        {
            _unitVO = unitVO;
        }

        /// <summary>
        /// Every cell has the same size whatever its index.
        /// </summary>
        protected override float CellWidthAtIndex(int index)
        {
            return _cellWidthAtIndex;
        }

        protected override float CellHeightAtIndex(int index)
        {
            return _cellHeightAtIndex;
        }

        public void UpdateTable(List<KeyRingVO> vos)
        {
            // A null list keeps the current data and only refreshes the cells.
            if (vos != null)
            {
                tableData = vos;
            }
            UpdateCells();
        }
    }
}
