/*
 * Shows a help window that lists one entry per shop help master row and turns each entry into a
 * jump to another part of the game. Each entry receives OnClickFunctionButton, which maps the
 * entry's function value to a navigation handler. Every handler first starts the window's close
 * animation. It then loads another scene, opens a raid menu on the main overlay, or starts the
 * payment shop flow.
 */
using UnityEngine;
using System.Linq;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.SceneController;
using UnityEngine.Events;
using UnityEngine.UI;
using Scenes.Shared;
using Scenes.Matching;

namespace Scenes.Shop{
	public class ShopHelpWindow : WindowBase {

		[SerializeField]
		GameObject _paymentShopWindowPrefab;
		[SerializeField]
		Transform _listItemParent;
		[SerializeField]
		GameObject _shopHelpListItemPrefab;

		public ShopHelpWindow() {
		}

		public void Initialize() {
			// Entries are created in ascending sort order, so their sibling order under the list
			// parent follows the sort value; SetParent with false keeps each entry's prefab
			// layout.
			foreach (var master in App.core.shopHelpMasterDic.Values.OrderBy(a => a.sort)) {
				ShopHelpListItem listItem = Instantiate(_shopHelpListItemPrefab).GetComponent<ShopHelpListItem>();
				listItem.Initialize(master,OnClickFunctionButton);
				listItem.transform.SetParent(_listItemParent,false);
			}
		}

		/// <summary>
		/// A function value with no case falls to default and does nothing, so the window stays
		/// open.
		/// </summary>
		void OnClickFunctionButton(ShopHelpMasterVO.FUNCITON funciton) {
			switch (funciton) {
				case ShopHelpMasterVO.FUNCITON.TO_NORMAL_AREA:
					OnClickGoWolrdMap();
					break;
				case ShopHelpMasterVO.FUNCITON.TO_GACHA:
					OnClickGoGacha();
					break;
				case ShopHelpMasterVO.FUNCITON.TO_TOWER:
					OnClickGoTower();
					break;
				case ShopHelpMasterVO.FUNCITON.TO_PAYMENT_SHOP:
					OnClickGoPaymentShop();
					break;
				case ShopHelpMasterVO.FUNCITON.TO_PRODUCE:
					OnClickGoProduce();
					break;
				case ShopHelpMasterVO.FUNCITON.TO_TODAY_RAID:
					OnClickGoTodayRaidBattle();
					break;
				case ShopHelpMasterVO.FUNCITON.TO_BOSS_RAID:
					OnClickGoNormalRaidBattle();
					break;
				case ShopHelpMasterVO.FUNCITON.TO_GUILD_HUNT:
					OnClickGoGuildHunt();
					break;
				case ShopHelpMasterVO.FUNCITON.TO_SPEED_RUN:
					OnClickGoSpeedRun();
					break;
				default:
				break;
			}
		}

		public void OnClickGoWolrdMap() {
			OnClickCloseButton();
			WorldMapSceneController.Load();
		}

		public void OnClickGoPaymentShop() {
			OnClickCloseButton();

            // The window is created before the branch so both paths can use it; with ageType -1 it
            // is opened modally, otherwise only its OpenPaymentShopBuyWindow is called and the
            // window itself is not opened.
            PaymentShopAgeWindow paidPowerShopWindow = Instantiate(_paymentShopWindowPrefab).GetComponent<PaymentShopAgeWindow>();

            //生年月日未登録の場合
            if (SavableSingleton<AgeVerification>.Instance.ageType == -1)
            {
                WindowManager.OpenWithModal(paidPowerShopWindow);
            }
            else
            {
                paidPowerShopWindow.OpenPaymentShopBuyWindow();
            }
		}

		public void OnClickGoGacha() {
			OnClickCloseButton();
			GachaMenuSceneController.Load();
		}

		public void OnClickGoProduce() {
			OnClickCloseButton();
			ProduceMenuSceneController.Load();
		}

		public void OnClickGoTower() {
			OnClickCloseButton();
			TowerMapSceneController.Load();
		}

		public void OnClickGoTodayRaidBattle() {
			OnClickCloseButton();
			MainOverlayController MainOverlay = SceneLoader.Instance.mainOverlay;
			// Both raid handlers pass 0 and EASY and differ only in the menu value: today's boss
			// list here, the normal boss list in the next handler.
			MainOverlay.OpenRaidMenuScreen(RaidMenuScreen.Menu.TODAY_BOSS_LIST, 0, RaidMasterVO.Difficulty.EASY);
		}

		public void OnClickGoNormalRaidBattle() {
			OnClickCloseButton();
			MainOverlayController MainOverlay = SceneLoader.Instance.mainOverlay;
			MainOverlay.OpenRaidMenuScreen(RaidMenuScreen.Menu.NORMAL_BOSS_LIST, 0, RaidMasterVO.Difficulty.EASY);
		}

		public void OnClickGoGuildHunt() {
			OnClickCloseButton();
			// The two garden handlers differ only in which of the last two flags is true: the
			// third here, the second for speed run.
			GardenSceneController.LoadMyGarden(false, false, true);
		}

		public void OnClickGoSpeedRun() {
			OnClickCloseButton();
			GardenSceneController.LoadMyGarden(false, true, false);
		}

		public void OnClickCloseButton() {
			AnimationClose();
		}

		/// <summary>
		/// Destroys the whole window object after the base cleanup.
		/// </summary>
		protected override void Dispose() {
			base.Dispose();
			Destroy(this.gameObject);
		}
	}
}
