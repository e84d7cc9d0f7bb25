/*
 * Fills one reward cell: it looks up the item master by code for the icon and writes the amount
 * after a multiplication sign.
 */
using Jalriren.VO;
using Scenes.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.SceneController
{
    /// <summary>
    /// ビンゴの報酬1つ分：アイテムのアイコンと個数。
    /// </summary>
    public class BingoReward : MonoBehaviour
    {
        [SerializeField] private ItemIcon _itemIcon;
        [SerializeField] private Text _amountText;

        public void SetData(int itemCode, int amount)
        {
            _itemIcon.SetItemIcon(MasterVO.Instance.ItemMasterDic[itemCode]);
            _amountText.text = "×" + amount;
        }
    }
}
