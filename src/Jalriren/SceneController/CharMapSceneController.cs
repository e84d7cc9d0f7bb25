/*
 * Controls the character map scene. Load finds the region master whose required_shikihime_code
 * matches the given code and queues its background image for loading. It then loads the scene
 * asynchronously and, once the scene is ready, starts the map module with just that region and its
 * texture. returnThisScene reloads the scene for the same region, using the code kept on the
 * module's regionMaster. Quitting disposes the base controller and then the map module.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalriren.Core;
using Jalriren.VO;
using Scenes.WorldMap;
using UnityEngine;

namespace Jalriren.SceneController
{
	public class CharMapSceneController : SceneControllerBase
	{
		[SerializeField]
		MapModule _mapModule;

		#region SceneControllerBase abstracts 

		public override string sceneName
		{
			get { return SceneName.CharMap; }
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
					Load (_mapModule.regionMaster.required_shikihime_code);
				};
			}
		}

		public override bool ableToReturnButton
		{
			get { return true; }
		}
		#endregion

		#region package static members
		public static void Load (int shikihimeCode, Action callback = null)
		{
			// The first region in dictionary order with a matching code is used.
			RegionMasterVO regionMasterVO = App.core.regionMasterDic.Values.FirstOrDefault (vo => vo.required_shikihime_code == shikihimeCode);
			
			List<RegionMasterVO> allRegionMasterVOList = new List<RegionMasterVO>();
			// The map module is given a list holding only this one region.
			allRegionMasterVOList.Add(regionMasterVO);
			

			App.sceneLoader.LoadSceneAsync (SceneName.CharMap, controller =>
			{
				// This runs before loading and adds the background path to the loader's list. The
				// after-load callback reads the asset back from assetBundleNameToAssetMap under
				// the same path, so the two keys must match.
				App.sceneLoader.loadAssetBundleNameList.Add (regionMasterVO.bg_image_path);
			}, controller =>
			{
                // Tutorial 104 runs only while the player has not unlocked it. Touch is blocked
                // until the tutorial's closing callback turns the block off.
                if (!App.core.playerVO.IsUnlockTutorial(104))
                {
                    TutorialPlayer.Instance.SetNotTouchModal(true);
                    AppProxy.Instance.tutorialProxy.Show(104, tutorialVO =>
                    {
                        TutorialPlayer.Instance.Init(tutorialVO);
                    }, () =>
                    {
                        TutorialPlayer.Instance.SetNotTouchModal(false);
                    });
                }

				var controllerInstance = controller as CharMapSceneController;
				var bgTexture = (Texture2D) App.sceneLoader.assetBundleNameToAssetMap[regionMasterVO.bg_image_path];
				controllerInstance._mapModule.Initialize (allRegionMasterVOList, regionMasterVO, bgTexture, true);

				// The caller's callback runs last, after the map module has been initialized.
				if (callback != null)
				{
					callback ();
				}
			});
		}
			#endregion


		#region onClick event
		public void OnClickHelpButton()
		{
			App.webView.Show(ServerConfig.Instance.siteHost + "/help/show_05", "ヘルプ");
		}
		#endregion

		#region overrides
		protected override void Awake()
		{
			base.Awake();
		}

		protected override void OnQuitCompleteLocal()
		{
			Dispose();
		}
		#endregion
		
		#region Dispose

		
		public override void Dispose()
		{
			base.Dispose();
			_mapModule.Dispose();
		}

		#endregion

	}
}
