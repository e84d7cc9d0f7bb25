/*
 * Shows a party's selection state on the world map. A negative index hides the current-party
 * frame. For other parties, a shared index icon is shown, labelled and given a frame texture.
 */
using UnityEngine;
using UnityEngine.UI;

using Jalriren.SceneController;
using Jalriren.Core;
using Jalriren.UI;

namespace Scenes.WorldMap {
    /// <summary>
    /// Worldmap - Party State
    /// </summary>
    public class PartyState : ScreenBase {
        #region Method
        [SerializeField]
        private GameObject _partyIndexIcon;
        [SerializeField]
        private RawImage _currentPartyFrame;
        [SerializeField]
        private Text _partyIndexNum;
        [SerializeField]
        private RawImage _partyIndexFrame;

        /// <summary>
        /// 現在選んでいるパーティの枠の表示切り替え
        /// </summary>
        /// <param name="partyIndex"></param>
        public void SetPartyFrame(int partyIndex) {
            if (partyIndex < 0) {
                // Any index of 0 or more shows the frame; only the sign of the index matters here.
                _currentPartyFrame.gameObject.SetActive(false);
            }
            else {
                _currentPartyFrame.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// 現在選んでいるパーティ以外のパーティの表示
        /// </summary>
        /// <param name="partyIndex"></param>
        public void SetOtherIndexIcon(int partyIndex) {
            var uiAssets = SceneLoader.Instance.uiAssets;

            _partyIndexIcon.SetActive(true);
            // worldPositionStays false keeps the icon's local position, rotation and scale when it
            // moves under this object's parent, making it a sibling of this screen.
            _partyIndexIcon.transform.SetParent(transform.parent, false);
            _partyIndexNum.text = UIConstValues.PARTY_NUM_TEXT[partyIndex];
            // The modulo cycles through the frame textures; with 4 textures, party index 5 uses
            // texture 1.
            _partyIndexFrame.texture = uiAssets.partyBase[partyIndex % uiAssets.partyBase.Length];
        }
        #endregion
    }
}
