/*
 * Lets the player pick material emblems to compose into a base emblem. Initialize shows the
 * empty-state objects when there are no candidate emblems. Otherwise it fills the scroll view and
 * seeds its selected-id list from the previous material slots. Each tap toggles an id in that
 * list, and IsEnhancementLimit, which adds up the experience of the chosen materials, decides
 * whether more picks are blocked and so which cursor shading to apply. Initialize must run before
 * any click, because it sets the base emblem and the material screen that later calls read. The
 * decide button hands the selected emblems back and then fires the return callback.
 */
using System.Collections.Generic;
using System.Linq;
using Jalriren.VO;
using Jalriren.Core;
using UnityEngine;
using Jalriren.SceneController;
using System;
using UnityEngine.UI;

namespace Jalriren.SceneController
{
    public class ComposeEmblemMaterialListScreen : ScreenBase
    {
        //選択された素材画面
        private ComposeEmblemSelectMaterialScreen _materialScreen;
        [SerializeField]
        private List<GameObject> _whenNothingInActiveList;
        [SerializeField]
        private List<GameObject> _whenNothingActiveList;
        [SerializeField]
        private EmblemListScrollView _emblemListScrollView;
        private EmblemVO _baseEmblemVO;

        public void Initialize(List<EmblemVO> emblemVOs, List<EmblemVO> materialList, ComposeEmblemSelectMaterialScreen materialScreen, EmblemVO baseEmblemVO)
        {
            _materialScreen = materialScreen;
            _baseEmblemVO = baseEmblemVO;

            // With no candidates the scroll view is never initialized, so its selected list is not
            // seeded here.
            if (emblemVOs.Count == 0)
            {
                Nothing();
            }
            else
            {
                _emblemListScrollView.Initialize(emblemVOs, OnClickEmblemListItem,true);
                //前回選択リストに代入
                _emblemListScrollView._selectedList = materialList.Where(x => x != null).Select(x => x.id).ToList();
                // Null material slots are dropped, so two filled slots and one empty slot give two
                // ids. Every unpicked cursor is shaded when the list is full or when the picks
                // already reach the limit.
                if (_emblemListScrollView._selectedList.Count == ProduceMaterialScreen.MATERIAL_MAX_NUM || IsEnhancementLimit())
                {
                    _emblemListScrollView.SetCursors(EmblemListScrollView.ShadowState.set);
                }
                else
                {
                    _emblemListScrollView.SetCursors(EmblemListScrollView.ShadowState.none);
                }
            }
        }

        public void OnClickEmblemListItem(EmblemListItem emblemListItem)
        {
            // Tapping a picked item always removes it. Tapping an unpicked item adds it only while
            // the list is under the cap and the limit is not reached; otherwise the tap changes
            // nothing.
            if (_emblemListScrollView._selectedList.Contains(emblemListItem.emblemVO.id))
            {
                _emblemListScrollView._selectedList.Remove(emblemListItem.emblemVO.id);

                // Even after a removal the remaining picks can still reach the limit, so the
                // shading stays set instead of being removed.
                if ((IsEnhancementLimit()))
                {
                    //最大突破してたら黒くする
                    _emblemListScrollView.SetCursors(EmblemListScrollView.ShadowState.set);
                }
                else
                {
                    _emblemListScrollView.SetCursors(EmblemListScrollView.ShadowState.remove);

                }

            }
            else if (_emblemListScrollView._selectedList.Count < ComposeEmblemSelectMaterialScreen.MATERIAL_MAX_NUM && !IsEnhancementLimit())
            {
                _emblemListScrollView._selectedList.Add(emblemListItem.emblemVO.id);

                if (_emblemListScrollView._selectedList.Count == ComposeEmblemSelectMaterialScreen.MATERIAL_MAX_NUM || IsEnhancementLimit())
                {
                    _emblemListScrollView.SetCursors(EmblemListScrollView.ShadowState.set);
                }
                else
                {
                    _emblemListScrollView.SetCursors(EmblemListScrollView.ShadowState.none);
                }
            }
        }

        /// <summary>
        /// 現在のエンブレムの最大突破強化していたらtrue
        /// </summary>
        /// <returns></returns>
        bool IsEnhancementLimit()
        {
            //エンブレムレベルが最大ならtrue
            var EmblemLevelMax = _baseEmblemVO.rank == 1 ? 0 : MasterVO.Instance.EmblemRankMasterDic[_baseEmblemVO.rank - 1].required_exp;
            // The required_exp of the previous rank (0 at rank 1) is treated as that rank's
            // starting point, so baseEmblem is the experience earned inside the current rank.
            var baseEmblem = _baseEmblemVO.exp - EmblemLevelMax;
            var nowExp = baseEmblem;
            //選択しているエンブレムId
            foreach (int emblemId in _emblemListScrollView._selectedList)
            {
                //全てのエンブレム経験値を足す
                nowExp += App.core.playerVO.emblems.Find(a => a.id == emblemId).master.composing_exp;
            }
            //最大突破化計算
            var emblemRank = _baseEmblemVO.rank;
            var next = 0;
            // Spends nowExp on one rank-up cost at a time. For example, nowExp 110 at rank 3 with
            // a next cost of 100 leaves 10 at rank 4. If rank 4's cost is 50, that leaves -40 and
            // returns false; if it is 0, the rank counts as maxed and the method returns true. An
            // emblem already at a zero-cost rank returns true before any experience is subtracted.
            while (true)
            {

                next = _baseEmblemVO.GetNextExp(emblemRank);
                if (next == 0)
                {
                    return true;
                }
                nowExp -= next;
                emblemRank++;

                if (nowExp < 0)
                {
                    return false;
                }
            }
        }

        public void OnClickDecideButton()
        {
            // Sends the emblems whose ids are selected, then leaves through the return callback.
            _materialScreen.SetData(_emblemListScrollView.FindAllSelectedEmblems());
            this.onReturnClick.Invoke();
        }

        private void Nothing()
        {
            // Empty state: hides the normal list objects and shows the placeholder objects.
            foreach (GameObject element in _whenNothingInActiveList)
            {
                element.SetActive(false);
            }
            foreach (GameObject element in _whenNothingActiveList)
            {
                element.SetActive(true);
            }
        }
    }
}
