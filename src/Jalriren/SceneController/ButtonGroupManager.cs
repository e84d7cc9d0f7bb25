/*
 * Turns a set of button groups on or off depending on whether the player's rank has reached
 * UNLOCK_RANK. The check runs each time the component is enabled and on any explicit
 * UpdateButtonGroups call.
 */
using System.Collections.Generic;
using UnityEngine;
using Jalriren.Core;

namespace Jalriren.SceneController
{
    /// <summary>
    /// プレイヤーランクが UNLOCK_RANK に届くと出るボタン群の表示を切り替える
    /// </summary>
    public class ButtonGroupManager : MonoBehaviour
    {
        public const int UNLOCK_RANK = 10;

        [SerializeField]
        private List<GameObject> _buttonGroupGOs;

        private static ButtonGroupManager _instance;

        public static ButtonGroupManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Found lazily by GameObject name under App, so the object must be named
                    // ButtonGroupManager; the result is cached for later calls.
                    _instance = App.Instance.FindDeep("ButtonGroupManager").GetComponent<ButtonGroupManager>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// 表示されるたびにその時のランクに合わせる
        /// </summary>
        void OnEnable()
        {
            UpdateButtonGroups();
        }

        public void UpdateButtonGroups()
        {
            // With no player loaded yet the groups stay hidden; a rank of 10 or more shows them.
            bool unlocked = App.core.playerVO != null && App.core.playerVO.rank >= UNLOCK_RANK;
            foreach (var buttonGroupGO in _buttonGroupGOs)
            {
                if (buttonGroupGO != null)
                {
                    buttonGroupGO.SetActive(unlocked);
                }
            }
        }
    }
}
