/*
 * Runs the shop screen. Initialize connects the cabinet and the entrances through callbacks,
 * subscribes the currency counter to the category's currency item, and shows the NPC cut-in; it
 * builds the entrances last. Refresh rebuilds the entrances and reloads the current category's
 * items after an exchange. Selecting some codes can open exchange windows for gold coins or
 * surplus katagami, and the spirit ranking medal currency swaps the speech bubble for the medal
 * check panel. Dispose releases the entrances and the currency subscription.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.SceneController;
using Jalriren.UI;
using Scenes.Shared;
using UniRx;
using Scenes.Event;

namespace Scenes.Shop{
	public class ShopModule : MonoBehaviour {

		[SerializeField]
		ShopCabinet _shopCabinet;
		[SerializeField]
		ShopEntrances _shopEntrances;
		[SerializeField]
		GameObject _shopHelpWindowPrefab;

		[SerializeField]
		Text _serif;
		[SerializeField]
		GameObject _serifFrameGO;

		[SerializeField]
		CutInOut _faceSceneCutInOut;

		[SerializeField]
		GameObject _exchangeGoldWindow;
        [SerializeField]
        GameObject _exchangeKatagamiWindow;
		[SerializeField]
		GameObject _paidPowerShopWindowPrefab;

		[SerializeField]
		SpiritRankingMashiroCheck _mashiroCheck;

		NpcMasterVO _pickedNpc;
		/// <summary>
		/// Set in Initialize; Dispose disposes it and clears it to null, so a second Dispose skips
		/// it.
		/// </summary>
		IDisposable _currencyItemNumTextSubscription;
		const int SPIRIT_RANKING_MEDAL_CODE = 75; //霊々ランキング メダル

		public void Initialize(ShopCategoryMasterVO category,ShopMasterVO currentShopMaster) {
			// The NPC is fixed to master key 3, and its code is used for every voice and cut-in
			// lookup in this module.
			_pickedNpc = App.core.npcMasterDic[3];

			_shopCabinet.Initialize(
				Refresh,
				() => {
					PlayVoice(103);
				});
			// Both int callbacks forward a code: CheckExchange may open an exchange window, and
			// MashiroCheck toggles the medal panel.
			_shopEntrances.Initialize(
				category.code,
				_shopCabinet.SetCurrencyItemNumText,
				_shopCabinet.ViewShopItems,
				new System.Action<int>((int code) => {
					CheckExchange(code);
					}),
				new System.Action<int>((int code) => {
					MashiroCheck(code);
					})
				);
			_shopEntrances.OpenShopInfo(category);
			// ObserveEveryValueChanged polls have_num every frame and pushes each change to the
			// cabinet's counter text; it follows only the currency item of the category passed in
			// here.
			_currencyItemNumTextSubscription = App.core.itemMasters[category.currency_item_code].ObserveEveryValueChanged(a => a.have_num).Subscribe(_shopCabinet.SetCurrencyItemNumText);

			_shopCabinet.SetRefreshTime(currentShopMaster);

			MashiroCheck(category.currency_item_code);
            CutinNpcFaceIcon();

			//エントランスはクリックやられたらオブジェクト生成なので最後に
			_shopEntrances.CreateShopEntrance(_shopCabinet.SetRefreshTime);
		}

		public void CheckExchange(int code) {
			switch (code) {
				case 201:
					// Both coins are looked up by kind; the exchange window opens only if either
					// count is above zero, and on completion the shop refreshes without clearing
					// the entrance cache.
					ItemMasterVO largeCoin = App.core.itemMasters.FirstOrDefault(a => a.Value.kind == (int)ItemMasterVO.ITEM_KIND.LARGE_GOLD_COIN).Value;
					ItemMasterVO smallCoin = App.core.itemMasters.FirstOrDefault(a => a.Value.kind == (int)ItemMasterVO.ITEM_KIND.SMALL_GOLD_COIN).Value;
					if (largeCoin.have_num > 0 || smallCoin.have_num > 0)
					{
						OpenExchangeGoldWindow(largeCoin, smallCoin, () => Refresh(false));
					}
					break;
				case 991:
					CheckExchangeSoul();

					break;
			}
		}

		/// <summary>
		/// 商店娘の顔をカットイン
		/// </summary>
		void CutinNpcFaceIcon() {
			_serifFrameGO.SetActive(true);  //吹き出し
			(_faceSceneCutInOut.transform as RectTransform).anchoredPosition = new Vector2(600,-190);

			//NPCの台詞作成
			int voiceKindEnum = 101; //おはよう
			int npcCode = _pickedNpc.code;
			VoiceMasterVO.LoadVoiceAndNpcGameObject(voiceKindEnum, 0, npcCode, 1, 
				(voice, npcPrefab) => {
					SoundManager.Instance.PlayVoice(voice.voice_path, -1);
					GameObject npcGO = Instantiate(npcPrefab);
					npcGO.transform.SetParent(_faceSceneCutInOut.transform, false);
					_faceSceneCutInOut.StartFadeIn(0.4f, new Vector2(368,-190));
				},
				message => {
					_serif.text = message; //吹き出し書き換え
				},
			false);
		}

		/// <summary>
		/// Reads the current category code before rebuilding the entrances, then uses that category
		/// to update the medal panel and refresh time and to show its items from the cache; true
		/// also clears the entrances' cache first.
		/// </summary>
		public void Refresh(bool clearCache) {
			if (clearCache) {
				_shopEntrances.ClearCache();
			}
			int currentCategoryCode = _shopEntrances.currentCategoryCode;
			_shopEntrances.CreateShopEntrance(_shopCabinet.SetRefreshTime);
			ShopCategoryMasterVO currentCategoryVO = ShopCategoryMasterVO.FindByCode(currentCategoryCode);
			MashiroCheck(currentCategoryVO.currency_item_code);
			_shopCabinet.SetRefreshTime(currentCategoryVO.FindShopMaster());
			_shopEntrances.GetCache(currentCategoryCode, vos => _shopCabinet.ViewShopItems(vos, currentCategoryVO));
		}

		public void OpenExchangeGoldWindow(ItemMasterVO largeCoin,ItemMasterVO smallCoin,Action callback) {
			ExchangeGoldWindow exchangeGoldWindow = Instantiate(_exchangeGoldWindow).GetComponent<ExchangeGoldWindow>();
			exchangeGoldWindow.Initialize(
				largeCoin,
				smallCoin,
				money => {
					App.proxy.shopProxy.ExchangeGoldCoins(
						() => {
							// In the completion callback, any held coin stacks are set to zero
							// locally and the received money is added to the player before the
							// refresh callback runs.
							if (smallCoin.have_num != 0) {
								ItemVO item = App.core.items.Find(x => x.item_code == smallCoin.code);
								item.num = 0;
							}
							if (largeCoin.have_num != 0) {
								ItemVO item = App.core.items.Find(x => x.item_code == largeCoin.code);
								item.num = 0;
							}
							App.core.playerVO.money += money;
							callback();
						}
					);
				}
			);
			WindowManager.OpenWithModal(exchangeGoldWindow);
		}

        void CheckExchangeSoul() {
            List<ItemVO> surplusKatagamiList = new List<ItemVO>();

            // Collects at most one katagami stack with a nonzero count for each owned unit at
            // rarity 5, because Find returns only the first match.
            foreach (UnitVO unitVO in App.core.unitVOs) {
                if (unitVO.rarity == 5) {
                    ItemVO surplusKatagami = App.core.items.Find(x => x.master.kind == (int)ItemMasterVO.ITEM_KIND.KATAGAMI && x.master.kind_code == unitVO.shikihime_code && x.num != 0);
                    if (surplusKatagami != null) {
                        surplusKatagamiList.Add(surplusKatagami);
                    }            
                }
            }

            if (surplusKatagamiList.Count != 0) {
                OpenExchangeSoulWindow(surplusKatagamiList);
            }
        }

        public void OpenExchangeSoulWindow(List<ItemVO> surplusKatagamiList) {
            ExchangeKatagamiWindow exchangeKatagamiWindow = Instantiate(_exchangeKatagamiWindow).GetComponent<ExchangeKatagamiWindow>();
            // This window is opened before Initialize, the reverse of the help and paid power shop
            // windows.
            WindowManager.OpenWithModal(exchangeKatagamiWindow);
            exchangeKatagamiWindow.Initialize(surplusKatagamiList, () => Refresh(false));
        }

		void PlayVoice(int voiceKindEnum) {
			int npcCode = _pickedNpc.code;
			VoiceMasterVO.LoadVoice(voiceKindEnum, 0, npcCode, voice => {
				SoundManager.Instance.PlayVoice(voice.voice_path, -1);
				_serif.text = voice.message;
			}, false);

		}


		public void OnClickShopHelp() {
			ShopHelpWindow window = Instantiate(_shopHelpWindowPrefab).GetComponent<ShopHelpWindow>();
			window.Initialize();
			WindowManager.OpenWithModal(window);
		}

		public void OnClickPaidPowerShop() {
			PaidPowerShopWindow window = Instantiate(_paidPowerShopWindowPrefab).GetComponent<PaidPowerShopWindow>();
			window.Initialize();
			WindowManager.OpenWithModal(window);
		}

		/// <summary>
		/// Disposes the entrances first, then ends and clears the currency subscription.
		/// </summary>
		public void Dispose () {
			_shopEntrances.Dispose();
			if (_currencyItemNumTextSubscription != null) {
				_currencyItemNumTextSubscription.Dispose();
				_currencyItemNumTextSubscription = null;
			}
		}

		public void MashiroCheck(int code) {
			// For the spirit ranking medal currency, the speech bubble is hidden and the medal
			// panel is filled when the used medal count arrives; any other code hides the panel
			// and shows the bubble again.
			if (code == SPIRIT_RANKING_MEDAL_CODE) {
				_mashiroCheck.gameObject.SetActive(true);
				_serifFrameGO.SetActive(false);

				App.proxy.spiritRankingProxy.GetUsedMedalNum((medalNum) => {
					_mashiroCheck.SetData(medalNum);
				});
			} else {
				_mashiroCheck.gameObject.SetActive(false);
				_serifFrameGO.SetActive(true);
			}
		}
	}
}
