/*
 * Builds one list button that opens the raid menu for a raid boss at a given difficulty, labeled
 * with the enemy name and the difficulty label in parentheses. The player's rank must pass
 * IsEnoughRank for that difficulty; otherwise the button is grayed out, non-interactable and gets
 * no click handler. ListItemData carries the raid master and difficulty pair for each button.
 */
using System;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.UnitMenu
{
    public class EnhanceMaterialRaidAreaListItem : MonoBehaviour
    {
        [SerializeField]
        private Button _button;

        [SerializeField]
        private Text _text;

        [SerializeField]
        private Image _buttonImage;

        public void Initialize(ListItemData data, Action onBeforeWarp)
        {
            bool isEnter = data.raidMaster.IsEnoughRank(data.targetDiffculty);
            this._button.interactable = isEnter;
            if (!isEnter)
            {
                this._buttonImage.material = SceneLoader.Instance.materials.grayScele;
            }
            if (isEnter)
            {
                this._button.onClick.AddListener(() =>
                {
                    onBeforeWarp();

                    //オーバーレイ無くす
                    ScreenManager.CloseAllScreen();

                    // The raid kind number is cast straight to RaidMenuScreen.Menu, so each kind
                    // value must match the menu entry it should open.
                    App.sceneLoader.mainOverlay.OpenRaidMenuScreen((Scenes.Matching.RaidMenuScreen.Menu)data.raidMaster.kind, data.raidMaster.code, data.targetDiffculty);
                });
            }

            this._text.text = data.raidMaster.enemyUnitMaster.name + "(" + RaidMasterVO.diffcultyLabel[data.targetDiffculty] + ")";
        }

        public class ListItemData
        {
            public RaidMasterVO raidMaster;
            public RaidMasterVO.Difficulty targetDiffculty;

            public ListItemData(RaidMasterVO raidMaster, RaidMasterVO.Difficulty targetDiffculty)
            {
                this.raidMaster = raidMaster;
                this.targetDiffculty = targetDiffculty;
            }
        }
    }
}
