/*
 * Builds one party panel for the expedition result. Initialize adds one unit row for each entry in
 * the VO list and picks frame and background sprites by party index. In raid mode it also shows
 * the owning player's face, rank, name and ghost marker. For raid parties owned by another player,
 * a report button opens ReportProblemWindow with the stored party's player id. When that report
 * succeeds, ReportProblemCallback greys the button out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.UI;
using Scenes.Shared;

namespace Scenes.ExpeditionMenu.Result
{
    public class ReportPartyListItem : MonoBehaviour
    {
        [SerializeField]
        private Image _frameImage = null;
        [SerializeField]
        private Image _backImage = null;
        [SerializeField]
        private GameObject _reportUnitListItemPrefab = null;
        [SerializeField]
        private Transform _reportUnitList = null;
        [SerializeField]
        private GameObject _userInfoGO = null;
        [SerializeField]
        private ProfileFaceIcon _faceIcon = null;
        [SerializeField]
        private Text _userName = null;
        [SerializeField]
        private Text _userRank = null;
        [SerializeField]
        private GameObject _senID = null;
        [SerializeField]
        private GameObject _isGhost = null;
        [SerializeField]
        private GameObject _reportProblemButtonGO = null;
        [SerializeField]
        private GameObject _reportProblemWindowPrefab = null;

        /// <summary>
        /// Kept from Initialize so the report button later knows which player to report.
        /// </summary>
        private BattlePartyVO _battlePartyVO;

        public void Initialize(List<ReportUnitListItem.ReportUnitListItemVO> reportUnitListItemVOList, int index, BattlePartyVO battlePartyVO, bool isRaid, bool displayAvatarBonus = false)
        {
            _battlePartyVO = battlePartyVO;

            // Player details are filled only for raids; otherwise the whole user info block is
            // hidden further down.
            if (isRaid)
            {
                _faceIcon.SetUnitFaceIcon(battlePartyVO.favorite_appearance_code);
                _userRank.text = battlePartyVO.player_rank.ToString();
                _userName.text = battlePartyVO.player_name;
                _isGhost.SetActive(battlePartyVO.ghost);
            }

            // Reporting is offered only in raids and only for parties whose player id differs from
            // the local player's.
            if (isRaid && _battlePartyVO.player_id != App.core.playerVO.id)
            {
                _reportProblemButtonGO.SetActive(true);
            }
            else
            {
                _reportProblemButtonGO.SetActive(false);
            }

            _userInfoGO.SetActive(isRaid);

            foreach (var reportUnitListItemVO in reportUnitListItemVOList)
            {
                // Rows are appended under _reportUnitList in list order, each getting the same
                // displayAvatarBonus flag.
                var reportUnitListItem = Instantiate(_reportUnitListItemPrefab).GetComponent<ReportUnitListItem>();
                reportUnitListItem.transform.SetParent(_reportUnitList, false);
                reportUnitListItem.Initialize(reportUnitListItemVO, displayAvatarBonus);
            }

            // An index past the last frame is shifted down by 5 once; for example, with 5 frames,
            // index 7 becomes 2. partyBG is read with the same index, so it needs at least as many
            // entries.
            if(index > SceneLoader.Instance.uiAssets.partyFrame.Length - 1)
            {
                index -= 5;
            }

            _frameImage.sprite = SceneLoader.Instance.uiAssets.partyFrame[index];
            _backImage.sprite = SceneLoader.Instance.uiAssets.partyBG[index];
        }

        public void OnClickReportProblemButton()
        {
            // A new window is created on each click, bound to this party's player and callback,
            // and opened as a modal.
            var reportProblemWindow = Instantiate(_reportProblemWindowPrefab).GetComponent<ReportProblemWindow>();
            reportProblemWindow.Initialize(_battlePartyVO.player_id, ReportProblemCallback);

            WindowManager.OpenWithModal(reportProblemWindow);
        }

        /// <summary>
        /// ReportProblemWindow runs this only after the block request succeeds.
        /// </summary>
        private void ReportProblemCallback()
        {
            _reportProblemButtonGO.GetComponent<ShadingButton>().interactable = false;
        }
    }
}
