/*
 * Feeds quest rows to a table view with fixed cell sizes. Each row carries its quest and the
 * callback its complete button invokes.
 */
using System;
using System.Collections.Generic;
using Jalriren.UI;
using UnityEngine;
using UniLinq;
using Jalriren.VO;
using Jalriren.Core;
using Scenes.Shared;

namespace Jalriren.SceneController
{
    public class QuestListItemVO
    {
        public QuestVO questVO;
        public Action<MainQuestItem> addAction;
    }
    public class QuestListScrollView : TableViewController<QuestListItemVO>
    {
        [SerializeField]
        float _cellWidthAtIndex = 743.3f;
        [SerializeField]
        float _cellHeightAtIndex = 110f;

        /// <summary>
        /// Replaces the whole data list and redraws, passing fixPos through to UpdateContents.
        /// </summary>
        public void Init(List<QuestListItemVO> vos, bool fixPos = true)
        {
            tableData = vos;
            UpdateContents(fixPos);
        }

        protected override float CellWidthAtIndex(int index)
        {
            return _cellWidthAtIndex;
        }

        protected override float CellHeightAtIndex(int index)
        {
            return _cellHeightAtIndex;
        }

        //　報酬一括受け取りコマンド
        public bool CompleteQuestCount()
        {
            // True when the table holds no rows; MainQuestWindow then skips the claim-all request.
            return Enumerable.ToList(tableData.Select(a => a.questVO)).Count == 0;
        }
    }
}
