/*
 * Keeps the shared item list in App.core.items in step with the server and applies item grants
 * locally. LoadInventory fetches the full list and passes it to UpdateItemVOs, which replaces
 * matching entries, appends new ones and drops any the server no longer lists. AddItemVOs sends
 * money, power and AP into player fields instead of the item list, while ReduceItem and
 * GetItemTotalNum adjust or read counts by item code.
 */
using Jalriren.Core;
using Jalriren.Util;
using Jalriren.VO;
using LitJson;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Jalriren.Proxy
{
	public class InventoryProxy : BaseProxy
	{
		public InventoryProxy ()
		{
			
		}
		
		/// <summary>
		/// アイテム一覧の取得
		/// </summary>
		public void LoadInventory (System.Action callback)
		{
			loader.GetJSON ("/api/inventories.json", null, (json) => {
				// The list is merged before callback runs, so the callback sees the updated items.
				UpdateItemVOs(json);
				callback();
			}, null, null, true, true, false);
		}
		
		/// <summary>
		/// アイテムデータを更新
		/// </summary>
		/// <param name="json">Json.</param>
		public void UpdateItemVOs (JsonData json)
		{
			
			List<ItemVO> itemVOs = new List<ItemVO>();
			
			
			
			// First pass: each incoming item replaces the entry with the same item_code in place,
			// keeping its position, or is appended. Example: local [A, B] and server [B', C] give
			// [A, B', C] after this pass.
			for (int i = 0; i < json.Count; i++) {
				ItemVO itemVO = BuildItemVO (json [i]);
				itemVOs.Add(itemVO);
				bool existItemVO = false;
				for (int n =0; n < App.core.items.Count; n++)
				{
					ItemVO vo = App.core.items[n];
					
					if (vo.item_code == itemVO.item_code)
					{
						App.core.items[n] = itemVO;
						existItemVO = true;
						break;
					}
				}
				
				if (!existItemVO)
				{
					App.core.items.Add(itemVO);
				}
			}
			
			// Second pass walks backwards so RemoveAt does not shift indexes still to be visited;
			// in the example A is missing from the server list and is removed, leaving [B', C].
			for (int i = App.core.items.Count - 1; i >=0; i--)
			{
				var item = App.core.items[i];
				var existItem = itemVOs.Find(x => x.item_code == item.item_code);
				if (existItem == null)
				{
					App.core.items.RemoveAt(i);
				}
			}
		}
		
		/// <summary>
		/// アイテムデータを直接追加
		/// </summary>
		/// <param name="item_code">Item_code.</param>
		/// <param name="num">Number.</param>
		public void AddItemVO (int item_code, int num)
		{
			List<ItemVO> itemVOs = new List<ItemVO>();
			// A single grant is wrapped in a one-element list so it follows the same routing as
			// AddItemVOs.
			ItemVO itemVO = new ItemVO();
			itemVO.item_code = item_code;
			itemVO.num = num;
			
			itemVOs.Add(itemVO);
			
			AddItemVOs(itemVOs);
		}

        //受け取ったアイテムをプレイヤーに付与する処理
        public void AddItemVOs(List<ItemVO> itemVOs)
        {
            foreach (ItemVO itemVO in itemVOs)
            {
                // Money and AP are added to the player and then passed to CheckLimitOver; power is
                // added to point without that call. None of these three kinds enters the item
                // list.
                if (itemVO.master.kind == (int)ItemMasterVO.ITEM_KIND.MONEY)
                {
                    App.core.playerVO.money += itemVO.num;
                    App.core.playerVO.CheckLimitOver();
                }
                else if (itemVO.master.kind == (int)ItemMasterVO.ITEM_KIND.POWER)
                {
                    App.core.playerVO.point += itemVO.num;
                }
                else if (itemVO.master.kind == (int)ItemMasterVO.ITEM_KIND.AP)
                {
                    App.core.playerVO.ap += itemVO.num;
                    App.core.playerVO.CheckLimitOver();
                }
                else if (App.core.items.Exists(vo => vo.item_code == itemVO.item_code))
                {
                    App.core.items.FirstOrDefault(vo => vo.item_code == itemVO.item_code).num += itemVO.num;
                }
                else
                {
                    ItemVO addItemVO = new ItemVO();
                    addItemVO.copyFrom(itemVO);
                    App.core.items.Add(addItemVO);
                }
            }
        }

        /// <summary>
        /// Reduces the item.
        /// </summary>
        /// <param name="item_code">Item_code.</param>
        /// <param name="num">Number.</param>
        public void ReduceItem (int item_code, int num)
		{
			ItemMasterVO itemMaster = App.core.itemMasters[item_code];
				
			ItemVO itemVO = App.core.items.FirstOrDefault(vo => vo.item_code == item_code);
			// The count is reduced in place on the shared entry, so GetItemTotalNum reflects it at
			// once.
			itemVO.num -= num;
			
		}
		
		/// <summary>
		/// アイテムの合計を取得する
		/// </summary>
		/// <returns>The item total number.</returns>
		/// <param name="code">Code.</param>
		public static int GetItemTotalNum (int code)
		{
			// An item code with no entry counts as zero.
			ItemVO itemVO = App.core.items.FirstOrDefault(vo => vo.item_code == code);
			if (itemVO != null)
          {
              return itemVO.num;
          }
          return 0;
		}
	}
}
