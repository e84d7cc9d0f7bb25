/*
 * Implements the emblem table that several screens share. It holds the table data, the selected
 * ids in _selectedList, and every cell that registered itself. The fromMaster flag chooses whether
 * ids are master emblem_code values or player emblem ids, and the lookup methods use the same
 * choice when reading master data or the player's emblems. SetCursors records a ShadowState and
 * redraws every registered cell. In the set state, the serialized ShadowType decides which rule
 * greys out an icon.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Jalriren.VO;
using Jalriren.UI;
using Jalriren.Core;

namespace Jalriren.SceneController
{
    public class EmblemListScrollView : TableViewController<EmblemVO>
    {
        public List<EmblemListItem> emblemItemList { get { return _emblemItemList; } }
        /// <summary>
        /// Holds only cells that called AddEmblemItemList; SetCursors walks this list, not the
        /// table data.
        /// </summary>
        private List<EmblemListItem> _emblemItemList = new List<EmblemListItem>();

        public enum ShadowState
        {
            none,   // カーソルの表示を操作しない
            remove, // 全ての記章のカーソルを削除するとき
            set     // 記章リストを更新するとき
        }

        public enum ShadowType
        {
            none,       // なし
            equip,      // 装備
            produce,    // 生産
            compose,    // 合成
            material,   // 合成時の素材
        }

        /// <summary>
        /// Kept after SetCursors returns, so cells recycled through UpdateContent and SetCursor use
        /// the last state passed in.
        /// </summary>
        private ShadowState _shadowState;
        [SerializeField]
        private ShadowType _shadowType;

        /// <summary>
        /// Every cell gets the same width and height, whatever its index.
        /// </summary>
        [SerializeField]
        private float _cellWidthAtIndex = 123;
        [SerializeField]
        private float _cellHeightAtIndex = 123;

        [SerializeField]
        private RectTransform _content;

        /// <summary>
        /// Decides whether selection compares emblem_code (true) or the player emblem id (false).
        /// </summary>
        private bool _fromMaster;
        private UnitVO _unitVO;

        /// <summary>
        /// Only replaced when a non-null handler is passed, so a later Initialize without onClick
        /// keeps the earlier handler.
        /// </summary>
        private Action<EmblemListItem> _onClick;

        //キーリングのマスター上のIDが欲しいのでIDを返す
        [HideInInspector]
        public List<int> _selectedList = new List<int>();

        /// <summary>
        /// Sets the mode, the data and the selection first, because UpdateContents and SetCursors
        /// read them.
        /// </summary>
        public void Initialize(List<EmblemVO> vos, Action<EmblemListItem> onClick = null, bool fixPos = true, List<int> selected = null, ShadowState shadowState = ShadowState.none, bool fromMaster = false)
        {
            _fromMaster = fromMaster;

            this.tableData = vos;

            if (onClick != null)
            {
                this._onClick = onClick;
            }
            if (selected != null)
            {
                // Stored by reference; passing null keeps the previous selection.
                _selectedList = selected;
            }
            UpdateContents(fixPos);
            // When every item fits within constraintCount * raneNum cells, the content height is
            // set to 0. For example, with values 5 and 3, a list of 15 or fewer emblems gets
            // height 0.
            if (vos.Count <= constraintCount * raneNum)
            {
                _content.sizeDelta = new Vector2(_content.sizeDelta.x, 0);
            }
            SetCursors(shadowState);
        }

        public void SetCursors(ShadowState shadowState = ShadowState.none)
        {
            _shadowState = shadowState;
            foreach (var icon in _emblemItemList)
            {
                SetCursor(icon);
            }
        }

        public void SetCursor(EmblemListItem icon)
        {
            if (icon.emblemVO != null)
            {
                int id = _fromMaster ? icon.emblemVO.emblem_code : icon.emblemVO.id;
                bool selected = _selectedList.Contains(id);

                // The cursor number is the 1-based position in the selection: with selection [7,
                // 3], id 3 shows 2, and an unselected id gets 0.
                icon.SetCursor(selected, _selectedList.IndexOf(id) + 1);

                // remove clears all grey, set applies the ShadowType rule, and none leaves the
                // current shading as it is.
                if (_shadowState == ShadowState.remove)
                {
                    icon.SetShadow(false);
                }
                else if (_shadowState == ShadowState.set)
                {
                    EmblemMasterVO master = icon.emblemVO.master;
                    switch (_shadowType)
                    {
                        case ShadowType.none:   // なし
                            break;
                        case ShadowType.equip:  // 装備（合成素材記章は装備画面に登場させないため）
                            // Greying for equip applies only after SetUnitVO has supplied a unit.
                            if (_unitVO != null)
                            {
                                bool canEquip = !master.isComposingOnly;
                                icon.SetShadow(!canEquip);
                            }
                            break;
                        case ShadowType.produce:    // 生産
                            icon.SetShadow(!master.hasShikihime);
                            break;
                        case ShadowType.compose:    // Rank at max level
                            // Rank 3 of maxRank 5 stays normal; rank 5 of 5 is greyed.
                            bool canCompose = icon.emblemVO.rank < icon.emblemVO.master.maxRank;
                            icon.SetShadow(!canCompose);
                            break;
                        case ShadowType.material:   // 合成の素材リスト
                            // In the material list, every icon that is not selected is greyed.
                            icon.SetShadow(!selected);
                            break;
                    }
                }
            }
        }

        public void SetScrollPos(EmblemVO item, ShadowState shadowState = ShadowState.none, List<EmblemVO> list = null)
        {
            if (list != null)
            {
                this.tableData = list;
            }
            // The data is swapped before the base scroll, so the scroll looks for the item in the
            // new list; the cursors are redrawn afterwards.
            base.SetScrollPos(item);

            SetCursors(shadowState);
        }

        // 選択されているEmblemVOを検索する
        public EmblemVO FindSelectedEmblem()
        {
            // With an empty selection this returns a fresh EmblemVO, not null.
            if (_selectedList.Count < 1)
            {
                return new EmblemVO();
            }

            if (_fromMaster)
            {
                // idをマスターデータのIDと比較する
                EmblemVO vo = new EmblemVO();
                // Only the first selected id is used, and it serves as the key into the master
                // dictionary.
                vo.CreateFrom(MasterVO.Instance.EmblemMasterDic[_selectedList[0]]);
                return vo;
            }
            else
            {
                // Returns null when the selected id is not among the player's emblems.
                return App.core.playerVO.emblems.Find(x => x.id == _selectedList[0]);
            }
        }

        // 選択されているEmblemVO一覧を検索する
        public List<EmblemVO> FindAllSelectedEmblems()
        {
            if (_selectedList.Count < 1)
            {
                return new List<EmblemVO>();
            }

            if (_fromMaster)
            {
                // idをマスターデータのIDと比較する
                var selectedList = new List<EmblemVO>();
                foreach (var selected in _selectedList)
                {
                    EmblemVO vo = new EmblemVO();
                    vo.CreateFrom(MasterVO.Instance.EmblemMasterDic[selected]);

                    selectedList.Add(vo);
                }

                return selectedList;
            }
            else
            {
                // The result follows the player's emblem order, not the selection order.
                return App.core.playerVO.emblems.FindAll(x => _selectedList.Contains(x.id));
            }
        }

        // EmblemListItemをリストに入れる
        public void AddEmblemItemList(EmblemListItem listItem)
        {
            // The listener reads _onClick when the click happens, so a handler set later still
            // applies; clicking with no handler set does nothing.
            listItem.GetComponent<Button>().onClick.AddListener(() => { this._onClick?.Invoke(listItem); });
            // Each registered cell gets one listener; cells register once because of their
            // _isFirst flag.
            _emblemItemList.Add(listItem);
        }

        // 記章リストの記章一覧を、装備画面の表示するユニットidを元に照らし合わせて記章画像を正しく配置するメソッド
        public void SetUnitVO(UnitVO unitVO)
        {
            _unitVO = unitVO;
        }

        protected override float CellWidthAtIndex(int index)
        {
            return _cellWidthAtIndex;
        }

        protected override float CellHeightAtIndex(int index)
        {
            return _cellHeightAtIndex;
        }

        public void UpdateTable(List<EmblemVO> vos)
        {
            if (vos != null)
            {
                this.tableData = vos;
            }
            // Passing null redraws the cells with the current data.
            UpdateCells();
        }
    }
}
