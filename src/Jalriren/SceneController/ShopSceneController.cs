/*
 * Loads the shop scene and hands control to its shop module. The static Load reads the shop master
 * data before the scene exists and passes two callbacks to the scene loader: the first adds each
 * shop's icon asset bundle path to the loader's list, and the second initializes the module with
 * the normal shop's category. Quitting the scene disposes the module before the base controller.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.SceneController;
using Scenes.Shop;
using Scenes.Event;
using System;

namespace Jalriren.SceneController{
	public class ShopSceneController : SceneControllerBase {

		public override string sceneName { get { return SceneName.SHOP; } }

		/// <summary>
		/// Returning to this scene runs Load again, which rebuilds the shop from master data and
		/// reopens the normal category.
		/// </summary>
		public override Action returnThisScene { get { return () => Load(); } }

		[SerializeField]
		ShopModule _shopModule;

		public override bool ableToReturnButton { get { return true; } }

		public override string bgmName { get { return "shop01"; } }

		protected override void Awake () {
			base.Awake();

			onBeforeEnter += () => {};

			onBeforeQuit += () => {};
		}

		/// <summary>
		///商店（一般）読み込み
		/// </summary>
		public static void Load() {

			// The shop (key 2) and category 201 are looked up before loading starts, so the
			// lambdas below capture these values; if no category has code 201, FirstOrDefault
			// gives null and that null is passed to Initialize.
			ShopMasterVO normalShopMasterVO = App.core.shopMasterDic[2];
			ShopCategoryMasterVO category = normalShopMasterVO.categories.FirstOrDefault(a => a.code == 201);//通常カテゴリ
			List<ShopMasterVO> shopMasterVOs = App.core.shopMasterDic.Values.ToList();
			App.sceneLoader.LoadSceneAsync(SceneName.SHOP,
				controller => {
					var _shopController = controller as ShopSceneController;
					_shopController.BuildLoadAsseBundleNameList(shopMasterVOs);
				}, controller => {
					var _shopController = controller as ShopSceneController;
					_shopController._shopModule.Initialize(category, normalShopMasterVO);
				}, true, true, false);
		}

		/// <summary>
		/// Appends one icon bundle path per shop master to the loader's shared list, in the same
		/// order as the master values.
		/// </summary>
		void BuildLoadAsseBundleNameList(List<ShopMasterVO> ShopMasterVOs) {
			ShopMasterVOs.ForEach(shopMaster => {
				SceneLoader.Instance.loadAssetBundleNameList.Add(shopMaster.asset_bundle_icon_path);
			});
		}

		protected override void OnQuitCompleteLocal () {
			Dispose();
		}

		/// <summary>
		/// The module is disposed first, which ends its currency subscription, and then the base
		/// controller.
		/// </summary>
		public override void Dispose () {
			_shopModule.Dispose();
			base.Dispose();
		}

	}
}
