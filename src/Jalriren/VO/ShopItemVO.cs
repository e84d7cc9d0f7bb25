/*
 * Shop item entry with purchase counts, price, limit and sold-out time.
 */
using Jalriren.Core;
using System;

namespace Jalriren.VO
{
    [Serializable]
    public class ShopItemVO
    {
        public int id;
        public int item_code;
        public int quantity;
        public int count;
        public int limit_count;
        public int price;
        public string sold_at;

        public void SoldOut() { this.sold_at = App.Now.ToString(); }
        /// <summary>
        /// For limit_count 5 and count 3, stock is 2.
        /// </summary>
        public int stock { get { return this.limit_count - this.count; } }
    }
}
