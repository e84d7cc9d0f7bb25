/*
 * Shows one raid participant as a list row: a face icon for each party unit, an NPC marker, the
 * player's name, rank and title, and a background and frame chosen by the player's position in the
 * party order. Initialize fills everything in one call and keeps the player and order for later
 * reads.
 */
using Jalriren.Core;
using Jalriren.VO;
using Scenes.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Matching
{
    public class RaidPlayerListItem : MonoBehaviour
    {
        [SerializeField] private GameObject _unitFaceIconPrefab;
        [SerializeField] private Transform _unitFaceIconParent;
        [SerializeField] private Image _bgImage;
        [SerializeField] private Image _frameImage;
        [SerializeField] private Text _playerNameText;
        [SerializeField] private Text _playerTitleText;
        [SerializeField] private Text _playerRankText;
        [SerializeField] private GameObject _isNPCIcon;
        [SerializeField] private GameObject _senOnlineIDText;

        private int _partyOrder;
        private PlayerVO _playerVO;

        public int partyOrder => _partyOrder;
        public PlayerVO playerVO => _playerVO;

        public void Initialize(RaidPlayerVO raidPlayerVO, int partyOrder, bool displayAvatarBonus = false)
        {
            // Icons are added under the parent without clearing it, so each call to Initialize
            // adds another set of icons.
            foreach (var unitVO in raidPlayerVO.partyUnitVOs)
            {
                var unitFaceIcon = Instantiate(_unitFaceIconPrefab).GetComponent<UnitFaceIcon>();
                unitFaceIcon.Initialize(unitVO, displayAvatarBonus : displayAvatarBonus);
                unitFaceIcon.SetSize(110);
                unitFaceIcon.transform.SetParent(_unitFaceIconParent, false);
            }

            _isNPCIcon.SetActive(raidPlayerVO.ghost);
            _playerVO = raidPlayerVO.playerVO;
            _partyOrder = partyOrder;
            _playerNameText.text = raidPlayerVO.playerVO.name;
            // The title row is shown only when the player's title code is a key in TitleMasterDic;
            // otherwise its parent object is hidden.
            if (MasterVO.Instance.TitleMasterDic.ContainsKey(raidPlayerVO.playerVO.setting_title_code))
            {
                _playerTitleText.text = MasterVO.Instance.TitleMasterDic[raidPlayerVO.playerVO.setting_title_code].name;
                _playerTitleText.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                _playerTitleText.transform.parent.gameObject.SetActive(false);
            }
            _playerRankText.text = raidPlayerVO.playerVO.rank.ToString();
            // partyOrder is used as an index into both partyBG and partyFrame, so it must be
            // within the range of both sprite arrays.
            _bgImage.sprite = SceneLoader.Instance.uiAssets.partyBG[partyOrder];
            _frameImage.sprite = SceneLoader.Instance.uiAssets.partyFrame[partyOrder];
        }
    }
}
