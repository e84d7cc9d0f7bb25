/*
 * Shows the confirmation dialog for buying a shop item in a chosen count. Initialize fills the
 * icons, names and currency amounts, works out the largest count the player can buy and hooks up
 * the plus and minus hold buttons. Every change to _buyNum goes through UpdateDescription, which
 * redraws the prompt, the total price and which buttons are enabled. Buying passes the avatar
 * level and the count to the caller's callback, then closes the window, and Dispose destroys its
 * GameObject.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System;
using Jalriren.SceneController;
using Jalriren.Core;
using Jalriren.VO;
using Scenes.Shared;
using Jalriren.UI;

namespace Scenes.Shop
{
	public class BuyConfirmationWindow : WindowBase
	{
		[SerializeField] ShopItemIcon _buyItemIcon;
		[SerializeField] ItemIcon _buyItemHaveIcon;
		[SerializeField] ItemIcon _currencyNeedIcon;
		[SerializeField] ItemIcon _currencyHaveIcon;
		[SerializeField] Text _itemTitleName;
		[SerializeField] Text _itemTextName;
		[SerializeField] Text _haveItemNumTitle;
		[SerializeField] Text _haveItemNum;
		[SerializeField] Text _needCurrencyNum;
		[SerializeField] Text _haveCurrencyNum;
		[SerializeField] GameObject _nonContentText;
		[SerializeField] GameObject _unitFrameGO;
		[SerializeField] Transform _unitListParent;
		[SerializeField] GameObject _unitFaceIconPrefab;

		/// <summary>
		/// Set only in Initialize's avatar branch; for every other item it stays 0 when it is
		/// passed to the buy callback.
		/// </summary>
		int _avatarLevel;
		Action<int, int> _buyItem;
		ShopItemVO _shopItemVO;
		ItemMasterVO _itemMasterVO;
		const float FIRST_UPDATE_TIME = 0.5f;
		/// <summary>
		/// MAX_UPDATE_TIME is the floor of the repeat delay, so it sets the fastest repeat rate.
		/// </summary>
		const float MAX_UPDATE_TIME = 0.01f;
		/// <summary>
		/// The repeat delay starts at FIRST_UPDATE_TIME and shrinks by 0.098 per step, clamped at
		/// MAX_UPDATE_TIME, so the delays run 0.5, 0.402, 0.304, 0.206, 0.108, then 0.01; both hold
		/// buttons share this field.
		/// </summary>
		float _updateTime = FIRST_UPDATE_TIME;
		[SerializeField] ShadingButton _rightButton;
		/// <summary>
		/// True between press and release; OnRight checks it so that a queued repeat does nothing
		/// once the button is released.
		/// </summary>
		bool _pushingRightButton;
		[SerializeField] ShadingButton _leftButton;
		bool _pushingLeftButton;
		[SerializeField] Text _buyNumText;
		/// <summary>
		/// Upper bound for _buyNum, set once in Initialize.
		/// </summary>
		int _maxCount;
		/// <summary>
		/// The chosen purchase count starts at 1 and is kept within 1.._maxCount by AbleToLeft and
		/// AbleToRight, but it stays at 1 when _maxCount is 0.
		/// </summary>
		int _buyNum;

		public void Initialize(ItemMasterVO currencyItemMasterVO, ShopItemVO shopItemVO, Action<int, int> buy)
		{
			_shopItemVO = shopItemVO;
			// The item master is looked up in the global table by item_code, and its kind decides
			// the branches below.
			_itemMasterVO = App.core.itemMasters[shopItemVO.item_code];
			_buyItemIcon.Initialize(shopItemVO);
			// Owned avatar case: the "have" column shows the avatar's level instead of a count,
			// found by matching the avatar master's appearance_code.
			if (_itemMasterVO.kind == 130 && _itemMasterVO.have_num != 0)
			{
				_haveItemNumTitle.text = "レベル";
				var avatarVO = App.core.playerVO.avatars.Find(a => a.master.appearance_code == MasterVO.Instance.AvatarMasterDic[_itemMasterVO.kind_code].appearance_code);
				_haveItemNum.text = avatarVO.master.level.ToString();
				_avatarLevel = avatarVO.master.level;
			}
			else
			{
				_haveItemNum.text = _itemMasterVO.have_num.ToString();
				// The owned-item icon is activated and filled only for kinds other than 130 and
				// 120; for those two kinds it is left untouched.
				if (_itemMasterVO.kind != 130 && _itemMasterVO.kind != 120)
				{
					_buyItemHaveIcon.gameObject.SetActive(true);
					_buyItemHaveIcon.SetItemIcon(_itemMasterVO);
				}
			}
			_itemTitleName.text = _itemMasterVO.name;
			_itemTextName.text = _itemMasterVO.name;
			if (shopItemVO.quantity > 1)
			{
				_itemTextName.text += "×" + shopItemVO.quantity.ToString();
			}
			_currencyNeedIcon.SetItemIcon(currencyItemMasterVO);
			_currencyHaveIcon.SetItemIcon(currencyItemMasterVO);

			// Format "{0:#,0}" adds group separators, e.g. 12345 becomes 12,345.
			_needCurrencyNum.text = string.Format("{0:#,0}", shopItemVO.price);
			_haveCurrencyNum.text = string.Format("{0:#,0}", currencyItemMasterVO.have_num);
			_buyItem = buy;
			_buyNum = 1;

			// 購入可能な最大数を求める
			_maxCount = currencyItemMasterVO.have_num / shopItemVO.price;
			// あと何個商品を購入できるか(購入回数が0回無制限のものは超えることもある)
			if(shopItemVO.stock < _maxCount && shopItemVO.limit_count != 0)
			{
				// Example: 1000 owned at a price of 300 gives 3, and with stock 2 and a nonzero
				// limit_count the cap becomes 2; with limit_count 0 the stock cap is skipped.
				_maxCount = shopItemVO.stock;
			}
			// アバター、ガチャチケット
			if(_itemMasterVO.kind == 130 || _itemMasterVO.kind == 1)
			{
				// These kinds are capped at one per purchase regardless of funds.
				_maxCount = 1;
			}

			// The handlers are assigned rather than added, so calling Initialize again replaces
			// them instead of stacking them.
			_rightButton.onPressed = OnClickRight;
			_rightButton.onReleased = UpRight;
			_pushingRightButton = false;
			_leftButton.onPressed = OnClickLeft;
			_leftButton.onReleased = UpLeft;
			_pushingLeftButton = false;
			// Builds the initial prompt and sets the button states for a count of 1.
			UpdateDescription();

			if (_itemMasterVO.kind == 999)
			{
				// For kind 999, also lists the units whose next enhancement step needs this item.
				CreateEnhancementUnitList(_itemMasterVO.code);
			}
		}

		void UpdateDescription()
		{
			// The text is rebuilt from the name on every call, so the appended count never
			// accumulates.
			_itemTextName.text = _itemMasterVO.name;
			if (_shopItemVO.quantity > 1)
			{
				_itemTextName.text += "×" + _shopItemVO.quantity;
			}
			_itemTextName.text += "を<color=red>" + _buyNum + "</color>個\n購入しますか？";

			// 購入個数によって、必要なコインを変更
			_needCurrencyNum.text = string.Format("{0:#,0}", _shopItemVO.price * _buyNum);
			// The buttons are re-evaluated after each change, so reaching 1 or _maxCount disables
			// the matching side.
			_rightButton.interactable = AbleToRight();
			_leftButton.interactable = AbleToLeft();

			_buyNumText.text = _buyNum.ToString();
		}

		/// <summary>
		/// 加算ボタンを押している間、加算速度を上げる
		/// </summary>
		public void OnClickRight()
		{
			_pushingRightButton = true;
			// Resetting the delay on each fresh press restarts the slow-then-fast ramp.
			_updateTime = FIRST_UPDATE_TIME;
			OnRight();
		}

		public void OnRight()
		{
			// ボタンが押せなかったら終わる
			if (!AbleToRight()) return;

			// When the cap is reached, the check above returns before Invoke, which ends the
			// repeat chain.
			if (!_pushingRightButton) return;
			_buyNum++;
			UpdateDescription();
			// Schedules the next step by method name through MonoBehaviour.Invoke; the chain
			// continues until the cap is hit or UpRight cancels it.
			Invoke("OnRight", _updateTime);
			_updateTime -= 0.098f;
			if (MAX_UPDATE_TIME > _updateTime)
			{
				_updateTime = MAX_UPDATE_TIME;
			}
		}

		public void UpRight()
		{
			// Cancels the pending repeat so that releasing the button stops counting at once.
			if (IsInvoking("OnRight")) CancelInvoke("OnRight");
			_pushingRightButton = false;
		}

		/// <summary>
		/// 減算ボタンを押している間、減算速度を上げる
		/// </summary>
		public void OnClickLeft()
		{
			// _updateTime is shared with the plus button, so a press on either side restarts the
			// ramp.
			_updateTime = FIRST_UPDATE_TIME;
			_pushingLeftButton = true;
			OnLeft();
		}

		public void OnLeft()
		{
			// ボタンが押せなかったら終わる
			if (!AbleToLeft()) return;

			if (!_pushingLeftButton) return;
			_buyNum--;
			UpdateDescription();
			// Mirrors OnRight: the chain stops when _buyNum reaches 1 or UpLeft cancels it.
			Invoke("OnLeft", _updateTime);
			_updateTime -= 0.098f;
			if (MAX_UPDATE_TIME > _updateTime)
			{
				_updateTime = MAX_UPDATE_TIME;
			}
		}

		public void UpLeft()
		{
			if (IsInvoking("OnLeft")) CancelInvoke("OnLeft");
			_pushingLeftButton = false;
		}

		/// <summary>
		/// 加算ボタンのONOFF判定処理
		/// </summary>
		bool AbleToRight()
		{
			// Also false when _maxCount is 0 or below, which keeps the count at 1.
			if (_maxCount <= _buyNum)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// 減算ボタンのONOFF判定処理
		/// </summary>
		bool AbleToLeft()
		{
			if (1 >= _buyNum)
			{
				return false;
			}
			return true;
		}

		void CreateEnhancementUnitList(int itemCode)
		{
			// For each owned unit, looks only at its single next enhancement level and checks
			// whether any item that level requires is itemCode.
			foreach (var unitVO in App.core.unitVOs)
			{
				// Collects all enhancement masters for this unit's shikihime_code, in dictionary
				// order.
				var enhMasterList = App.core.enhancementMasterDic.Values.Where(vo => vo.shikihime_code == unitVO.shikihime_code).ToList();
				var currentEnhanceLevel = enhMasterList.FirstOrDefault(vo => vo.code == unitVO.enhancement_code).level;
				// This is 1 if a higher level exists and 0 otherwise, so the filter below keeps
				// levels in (current, current+1]: at level 3 it keeps only level 4, and a maxed
				// unit keeps none.
				var enhanceCount = enhMasterList.Exists(vo => vo.level > currentEnhanceLevel) ? 1 : 0;
				var enhancementVOs = enhMasterList.Where(vo => vo.level > currentEnhanceLevel &&
				                                               !(vo.level > currentEnhanceLevel + enhanceCount)).ToList();

				bool include = false;
				foreach (EnhancementMasterVO vo in enhancementVOs)
				{
					foreach(EnhanceItemVO item in vo.requireItemVOs)
					{
						// The inner break stops at the first match, and the outer check then skips
						// the remaining levels.
						if (item.itemVO.item_code != itemCode) continue;
						include = true;
						break;
					}
					if (include) break;
				}

				if (include)
				{
					var iconObj = Instantiate(_unitFaceIconPrefab);
					var icon = iconObj.GetComponent<UnitFaceIcon>();
					icon.Initialize(unitVO);
					// worldPositionStays false keeps the prefab's local layout under the list
					// parent.
					icon.transform.SetParent(_unitListParent, false);
				}
			}

			// childCount counts every child of the parent, so the empty message shows only when
			// nothing at all sits under it.
			if (_unitListParent.childCount == 0)
			{
				_nonContentText.SetActive(true);
			}
			_unitFrameGO.SetActive(true);
		}

		public void OnClickBuyButton()
		{
			// The caller receives the avatar level first (0 unless it was set in Initialize) and
			// the count second.
			_buyItem(_avatarLevel, _buyNum);
			AnimationClose();
		}

		public void OnClickCancelButton()
		{
			AnimationClose();
		}

		protected override void Dispose()
		{
			base.Dispose();
			Destroy(gameObject);
		}
	}
}
