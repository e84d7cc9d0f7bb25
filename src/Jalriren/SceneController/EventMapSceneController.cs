/*
 * Loads the event map scene for one event and picks which region it shows. The event is fetched
 * through the proxy first. Its region masters and the chosen region's background image are then
 * handed to the scene's map module once the scene has loaded. The scene can optionally open an
 * area's info screen straight away. Quitting the scene disposes the map module along with the base
 * controller.
 */
using System.Linq;
using Jalriren.Core;
using Jalriren.VO;
using Scenes.WorldMap;
using UnityEngine;

namespace Jalriren.SceneController
{
    /// <summary>
    /// イベントマップ シーンコントローラ
    /// </summary>
    public class EventMapSceneController : SceneControllerBase
    {
        #region Serialize Field

        [SerializeField]
        MapModule _mapModule;

        #endregion Serialize Field

        #region Load Method

        /// <summary>
        /// The callback runs after the map module is initialised. Nothing visible happens for an
        /// area whose code is past the event's current area.
        /// </summary>
        public static void Load(int eventCode, System.Action callback = null, int regionCode = -1, AreaMasterVO openAreaPoint = null)
        {
            App.proxy.eventProxy.Load(eventCode, (eventVO) =>
            {
                RegionMasterVO regionMasterVO = null;

                // Every region of the event is collected, not only the reachable ones, so the map
                // module gets the full set alongside the selected region.
                var allEventRegionMasterVOs = App.core.regionMasterDic.Values
                    .Where((master) => master.event_code == eventVO.event_code)
                    .ToList();

                {
                    var areaCode = eventVO.current_area_code;
                    var regionCode_ = App.core.areaMasterDic[areaCode].region_code;

                    // A requested region is only honoured if it is not beyond the region of the
                    // event's current area. For example, if the current area is in region 3, a
                    // request for 5 shows region 3 and a request for 2 shows region 2; -1 means
                    // "use the current area's region".
                    if (regionCode == -1 || regionCode > regionCode_)
                    {
                        regionMasterVO = App.core.regionMasterDic[regionCode_];
                    }
                    else
                    {
                        regionMasterVO = App.core.regionMasterDic[regionCode];
                    }
                }

                App.sceneLoader.LoadSceneAsync(
                    "EventMap",
                    (SceneControllerBase controller)  =>
                    {
                        // The path registered here is the same key read from
                        // assetBundleNameToAssetMap in the next callback, so the lookup there
                        // depends on this registration.
                        App.sceneLoader.loadAssetBundleNameList.Add(regionMasterVO.bg_image_path);
                    },
                    (SceneControllerBase controller) =>
                    {
                        var form = controller as EventMapSceneController;

                        var bgImageTex = (Texture2D)App.sceneLoader.assetBundleNameToAssetMap[regionMasterVO.bg_image_path];
                        form._mapModule.Initialize(allEventRegionMasterVOs, regionMasterVO, bgImageTex, true);

                        if (callback != null) callback();

                        if (openAreaPoint != null)
                        {
                            // Only areas up to the event's current area code are opened, so an
                            // area not yet reached is silently ignored.
                            if (openAreaPoint.code <= eventVO.current_area_code)
                            {
                                form._mapModule.OpenAreaInfoScreen(regionMasterVO, openAreaPoint);
                            }
                        }
                    }, true, true, false);
            });
        }


        #endregion Load Method

        public override string sceneName
        {
            get
            {
                return "EventMap";
            }
        }

        public override string bgmName
        {
            get
            {
                return "storymap01";
            }
        }

        public override System.Action returnThisScene
        {
            get
            {
                return () =>
                {
                    // This reloads with default arguments, so returning shows the current area's
                    // region rather than whatever region was being viewed.
                    Load(_mapModule.regionMaster.event_code);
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

        protected override void Awake()
        {
            base.Awake();
        }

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
