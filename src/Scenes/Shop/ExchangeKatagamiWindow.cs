/*
 * Confirms exchanging all listed katagami items. Initialize fills the scroll list and shows the
 * summed count. The exchange button runs the server exchange, then reloads the inventory, and only
 * after that closes the window and runs the callback.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Jalriren.VO;
using Jalriren.SceneController;
using Scenes.Shared;
using Jalriren.Core;
using Jalriren.UI;

namespace Scenes.Shop
{
	public class ExchangeKatagamiWindow : WindowBase
	{
		[SerializeField]
		KatagamiListScrollView _katagamiListScrollView;
		[SerializeField]
		Text _exchageKatagamiNum;

		int _soulNum;
		System.Action _callback;

		public void Initialize(List<ItemVO> itemVOs, System.Action callback)
		{
			_callback = callback;
			_katagamiListScrollView.Init(itemVOs);
			// Sums num over every item; an empty list shows 0.
			_soulNum = itemVOs.Sum(x => x.num);
			_exchageKatagamiNum.text = string.Format("{0:#,0}", _soulNum);
		}

		public void OnClickExchangeButton()
		{
			App.proxy.shopProxy.ExchangeSouls(() => { App.proxy.inventoryProxy.LoadInventory(() => { AnimationClose(); _callback(); }); });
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
