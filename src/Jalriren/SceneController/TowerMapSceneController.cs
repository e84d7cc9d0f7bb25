/*
 * Opens the tower map scene for one tower and sets up its map module. Load first fetches the tower
 * masters, enters the tower by code, then loads the scene. During loading it queues the latest
 * region's background for loading. Once the scene is up, it passes that region, the texture and
 * the tower master to the module. After that it may open an area's info screen and a first-visit
 * tutorial. The returnThisScene action reloads the same tower by reading the tower code back from
 * the module.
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
    public class TowerMapSceneController : SceneControllerBase
    {
        /// <summary>
        /// Scene-assigned module that draws the tower map; Initialize, OpenAreaInfoScreen and
        /// Dispose all go through it.
        /// </summary>
        [SerializeField] private TowerMapModule _towerMapModule = null;


        //--------------------------------------------------
        // Public function

        public override string sceneName
        {
            get { return "TowerMap"; }
        }

        public override string bgmName
        {
            get { return "othermap01"; }
        }

        public override Action returnThisScene
        {
            get
            {
                return () =>
                {
                    // The code is read when the action runs, not when the property is read, so it
                    // reflects whatever tower the module was last initialised with.
                    var code = _towerMapModule.towerMaster.code;
                    Load(null, null, null, null, code);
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
        /// Each argument is optional; code picks the tower to enter, and is 1 when not given. Any
        /// towerMasterVO passed in is replaced inside the callback by the master looked up from the
        /// loaded list, so only code decides the tower.
        /// </summary>
        public static void Load(TowerMasterVO towerMasterVO = null, Action callback = null, AreaMasterVO openAreaPoint = null, TowerChestVO towerChestVO = null, int code = 1, bool force = false)
        {
            App.proxy.towerProxy.Load((masters) =>
            {
                App.proxy.towerProxy.EnterTower(code, (towerVO) =>
                {
                    // Find returns null if no master has this code, and later lines read
                    // towerMasterVO.code and is_event, so code must match a loaded master.
                    towerMasterVO = masters.Find((a) => { return a.code == code; });
                    // The map opens on the tower's most recent region, which also picks the
                    // background image.
                    var regionMasterVO = towerVO.LatestRegionMaster();
                    // Only regions whose tower_code matches this tower are passed to the module.
                    var allRegionMasterVOList = App.core.regionMasterDic.Values.Where(a => a.tower_code == towerMasterVO.code).ToList();
                    // The module's map info is active only when no area info screen is about to be
                    // opened; with openAreaPoint set, the info screen takes that role instead.
                    var mapInfoActive = openAreaPoint == null;

                    App.sceneLoader.LoadSceneAsync("TowerMap", (SceneControllerBase controller) =>
                        {
                            // This first callback adds the background path to the load list, so
                            // the second callback can read the loaded asset under the same key
                            // from assetBundleNameToAssetMap.
                            App.sceneLoader.loadAssetBundleNameList.Add(regionMasterVO.bg_image_path);
                        }, (SceneControllerBase controller) =>
                        {
                            var towerMapController = controller as TowerMapSceneController;
                            // The cast assumes the asset stored under bg_image_path is a
                            // Texture2D.
                            var texture2D = (Texture2D)App.sceneLoader.assetBundleNameToAssetMap[regionMasterVO.bg_image_path];
                            towerMapController._towerMapModule.Initialize(allRegionMasterVOList, regionMasterVO, texture2D, towerMasterVO, mapInfoActive, towerChestVO);

                            if (callback != null) callback();
                            // Opens the info screen for the given area after the module is
                            // initialised, since it needs the map's region data.
                            if (openAreaPoint != null)
                            {
                                towerMapController._towerMapModule.OpenAreaInfoScreen(regionMasterVO, openAreaPoint);

                            }

                            // Tutorial 106 is skipped for event towers and for players who have
                            // already unlocked it.
                            if (!towerMasterVO.is_event)
                            {
                                if (!App.core.playerVO.IsUnlockTutorial(106))
                                {
                                    // Touch is blocked before Show and unblocked only in Show's
                                    // second callback, so the map can't be used while the tutorial
                                    // is being prepared.
                                    TutorialPlayer.Instance.SetNotTouchModal(true);
                                    AppProxy.Instance.tutorialProxy.Show(106, (TutorialVO tutorialVO) =>
                                    {
                                        TutorialPlayer.Instance.Init(tutorialVO, null);
                                    }, () =>
                                    {
                                        TutorialPlayer.Instance.SetNotTouchModal(false);

                                    });
                                }
                            }

                        }, true, false, force);
                });
            }, true);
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

        /// <summary>
        /// Base cleanup runs first, then the tower map module is disposed; OnQuitCompleteLocal
        /// reaches the same path.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            _towerMapModule.Dispose();
        }
    }
}
