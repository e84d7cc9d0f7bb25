/*
 * Shows one line of the purchase confirmation list: either a bundled item with its icon and count,
 * or a stone count set by PaymentPackConfirmWindow.
 */
using UnityEngine;
using UnityEngine.UI;

using Jalriren.Core;
using Jalriren.VO;
using Jalriren.SceneController;

namespace Scenes.Shared
{
    public class PaymentConfirmListItem : MonoBehaviour
    {
        [SerializeField]
        private ItemIcon _itemIcon;

        [SerializeField]
        private Text _numText;

        public void Initialize(ItemVO itemVO, int subscribable_days = 0)
        {
            _itemIcon.SetItemIcon(itemVO.master);
            // For subscription packs the count gets a per-day prefix. With 30 days, an item named
            // X and num 2, the line is "30" plus the daily text, then a newline, then "X×2".
            _numText.text = (subscribable_days == 0 ? string.Empty : (subscribable_days.ToString() + "日間毎日\n") ) + itemVO.master.name + "×" + itemVO.num;
        }

        public void SetPowerText(int num, bool isOmake)
        {
            if(isOmake)
            {
                _numText.text = "神霊石(おまけ)×" + num;
            }
            else
            {
                _numText.text = "神霊石×" + num;
            }
        }
    }
}
