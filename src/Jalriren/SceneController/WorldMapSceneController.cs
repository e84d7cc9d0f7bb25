/*
 * Opens the main-story world map scene on one region and sets up its map module. Load picks a
 * region, either one given by code or the player's latest main region. It queues that region's
 * background for loading and starts the scene load. When the scene is up, it passes every
 * main-kind region, the chosen region and the texture to the module. It can then open an area's
 * info screen, move to an area, or reopen the character map. The returnThisScene action reloads
 * with the default region and the return flag set.
 */
using System;
using UniLinq;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.VO;
using Scenes.WorldMap;

namespace Jalriren.SceneController
{
    public class WorldMapSceneController : SceneControllerBase
    {
        [SerializeField] private MapModule _mapModule = null;


        //--------------------------------------------------
        // Public function

        public override string sceneName
        {
            get { return "WorldMap"; }
        }

        public override string bgmName
        {
            get { return "storymap01"; }
        }

        public override Action returnThisScene
        {
            get
            {
                return () =>
                {
                    // The isReturn flag set here is what lets the character map screen reopen if
                    // it was showing when the player left.
                    Load(-1, null, null, null, true);
                };
            }
        }

        public override bool ableToReturnButton
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// regionCode -1 means "use the player's latest main region"; any other value is used as a
        /// key into regionMasterDic.
        /// </summary>
        public static void Load(int regionCode = -1, Action callback = null, AreaMasterVO openAreaPoint = null, AreaMasterVO accessAreaPoint = null, bool isReturn = false, bool charMap = false)
        {
            RegionMasterVO regionMasterVO = null;
            if (regionCode == -1)
            {
                regionMasterVO = App.core.playerVO.LatestMainRegionMaster();
            }
            else
            {
                regionMasterVO = App.core.regionMasterDic[regionCode];
            }

            // Only regions of kind MAIN are shown on this map, whichever region was chosen.
            var allRegionMasterVOList = App.core.regionMasterDic.Values.ToList().Where(vo => vo.kind == (int)RegionMasterVO.KIND.MAIN).ToList();
            // Map info is active only when no area info screen will be opened below.
            var mapInfoActive = openAreaPoint == null;

            // The first callback queues the background path, and the second reads the loaded
            // texture under that same key.
            App.sceneLoader.LoadSceneAsync("WorldMap", (SceneControllerBase controller) =>
                {
                    App.sceneLoader.loadAssetBundleNameList.Add(regionMasterVO.bg_image_path);
                }, (SceneControllerBase controller) =>
                {
                    var worldMapController = controller as WorldMapSceneController;
                    var texture2D = (Texture2D)App.sceneLoader.assetBundleNameToAssetMap[regionMasterVO.bg_image_path];
                    worldMapController._mapModule.Initialize(allRegionMasterVOList, regionMasterVO, texture2D, mapInfoActive);

                    if (callback != null) callback();

                    if (openAreaPoint != null)
                    {
                        worldMapController._mapModule.OpenAreaInfoScreen(regionMasterVO, openAreaPoint);
                    }

                    if (accessAreaPoint != null)
                    {
                        worldMapController._mapModule.GotoArea(accessAreaPoint);
                    }

                    // The character map reopens when the caller asks for it. It also reopens on a
                    // return if the module's flag shows it was open. The flag is cleared before
                    // the click so the handler starts from a closed state.
                    if (charMap || (worldMapController._mapModule._charMapScreenOn == true && isReturn == true))
                    {
                        worldMapController._mapModule._charMapScreenOn = false;
                        worldMapController._mapModule.OnClickCharAreaButton();
                    }
                    // Cleared again whatever path ran, so after every load the flag is false
                    // unless something sets it later.
                    worldMapController._mapModule._charMapScreenOn = false;
                }, true, true, false);
        }


        //--------------------------------------------------
        // MonoBehaviour function

        protected override void Awake()
        {
            base.Awake();
        }


        //--------------------------------------------------
        // SceneControllerBase function

        protected override void OnQuitCompleteLocal()
        {
            Dispose();
        }

        public override void Dispose()
        {
            base.Dispose();

            _mapModule.Dispose();
        }
    }
}
