/*
 * Renders one shop item card and decides what a tap on it does. Initialize resolves the item's
 * master data and fills the name, price, stock and icon. It then either marks the card sold out or
 * checks ownership rules for keyrings, katagami and avatars, and a failed check sets a warning and
 * grays the card. A tap on an unsold card shows the warning text if one is set. Otherwise BuyCheck
 * compares the player's currency count with the price and either invokes the buy callback or
 * reports how much is missing.
 */
using UnityEngine;
using System.Linq;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.SceneController;
using UnityEngine.Events;
using UnityEngine.UI;
using Scenes.Shared;

namespace Scenes.Shop{
	public class ShopItem : ItemIcon {

		/// <summary>
		/// NONE lets a tap go on to the price check; the other two values block buying and select
		/// the warning text.
		/// </summary>
		public enum BUY_WARNING {
			NONE,
			NOT_HAVE,
			RARITY_MAX
		}

        [SerializeField]
		Text _mainText;
		[SerializeField]
		ItemIcon _needCurrencyIcon;
		[SerializeField]
		Text _needCurrencyNum;
		[SerializeField]
		Button _itemButton;
		[SerializeField]
		GameObject _soldOutModalGO;
		[SerializeField]
		GameObject _warningModalGO;
		[SerializeField]
		Button _detailButton;
		[SerializeField]
		ShopItemIcon _shopItemIcon;
		[SerializeField]
		Text _stockText;
		[SerializeField]
		Material _grayScale;

		ShopItemVO _shopItemVO;
		ItemMasterVO _currencyItemMaster;
		System.Action _openBuyWindow;
		/// <summary>
		/// Reset to NONE at the start of each Initialize and changed only by SetWarning; the click
		/// handler reads it when the tap happens, not when it is attached.
		/// </summary>
		BUY_WARNING _warning;

		public ShopItem() {
		}

		public void Initialize(ShopItemVO shopItemVO, ShopCategoryMasterVO category, System.Action OpenBuyWindow, System.Action<ItemMasterVO> OpenItemInfoWindow) {
			_shopItemVO = shopItemVO;
			_openBuyWindow = OpenBuyWindow;
			_warning = BUY_WARNING.NONE;

			ItemMasterVO itemMaster = null;
			if (App.core.itemMasters.Keys.Contains(_shopItemVO.item_code)) {
				itemMaster = App.core.itemMasters[_shopItemVO.item_code];
			}
			// An item code with no master entry logs the code and returns, so the card gets no
			// text, icon or click handler.
			if (itemMaster == null) {
				Debug.Log(_shopItemVO.item_code);
				return;
			}

			SetDetailButton(itemMaster, OpenItemInfoWindow);
			_shopItemIcon.Initialize(shopItemVO);
			_mainText.text = itemMaster.name;

			_currencyItemMaster = App.core.itemMasters[category.currency_item_code];
			_needCurrencyIcon.SetItemIcon(_currencyItemMaster);
			// The #,0 format adds group separators, so a price of 12345 shows as 12,345.
			_needCurrencyNum.text = string.Format("{0:#,0}", _shopItemVO.price);

			// A limit_count of 0 means unlimited stock; any other value shows the remaining stock
			// count followed by a counter suffix.
			if (shopItemVO.limit_count == 0) {
				_stockText.text = "無制限";
			} else {
				_stockText.text = string.Format("{0:#,0}", _shopItemVO.stock) +"回";
			}
			// The stock row is hidden for keyrings and avatars, the same two kinds that get a
			// detail button.
			_stockText.transform.parent.gameObject.SetActiveEx(itemMaster.kind != (int)ItemMasterVO.ITEM_KIND.KEYRING && itemMaster.kind != (int)ItemMasterVO.ITEM_KIND.AVATAR);

			// A non-null sold_at marks the item as bought out: the button is disabled, and neither
			// the warning check nor the click listener is set up.
			if (_shopItemVO.sold_at != null) {
				_itemButton.interactable = false;
				_soldOutModalGO.SetActive(true);
				gameObject.FindDeep("Bg").GetComponent<Image>().material = _grayScale;
			} else {
				CheckWarning(itemMaster);
				_itemButton.onClick.AddListener(() =>{
					if (_warning != BUY_WARNING.NONE) {
						//1.未所持警告
						//2.レアリティMAXの警告
						string warningMessage = string.Empty;
						switch (_warning) {
							case BUY_WARNING.NOT_HAVE:
								warningMessage = "この式姫を所持していないため購入できません。";
								break;
							case BUY_WARNING.RARITY_MAX:
								warningMessage = "この式姫のレアリティが既に最大になっているため購入できません。";
								break;
							default:
								break;
						}
						ConfirmWindow confirmWindow = ConfirmWindow.Build(
							"確認",
							warningMessage,
							null,
							"閉じる"
						);
						WindowManager.OpenWithModal(confirmWindow);
					} else {
						BuyCheck();
					}
				});
			}
		}
		
		void BuyCheck() {
			int currencyItemNum = _currencyItemMaster.have_num;
			if (CheckCanBuyItem(currencyItemNum)) {
				
				_openBuyWindow.Invoke();

			} else {
				// Example: a price of 500 with 320 held gives a deficiency of 180 in the message.
				int deficiency = _shopItemVO.price - currencyItemNum;
				string warningMessege = "足りません";
				// The counting suffix is added only when the currency is neither money nor power.
				if (CurrencyIsItem()) {
					warningMessege = "個" + warningMessege;
				}
				ConfirmWindow confirmWindow = ConfirmWindow.Build(
					"確認",
					_currencyItemMaster.name + "が" +
					deficiency +
					warningMessege,
					null,
					"閉じる"
				);
				WindowManager.OpenWithModal(confirmWindow);
			}
		}

		/// <summary>
		/// Only keyrings and avatars get their detail button shown and wired; for other kinds the
		/// button is left as the prefab has it.
		/// </summary>
		void SetDetailButton(ItemMasterVO buyItemMaster,System.Action<ItemMasterVO> OpenDetailWindow) {
			if (buyItemMaster.kind == (int)ItemMasterVO.ITEM_KIND.KEYRING || buyItemMaster.kind == (int)ItemMasterVO.ITEM_KIND.AVATAR) {
				_detailButton.gameObject.SetActive(true);
				_detailButton.onClick.AddListener(() =>{
					OpenDetailWindow.Invoke(buyItemMaster);
				});
			}
		}

		/// <summary>
		/// At most one warning is set per call, because each case reaches SetWarning at most once;
		/// item kinds other than these three never warn.
		/// </summary>
		void CheckWarning(ItemMasterVO itemMasterVO) {
			UnitVO targetUnitVO = null;
			switch (itemMasterVO.kind) {
				//鍵は式姫いらない場合がある
				case (int)ItemMasterVO.ITEM_KIND.KEYRING:
					int requiredHimeCode = MasterVO.Instance.KeyRingMasterDic[itemMasterVO.kind_code].required_shikihime_code;
					// Both -1 and MATERIAL_ONLY_REQUIRED_CODE skip the ownership lookup, so the
					// key can be bought without owning anyone.
					if (requiredHimeCode == -1 || requiredHimeCode == KeyRingMasterVO.MATERIAL_ONLY_REQUIRED_CODE) {
						break;
					}
					targetUnitVO = UnitVO.FindByShikihimeCode(MasterVO.Instance.KeyRingMasterDic[itemMasterVO.kind_code].required_shikihime_code);
					if (targetUnitVO == null) {
						SetWarning(BUY_WARNING.NOT_HAVE);
					}
					break;
				case (int)ItemMasterVO.ITEM_KIND.KATAGAMI:
					targetUnitVO = UnitVO.FindByShikihimeCode(itemMasterVO.kind_code);
					if (targetUnitVO == null) {
						SetWarning(BUY_WARNING.NOT_HAVE);
					} else {
						// Rarity 5 acts as the cap: an owned unit already at 5 blocks the katagami
						// purchase.
						if (targetUnitVO.rarity == 5) {
							SetWarning(BUY_WARNING.RARITY_MAX);
						}
					}
					break;
				//式姫いるはずだが一応
				case (int)ItemMasterVO.ITEM_KIND.AVATAR:
					targetUnitVO = UnitVO.FindByShikihimeCode(MasterVO.Instance.AvatarMasterDic[itemMasterVO.kind_code].shikihime_code);
					if (targetUnitVO == null) {
						SetWarning(BUY_WARNING.NOT_HAVE);
					}
					break;
				default:
					break;
			}
		}

		void SetWarning(BUY_WARNING reason) {
			_warningModalGO.SetActive(true);
			gameObject.FindDeep("Bg").GetComponent<Image>().material = _grayScale;
			_warning = reason;
		}

		bool CheckCanBuyItem(int currencyItemNum) {//購入価格チェック
			return currencyItemNum >= _shopItemVO.price;
		}

		bool CurrencyIsItem() {
			return _currencyItemMaster.kind != (int)ItemMasterVO.ITEM_KIND.MONEY &&
				_currencyItemMaster.kind != (int)ItemMasterVO.ITEM_KIND.POWER;
		}
		bool CurrencyIsPoint() {
			return _currencyItemMaster.kind == (int)ItemMasterVO.ITEM_KIND.POWER;
		}
	}
}
