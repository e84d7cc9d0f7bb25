/*
 * Previews a unit's enhancement and lets the player choose how to pay for it. Initialize records
 * the current level, grade and soul icon, then builds a method list whose first entry spends the
 * required materials and whose further entries are skip items leading past the current level;
 * SetFirstSelectMethod preselects an entry when the choice is clear. Each selection goes through
 * SelectEnhanceMethod to SetAfterEnhancementInfo, which sets _afterLevel and the after icon and
 * level text. The decision button passes the selected skip item code, -1 for the material route,
 * and _afterLevel to the callback, so the last preview decides what is requested.
 */
using System;
using System.Collections.Generic;
using Jalriren.Core;
using UnityEngine;
using UnityEngine.UI;
using Scenes.Shared;
using Jalriren.UI;
using System.Linq;
using Jalriren.VO;

namespace Scenes.UnitMenu
{
    public class EnhanceInfoWindow : Jalriren.SceneController.WindowBase
    {
        [SerializeField]
        private GameObject _unitFaceIconPrefab;
        [SerializeField]
        private Transform _unitFaceIconParent;
        [SerializeField]
        private RawImage _beforeSoul;
        [SerializeField]
        private RawImage _afterSoul;
        [SerializeField]
        private Text _beforeSoulGradeLevel;
        [SerializeField]
        private Text _afterSoulGradeLevel;
        [SerializeField]
        private GameObject _posessionTextGO;
        [SerializeField]
        private Text _posessionNumText;
        [SerializeField]
        private GameObject _descriptionTextGO;
        [SerializeField]
        private ShadingButton _decisionButton;
        /** エンハンス方法リストアイテムプレハブ */
        [SerializeField]
        private GameObject _enhanceMethodListItemPrefab;
        /** エンハンス方法リストの親GO */
        [SerializeField]
        private GameObject _enhanceMethodListParentGO;

        /** エンハンス方法リストアイテムのリスト */
        private List<EnhanceMethodListItem> _enhanceMethodListItemList = new List<EnhanceMethodListItem>();
        /** 強化決定時に呼び出すデリゲート。引数：（スキップアイテムコード、強化後のレベル） */
        private System.Action<int, int> _enhanceCallback;
        /** 選択中のユニット */
        private UnitVO _unitVO;
        /** エンハンスカウント */
        private int _enhanceCount;
        /** エンハンス前のレベル */
        private int _beforeLevel;
        /** エンハンス前のグレード */
        private int _beforeGrade;
        /** エンハンス前のグレードの最低レベル */
        private int _beforeGradeLowestLevel;
        /** エンハンス後のレベル */
        private int _afterLevel;
        /** スキップアイテムの所持 */
        private bool _hasSkipItems;
        /** 必要素材の所持 */
        private bool _hasRequireItems;
        /** 選択したスキップアイテムコード */
        private int _selectedItemCode;

        public void Initialize(UnitVO unitVO, int enhanceCount, bool hasRequireItems, System.Action<int, int> enhanceCallback)
        {
            this._unitVO = unitVO;
            this._enhanceCount = enhanceCount;
            this._hasRequireItems = hasRequireItems;
            this._enhanceCallback = enhanceCallback;
            this._selectedItemCode = -1;    //初期化

            this._beforeLevel = this._unitVO.enhancement_level;
            this._beforeGrade = App.core.enhancemetnGradeMasterDic[this._beforeLevel].grade;
            // Takes the level of the first dictionary entry, in enumeration order, whose grade
            // matches, and uses it as that grade's starting level.
            this._beforeGradeLowestLevel = App.core.enhancemetnGradeMasterDic.Where(vo => vo.Value.grade == this._beforeGrade).FirstOrDefault().Value.level;

            // iconSoul is indexed by grade number.
            this._beforeSoul.texture = SceneLoader.Instance.uiAssets.iconSoul[this._beforeGrade];
            // The shown level counts from 1 within the grade: with a starting level of 10 and a
            // current level of 12 the text is 12 + 1 - 10 = 3.
            this._beforeSoulGradeLevel.text = (this._beforeLevel + 1 - this._beforeGradeLowestLevel).ToString();//今までのレベルは0からMaxLevel - 1なので、レベルを+1で調整する

            //ユニットのアイコン生成
            var unitFaceIcon = Instantiate(this._unitFaceIconPrefab).GetComponent<UnitFaceIcon>();
            unitFaceIcon.Initialize(this._unitVO);
            unitFaceIcon.transform.SetParent(this._unitFaceIconParent, false);

            //エンハンス手法リストの生成し、表示する
            CreateEnhanceMethodListItems();
            SetFirstSelectMethod();
        }

        //初期選択する強化方法を設定する
        private void SetFirstSelectMethod()
        {
            // The list is empty when no skip item leads above the current level, because
            // CreateEnhanceMethodListItems then creates no entries, not even the material one; the
            // description is shown and moved up 60 units and the preview uses the plain
            // enhanceCount result.
            if (this._enhanceMethodListItemList.Count == 0)
            {
                if (this._descriptionTextGO.activeSelf == false)
                {
                    this._descriptionTextGO.SetActive(true);
                }
                this._descriptionTextGO.transform.localPosition += new Vector3(0, 60f, 0);
                this._decisionButton.interactable = true;
                SetAfterEnhancementInfo();
                return;
            }

            var existItemMasterVO = _enhanceMethodListItemList.Where(listItem => listItem.itemMasterVO != null && listItem.selectable).ToList();
            // When the required materials are held, the material entry at index 0 is preselected
            // whatever skip items exist.
            if (_hasRequireItems == true)
            {
                var enhanceMethodListItem = this._enhanceMethodListItemList[0];
                enhanceMethodListItem.ForceSelect();
                SelectEnhanceMethod(0);
            }
            else if (existItemMasterVO.Count == 1 && _hasRequireItems == false)
            {
                // 選択可能なスキップアイテムが一つだけの場合
                var enhanceMethodListItem = this._enhanceMethodListItemList.Where(listItem => listItem.itemMasterVO != null && listItem.selectable).FirstOrDefault();
                enhanceMethodListItem.ForceSelect();
                SelectEnhanceMethod(this._enhanceMethodListItemList.IndexOf(enhanceMethodListItem));
            }
            else if (existItemMasterVO.Count > 0 && _hasRequireItems == false)
            {
                _decisionButton.interactable = false;
            }
        }

        /// <summary>
        /// スキップアイテムマスターVOを作成する
        /// </summary>
        //現在のレベルより上のレベルに到達できるエンハンスアイテムマスターのリストを返す
        private List<ItemMasterVO> CreateSkipItemMasterVOs()
        {
            var _itemMasterVOList = new List<ItemMasterVO>();
            // ENHANCEMENT_SKIP marks skip items; kind_code is the level the item raises the unit to.
            var skipItemInfos = MasterVO.Instance.ItemMasterVOs.Where(vo => vo.kind == (int)ItemMasterVO.ITEM_KIND.ENHANCEMENT_SKIP).ToList();
            // For a unit at level 5, skip items with kind_code 5 and 10 give a list holding only
            // the level-10 item.
            foreach (var skipItemInfo in skipItemInfos)
            {
                //既にそのレベルに到達していれば、次のループに移る
                if (this._unitVO.enhancement_level >= skipItemInfo.kind_code) continue;
                _itemMasterVOList.Add(skipItemInfo);
            }

            return _itemMasterVOList;
        }

        /// <summary>
        /// エンハンス方法リストアイテムを生成する
        /// </summary>
        private void CreateEnhanceMethodListItems()
        {
            var itemMasterVOList = CreateSkipItemMasterVOs();
            // An empty skip list returns before anything is created, leaving the method list
            // empty.
            if (itemMasterVOList == null || itemMasterVOList.Count == 0) return;

            //正しく整列させるために、アクティブにする
            this._enhanceMethodListParentGO.SetActive(true);

            if (this._enhanceMethodListItemList != null) this._enhanceMethodListItemList.Clear();

            int cnt = 0;

            //必要素材を消費する項目を追加する
            var enhanceMethodListItem = Instantiate(this._enhanceMethodListItemPrefab).GetComponent<EnhanceMethodListItem>();
            // The material entry takes index 0 and is selectable only when the required materials
            // are held.
            enhanceMethodListItem.Initialize(cnt, this._hasRequireItems, SelectEnhanceMethod);
            enhanceMethodListItem.gameObject.transform.SetParent(this._enhanceMethodListParentGO.transform, false);
            this._enhanceMethodListItemList.Add(enhanceMethodListItem);
            cnt += 1;

            //スキップアイテムの項目を追加する
            foreach (var itemMetaVO in itemMasterVOList)
            {
                var skipItemListItem = Instantiate(this._enhanceMethodListItemPrefab).GetComponent<EnhanceMethodListItem>();

                //スキップアイテム選択可能かチェック
                bool selectable = itemMetaVO.have_num > 0;

                // Each skip entry's index is its position in _enhanceMethodListItemList, which
                // SelectEnhanceMethod uses to look it up; it is selectable only when at least one
                // is owned.
                skipItemListItem.Initialize(cnt, selectable, SelectEnhanceMethod, itemMetaVO);
                skipItemListItem.gameObject.transform.SetParent(this._enhanceMethodListParentGO.transform, false);
                this._enhanceMethodListItemList.Add(skipItemListItem);
                cnt += 1;
            }
        }

        /// <summary>
        /// エンハンス方法選択の処理
        /// </summary>
        /// <param name="listIndex"></param>
        private void SelectEnhanceMethod(int listIndex)
        {
            if (this._enhanceMethodListItemList == null || this._enhanceMethodListItemList.Count == 0) return;

            var enhanceMethodListItem = this._enhanceMethodListItemList[listIndex];

            //枠表示のチェック
            foreach (var listItem in this._enhanceMethodListItemList)
            {
                // Every entry refreshes its sprite and frame, so the highlight of the previous
                // selection is updated too.
                listItem.ChangeSpriteAndFrame();
            }

            // Any selection enables the decision button, including one disabled by
            // SetFirstSelectMethod.
            _decisionButton.interactable = true;

            if (this._descriptionTextGO.activeSelf == false)
            {
                this._descriptionTextGO.SetActive(true);
            }

            //スキップアイテム選択処理
            if (enhanceMethodListItem.itemMasterVO != null)
            {
                if (this._posessionTextGO.activeSelf == false)
                {
                    _posessionTextGO.SetActive(true);
                }
                this._posessionNumText.text = enhanceMethodListItem.itemMasterVO.have_num.ToString() + "個";
                // The chosen item's code replaces -1, which marks the material route for both
                // SetAfterEnhancementInfo and the decision callback.
                this._selectedItemCode = enhanceMethodListItem.itemMasterVO.code;
                SetAfterEnhancementInfo(this._selectedItemCode);
            }
            else
            {
                if (this._posessionTextGO.activeSelf)
                {
                    this._posessionTextGO.SetActiveEx(false);
                }
                this._selectedItemCode = -1;
                SetAfterEnhancementInfo();
            }
        }

        /// <summary>
        /// 強化後の情報を表示
        /// </summary>
        /// <param name="skipItemCode"></param>
        private void SetAfterEnhancementInfo(int skipItemCode = -1)
        {
            // -1 means the material route, where the level rises by _enhanceCount: level 12 with a
            // count of 3 gives 15. A skip item sets the level to its kind_code instead. The
            // resulting level must be a key of the grade dictionary, or the lookup throws.
            if (skipItemCode == -1)
            {
                this._afterLevel = _beforeLevel + this._enhanceCount;
            }
            else
            {
                this._afterLevel = MasterVO.Instance.ItemMasterDic[skipItemCode].kind_code;
            }
            int afterGrade = App.core.enhancemetnGradeMasterDic[this._afterLevel].grade;
            if (this._afterSoul.gameObject.activeSelf == false)
            {
                this._afterSoul.gameObject.SetActive(true);
            }
            this._afterSoul.texture = SceneLoader.Instance.uiAssets.iconSoul[afterGrade];
            // Same starting-level lookup and 1-based display as for the before side.
            int afterGradeLowestLevel = App.core.enhancemetnGradeMasterDic.Where(vo => vo.Value.grade == afterGrade).FirstOrDefault().Value.level;
            this._afterSoulGradeLevel.text = (this._afterLevel + 1 - afterGradeLowestLevel).ToString();//今までのレベルは0からMaxLevel - 1なので、レベルを+1で調整する
        }

        //--------------------------------------------------
        // Dispose
        //--------------------------------------------------
        protected override void Dispose()
        {
            base.Dispose();
            Destroy(this.gameObject);
        }

        //--------------------------------------------------
        // ボタンイベント
        //--------------------------------------------------
        public void OnClickDecisionButton()
        {

            //選択したスキップアイテム、強化後のレベルを使って、強化するデリゲート処理を呼び出す
            this._enhanceCallback(this._selectedItemCode, this._afterLevel);

            AnimationClose();
        }

        public void OnclickCancelButton()
        {
            // Cancelling closes without invoking the enhancement callback.
            AnimationClose();
        }
    }
}
