/*
 * Scene controller for the sub-story map. Static Load enters the sub-story through the proxy,
 * picks which region to show, records currentSubStoryCode and loads the scene. The first scene
 * callback queues the region background bundle; the second initializes MapModule with every region
 * of the sub-story and that texture, runs the caller's callback, and may open an area info screen.
 * Quitting resets currentSubStoryCode to -1 and disposes the module.
 */
using System;
using UnityEngine;
using UniLinq;
using Jalriren.Core;
using Jalriren.Core.AssetBundle;
using Jalriren.SceneController;
using Jalriren.VO;
using Scenes.WorldMap;

namespace Jalriren.SceneController {
	public class SubStoryMapSceneController : SceneControllerBase {

		[SerializeField]
		private MapModule _mapModule;

		public override string sceneName { get { return "SubStoryMap"; } }

		public override string bgmName { get { return "storymap01"; } }

		/// <summary>
		/// Returning reloads the same sub-story with force true, using the sub_story_code of the
		/// region currently shown by the module.
		/// </summary>
		public override Action returnThisScene { 
			get { 
				return () => {
					SubStoryMapSceneController.Load(_mapModule.regionMaster.sub_story_code, force:true);
				};
			}
		}



		public override bool ableToReturnButton {
			get { return true; }
		}

		public static void Load(int subStoryCode, Action callback = null, int regionCode = -1, AreaMasterVO openAreaPoint = null, bool force = false) {

			Core.App.proxy.subStoryProxy.EnterSubStory(subStoryCode, (SubStoryVO subStoryVO) => {

				RegionMasterVO regionMasterVO = null;
				// Every region whose sub_story_code matches the entered sub-story, passed whole to
				// MapModule.
				var allSubStoryRegionMasterVOs = Core.App.core.regionMasterDic.Values.Where((RegionMasterVO master) => master.sub_story_code == subStoryVO.sub_story_code).ToList();
				int currentAreaCode = subStoryVO.current_area_code;
				int regionCodeFromServer = Core.App.core.areaMasterDic[currentAreaCode].region_code;

				// The requested region is used only if it does not exceed the server's current
				// one; regionCode 5 with server region 3 shows 3, and the default -1 also shows
				// the server region.
				if (regionCode == -1 || regionCode > regionCodeFromServer) {
					regionMasterVO = Core.App.core.regionMasterDic[regionCodeFromServer];
				} else {
                 regionMasterVO = Core.App.core.regionMasterDic[regionCode];
				}

				Core.App.core.currentSubStoryCode = subStoryCode;

				Core.App.sceneLoader.LoadSceneAsync(
					"SubStoryMap",
					(controller) => {
						// The path queued here is read back from assetBundleNameToAssetMap in the
						// second callback, so it must be registered first.
						Core.App.sceneLoader.loadAssetBundleNameList.Add(regionMasterVO.bg_image_path);

					},
					(controller) => {
						var c = controller as SubStoryMapSceneController;
						var bg = (Texture2D)Core.App.sceneLoader.assetBundleNameToAssetMap[regionMasterVO.bg_image_path];
						c._mapModule.Initialize(allSubStoryRegionMasterVOs, regionMasterVO, bg, true);

						if (callback != null) {
							callback();
						}

						// The area screen opens only for an area already reached, meaning its code
						// is at most current_area_code.
						if (openAreaPoint != null && openAreaPoint.code <= subStoryVO.current_area_code) {
							c._mapModule.OpenAreaInfoScreen(regionMasterVO, openAreaPoint);
						}
					},
					modal: true,
					showTips: true,
                    force: force
				);
			});
		}

		protected override void Awake()
		{
			base.Awake();
		}

        protected override void OnQuitCompleteLocal()
        {
            // -1 marks no active sub-story; SubStoryMenuScreen compares against this value to
            // decide whether Load is forced.
            Core.App.core.currentSubStoryCode = -1;
            Dispose();
        }

		public override void Dispose()
		{
			base.Dispose();
			_mapModule.Dispose();
		}
	}//class
}//namespace
