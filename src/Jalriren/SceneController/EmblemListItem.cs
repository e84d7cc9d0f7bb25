/*
 * Makes up one cell of the emblem table. On its first Initialize the cell builds its EmblemIcon
 * through CreateEmblem and registers itself once with the scroll view, which attaches the click
 * listener and later redraws its cursor. When the table reuses the cell for other data,
 * UpdateContent reinitializes the icon and then asks the scroll view to apply the cursor and
 * shading for the new emblem.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.UI;
using Jalriren.VO;
using Jalriren.Core;
using Scenes.Shared;

namespace Jalriren.SceneController
{
    public class EmblemListItem : TableViewCell<EmblemVO>
    {
        // セルの選択時に呼ばれるaction
        public Action<int> onClick;

        // この記章を所持しているカーソルのGameObject
        [SerializeField]
        private GameObject _cursor;
        // この記章を所持しているカーソルの数値
        private Text _cursorNumText;

        // 再生成(instantiate)されないprefabに生成するので、インスペクターをアタッチ
        [SerializeField]
        private EmblemListScrollView _emblemListScrollView;

        [SerializeField]
        private CreateEmblem _createEmblem;
        /// <summary>
        /// Font sizes for the cursor number: 100 or more uses the smaller size so three digits fit.
        /// </summary>
        private const int DEFAULT_FONT_SIZE = 20;
        private const int OVER_HUNDRED_FONT_SIZE = 16;

        private EmblemIcon _emblemIcon;

        [SerializeField]
        private Material _alphaMaterial;

        /// <summary>
        /// Ensures the cell registers with the scroll view only once, however many times the table
        /// refills it.
        /// </summary>
        private bool _isFirst = true;

        public EmblemVO emblemVO
        {
            get { return _emblemIcon.emblemVO; }
        }

        void Awake()
        {
            // If the cursor has no "CursorText" child, _cursorNumText stays null and SetCursor
            // only toggles the cursor without writing a number.
            var cursorObj = _cursor.FindDeep("CursorText");
            if (cursorObj != null) _cursorNumText = cursorObj.GetComponent<Text>();
        }

        public void Initialize(EmblemVO emblemVO, bool equipIconOn = true)
        {
            if (_emblemIcon == null)
            {
                // CreateEmblem destroys itself after one use, so the icon is created once; the
                // cursor is then moved to last sibling so it draws above the new icon.
                _emblemIcon = _createEmblem.CreateEmblemItem();
                _cursor.transform.SetAsLastSibling();
            }

            if(_isFirst && _emblemListScrollView != null)
            {
                _emblemListScrollView.AddEmblemItemList(this);
            }
            _isFirst = false;

            if (_emblemIcon != null)
            {
                _emblemIcon.Initialize(emblemVO, equipIconOn);
                _emblemIcon.SetMaterial(_alphaMaterial);
            }
        }

        // セル再生成時のelementを入れ替えるメソッド
        public override void UpdateContent(EmblemVO emblemVO)
        {
            Initialize(emblemVO);

            // This must follow Initialize so that SetCursor reads the new emblem's id rather than
            // the previous one.
            _emblemListScrollView.SetCursor(this);
        }

        // カーソルを表示するかどうか、カーソルに数値を入れる
        public void SetCursor(bool isActive, int num)
        {
            _cursor.SetActive(isActive);

            // A num of -1 leaves the text unchanged. The scroll view passes IndexOf + 1, which
            // gives 0 for unselected cells; for example, 120 is written as "120" in the smaller
            // font.
            if (_cursorNumText != null && num != -1)
            {
                if (num >= 100)
                {
                    _cursorNumText.fontSize = OVER_HUNDRED_FONT_SIZE;
                }
                else
                {
                    _cursorNumText.fontSize = DEFAULT_FONT_SIZE;
                }
                _cursorNumText.text = num.ToString();
            }
        }

        // 記章を灰色表示にするかどうか
        public void SetShadow(bool isActive)
        {
            _emblemIcon.SetShadow(isActive);
        }
    }
}
