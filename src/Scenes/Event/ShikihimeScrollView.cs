/*
 * A table view of character masters in which every cell has the same size. Init replaces the table
 * data and redraws, and both size overrides return the serialized values for any index.
 */
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.UI;
using Jalriren.VO;
using System.Collections.Generic;
using UnityEngine;

namespace Scenes.Event
{
    public class ShikihimeScrollView : TableViewController<ShikihimeMasterVO>
    {

        [SerializeField] float _cellWidthAtIndex = 880;
        [SerializeField] float _cellHeightAtIndex = 40;

        public void Init(List<ShikihimeMasterVO> vos , bool fixPos = true)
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

    }
}
