/*
 * Acts as a recycled list cell for one key ring. On first Initialize it creates its KeyRingIcon
 * through CreateKeyRing, lifts the cursor above it and registers with the scroll view, which wires
 * the click and later drives the cursor and shadow. When the table reuses the cell, UpdateContent
 * refills the icon and asks the scroll view to recompute its cursor.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using Jalriren.UI;

using Scenes.Shared;
using Jalriren.VO;

namespace Scenes.UnitMenu.KeyRingsList
{
    public class KeyRingsListItem : TableViewCell<KeyRingVO>
    {
        /// <summary>
        /// Reads the ring held by the icon, so it reflects the last data given to Initialize.
        /// </summary>
        public KeyRingVO _keyRingVO
        {
            get { return _keyRingIcon._keyRingVO; }
        }

        [SerializeField] private KeyRingsListScrollView _keyRingListScrollView;

        [SerializeField] private GameObject _cursor;
        private Text _cursorNumText;

        [SerializeField] private CreateKeyRing _createKeyRing;

        private KeyRingIcon _keyRingIcon;

        [SerializeField] private Material _alphaMaterial;
        [SerializeField] private Material _alphaTextMaterial;

        private const int DEFAULT_FONT_SIZE = 20;
        private const int OVER_HUNDRED_FONT_SIZE = 16; //数字の大きさ変更用 

        public Action<int> onClick;

        void Awake()
        {
            //カーソル番号描写部分
            var cursorTextObject = _cursor.FindDeep("CursorText");
            if (cursorTextObject != null)
                _cursorNumText = cursorTextObject.GetComponent<Text>();
        }

        bool _isFirst = true;

        public void Initialize(KeyRingVO keyRingVO, bool equipIconOn = true)
        {
            if (_keyRingIcon == null)
            {
                // The icon is created once per cell and reused on every refill.
                _keyRingIcon = _createKeyRing.CreateKeyRingItem();

                //カーソルを使それよりも上のシブリングにする
                _cursor.transform.SetAsLastSibling();
            }
            if (_isFirst && _keyRingListScrollView != null)
            {
                // Registration happens only once, so the scroll view adds one click listener per
                // cell however often it is refilled.
                _keyRingListScrollView.AddKeyRingsItemList(this);
                
            }
            _isFirst = false;

            if (_keyRingIcon != null)
            {
                _keyRingIcon.Initialize(keyRingVO, equipIconOn);
                _keyRingIcon.SetMaterial(_alphaMaterial, _alphaTextMaterial);
            }
        }
        public override void UpdateContent(KeyRingVO keyRingVO)
        {
            Initialize(keyRingVO);
            // A recycled cell may now hold a ring with a different selection state, so its cursor
            // and shadow are recomputed.
            _keyRingListScrollView.SetCursor(this);
        }

        public void SetCursor(bool isActive, int num)
        {
            _cursor.SetActive(isActive);
            // A number of -1 leaves the label untouched; the scroll view passes 0 for unselected
            // cells, which still updates it.
            if (_cursorNumText != null && num != -1)
            {
                // Three-digit numbers get the smaller font: 100 uses 16, 99 uses 20.
                if ( 100 <= num)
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

        public void SetShadow(bool isActive)
        {
            _keyRingIcon.SetShadow(isActive);
        }
    }
}
