/*
 * Builds one list button that warps to the world map area where an enhancement material is found,
 * labeled with the region and area names joined without a separator. Areas the player cannot enter
 * get a grayscale material and a non-interactable button with no click handler.
 */
using System;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.UnitMenu
{
    public class EnhanceMaterialAreaListItem : MonoBehaviour
    {
        [SerializeField]
        private Button _button;

        [SerializeField]
        private Text _text;

        [SerializeField]
        private Image _buttonImage;

        public void Initialize(int code, Action onBeforeWarp)
        {
            AreaMasterVO master = App.core.areaMasterDic[code];
            RegionMasterVO regionMaster = App.core.regionMasterDic[master.region_code];
            bool isEnter = master.ableToEnter;
            this._button.interactable = isEnter;
            if (!isEnter)
            {
                this._buttonImage.material = SceneLoader.Instance.materials.grayScele;
            }
            if (isEnter)
            {
                this._button.onClick.AddListener(() =>
                {
                    // onBeforeWarp runs first, then every screen is closed and the world map loads
                    // this area's region with the area selected.
                    onBeforeWarp();

                    //オーバーレイ無くす
                    ScreenManager.CloseAllScreen();

                    int regionCode = regionMaster.code;
                    AreaMasterVO area = master;
                    WorldMapSceneController.Load(regionCode, null, area);
                });
            }

            this._text.text = regionMaster.name + master.name;
        }
    }
}
