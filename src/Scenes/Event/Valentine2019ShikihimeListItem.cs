/*
 * Fills one cell of the shikihime table with a name, a face icon and a vote count looked up
 * through the owning list window, and forwards a click on the cell to that window so it can open a
 * vote dialog for the stored entry.
 */
using Jalriren.Core;
using Jalriren.UI;
using Jalriren.VO;
using Scenes.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Event
{
    public class Valentine2019ShikihimeListItem : TableViewCell<ShikihimeMasterVO>
    {
        [SerializeField] private Text _shikihimeName;
        [SerializeField] private ProfileFaceIcon _unitFaceIcon;
        [SerializeField] private Text _voteNumText;
        [SerializeField] private Valentine2019ShikihimeListWindow _shikihimeListWindow;

        private ShikihimeMasterVO _shikihimeMasterVO;

        public override void UpdateContent(ShikihimeMasterVO shikihimeMasterVO)
        {
            _shikihimeMasterVO = shikihimeMasterVO;
            _shikihimeName.text = shikihimeMasterVO.name;
            _unitFaceIcon.SetUnitFaceIcon(shikihimeMasterVO, true);
            // Entries with no ranking record show 0個.
            _voteNumText.text = _shikihimeListWindow.GetCacaoNum(shikihimeMasterVO.code) + "個";
        }

        public void OnClick()
        {
            _shikihimeListWindow.OpenVoteWindow(_shikihimeMasterVO);
        }
    }
}
