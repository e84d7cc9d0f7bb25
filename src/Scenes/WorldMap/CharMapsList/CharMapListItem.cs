/*
 * A reusable table cell that builds its CharMapUnit from the prefab when first needed and
 * re-initializes it with each row's region.
 */
using UnityEngine;
using Jalriren.UI;
using Jalriren.VO;
using Scenes.WorldMap;

namespace Scenes.WorldMap.CharMapsList
{
    public class CharMapListItem : TableViewCell<CharMapListItemVO>
    {
        [SerializeField] private GameObject _charMapUnitPrefab;

        [HideInInspector]
        public CharMapUnit _charMapUnit;
        
        private bool _isFirst = true;

        public override void UpdateContent(CharMapListItemVO charMapListItemVO)
        {
            if (_charMapUnit == null)
            {
                var obj = Instantiate(_charMapUnitPrefab);
                obj.transform.SetParent(transform, false);
                _charMapUnit = obj.GetComponent<CharMapUnit>();
            }

            _charMapUnit.Initialize(charMapListItemVO.regionVO);

            // addAction fires only on the cell's first update, so a reused cell registers once and
            // the callbacks of later rows are never called.
            if (_isFirst)
            {
                charMapListItemVO.addAction.Invoke(this);
                _isFirst = false;
            }
        }
    }
}
