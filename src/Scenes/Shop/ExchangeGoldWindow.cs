/*
 * Lets the player turn owned large and small coin items into gold. Initialize shows each coin only
 * if some are owned, adds up their worth using each master's kind_code as the value per coin, and
 * stores the total. The exchange button passes that total to the caller's callback and closes the
 * window.
 */
using Jalriren.Core;
using System.Linq;
using Jalriren.SceneController;
using Jalriren.VO;
using Scenes.Shared;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Scenes.Shop
{
    public class ExchangeGoldWindow : WindowBase
    {
        [SerializeField] ItemIcon _largeGoldIcon;
        [SerializeField] ItemIcon _smallGoldIcon;
        [SerializeField] ItemIcon _moneyIcon;
        [SerializeField] Text _haveLargeGoldNum;
        [SerializeField] Text _haveSmallGoldNum;
        [SerializeField] Text _exchangeGoldNum;

        Action<int> _changeGold;
        int _exchageMoneyNum;

        public void Initialize(ItemMasterVO largeCoinMaster, ItemMasterVO smallCoinMaster, Action<int> change)
        {
            // A coin with zero owned has its icon hidden rather than showing 0.
            if(largeCoinMaster.have_num > 0)
            {
                _largeGoldIcon.SetItemIcon(largeCoinMaster);
                _haveLargeGoldNum.text = largeCoinMaster.have_num.ToString();
            }
            else
            {
                _largeGoldIcon.gameObject.SetActive(false);
            }
            if (smallCoinMaster.have_num > 0)
            {
                _smallGoldIcon.SetItemIcon(smallCoinMaster);
                _haveSmallGoldNum.text = smallCoinMaster.have_num.ToString();
            }
            else
            {
                _smallGoldIcon.gameObject.SetActive(false);
            }

            _haveSmallGoldNum.text = smallCoinMaster.have_num.ToString();
            // The first item master of kind 6 supplies the gold icon; if several match, dictionary
            // enumeration order decides which one is used.
            var gold = App.core.itemMasters.FirstOrDefault(a => a.Value.kind == 6).Value;
            _moneyIcon.SetItemIcon(gold);
            // Example: 3 large coins with kind_code 1000 and 5 small coins with kind_code 100 give
            // 3000 + 500 = 3500.
            int exchangeLargeGold = largeCoinMaster.have_num * largeCoinMaster.kind_code;
            int exchangeSmallGold = smallCoinMaster.have_num * smallCoinMaster.kind_code;
            _exchageMoneyNum = exchangeLargeGold + exchangeSmallGold;
            _exchangeGoldNum.text = string.Format("{0:#,0}" , _exchageMoneyNum);
            _changeGold = change;
        }

        public void OnClickExchangeButton()
        {
            _changeGold(_exchageMoneyNum);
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
