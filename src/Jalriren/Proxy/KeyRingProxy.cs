/*
 * Carries out key ring actions (equip, unequip, compose, sell, expand, favorite) on the server and
 * then mirrors the result in App.core.playerVO.keyRings. Calls that can change which unit holds a
 * ring first collect the affected unit ids from local state, post the request, and on success
 * reload those units through unitProxy.LoadSelfUnits, patching the local ring records inside that
 * reload's callback. The caller's callback therefore runs only after both the request and the unit
 * reload have finished, and error callbacks go straight to the loader.
 */
using UnityEngine;
using Jalriren.VO;
using System.Collections.Generic;
using LitJson;
using System.Linq;
using Jalriren.Util;
using Jalriren.Core;

namespace Jalriren.Proxy
{
	public class KeyRingProxy : BaseProxy
	{
		public KeyRingProxy ()
		{
			
		}
		
		/// <summary>
		/// マジックキー装着
		/// </summary>
		public void EquipKeyRing (int position, int unit_id, int keyRing_id, System.Action callback, AppLoader.ErrorCallback errorCallBack = null)
		{
			JsonData param = new JsonData ();
			param ["unit_id"] = unit_id;
			param ["position"] = position;
			
			// The target unit, plus the unit now holding this ring if any, are the units whose
			// data must be reloaded after the move.
			List<int> unit_ids = new List<int>();
			
			unit_ids.Add(unit_id);
			
			var keyRingVO = App.core.playerVO.keyRings.Find(a => a.id == keyRing_id);
			
			// A unit_id of 0 means the ring is not equipped, so no previous holder is added.
			int equip_unit_id = keyRingVO.unit_id;
			
			if (equip_unit_id != 0)
			{
				unit_ids.Add(equip_unit_id);
			}
			
			loader.PostJSON ("/api/key_rings/" + keyRing_id + "/equip.json", param, (json) => {
				App.proxy.unitProxy.LoadSelfUnits(() => {
					/////手持ちのキーリングから変更したい場所と同じキーリングと変更しようとしているユニットをnullにする
					var target = App.core.playerVO.keyRings.Find(x => x.position == position && x.unit_id == unit_id);
					// Clearing whichever ring sat in this slot of this unit keeps one ring per
					// slot, and doing it before the write below means re-equipping the same ring
					// ends up set. Example: ring 7 at position 2 on unit 10, equipping ring 9
					// there sets ring 7 to 0/0 and ring 9 to 2/10.
					if (target != null)
					{
						target.position = 0;
						target.unit_id = 0;
					}
					
					/////指定したキーリングにdataを書き込む
					target = App.core.playerVO.keyRings.Find(x => x.id == keyRing_id);
					if (target != null)
					{
						target.position = position;
						target.unit_id = unit_id;
					}
					
					callback();
				}, unit_ids);
			},errorCallBack, false, null, true, true, false);
		}
		
		/// <summary>
		/// マジックキーをデッキから外す
		/// </summary>
		/// <param name="keyRing_id">Key ring_id.</param>
		/// <param name="callback">Callback.</param>
		public void UnEquipKeyRing (int unit_id, int keyRing_id, System.Action callback, AppLoader.ErrorCallback errorCallBack = null)
		{
			JsonData param = new JsonData ();
            param ["unit_id"] = unit_id;

            List<int> unit_ids = new List<int>();
			
			// Only the unit losing the ring needs reloading.
			unit_ids.Add(unit_id);
			
			loader.PostJSON ("/api/key_rings/" + keyRing_id + "/unequip.json"
			                 , param
			                 , (json) => {
				App.proxy.unitProxy.LoadSelfUnits(() => {
					
					foreach(var a in App.core.playerVO.keyRings )
					{
						// Null entries in the ring list are skipped.
						if (a != null)
						{
							if (a.id == keyRing_id)
							{
								a.position = 0;
								a.unit_id = 0;
							}
						}
					}
					
					callback();
				}, unit_ids);
			},errorCallBack, false, null, true, true, false);
		}
		
		/// <summary>
		/// マジックキー重ね
		/// </summary>
		/// <param name="keyRing_id">Key ring_id.</param>
		/// <param name="target_keyRing_ids">Target key ring_idS.</param>
		/// <param name="callback">Callback.</param>
		public void ComposeKeyRing (int base_keyRing_id, List<int> target_keyRing_ids, System.Action callback, AppLoader.ErrorCallback errorCallBack = null)
		{
			var param = new JsonData ();
			param["key_ring_ids"] = target_keyRing_ids.ToJsonData ();
			
			List<int> unit_ids = new List<int>();
			
            // The base ring and each consumed ring may be equipped; their holders are gathered so
            // those units can be reloaded.
            var keyRingVO = App.core.playerVO.keyRings.Find(a => a.id == base_keyRing_id);
			int equip_unit_id = keyRingVO.unit_id;
			if (equip_unit_id != 0)
			{
				unit_ids.Add(equip_unit_id);
			}
			
			foreach(var target_keyRing_id in target_keyRing_ids)
			{
				keyRingVO = App.core.playerVO.keyRings.Find(a => a.id == target_keyRing_id);
				equip_unit_id = keyRingVO.unit_id;
				if (equip_unit_id != 0)
				{
					unit_ids.Add(equip_unit_id);
				}		
			}
			
			loader.PostJSON ("/api/key_rings/" + base_keyRing_id + "/compose.json"
			                 , param
			                 , (jsonData) => {
				// Both branches apply the same local update: consumed rings are removed and the
				// base ring takes the fields of the composed ring in the response. The unit reload
				// is skipped when no involved ring was equipped.
				if(unit_ids.Count != 0)
				{
					App.proxy.unitProxy.LoadSelfUnits(() => {
						
						/////相対するキーリングのデータを全て削除
						App.core.playerVO.keyRings.RemoveAll(a => target_keyRing_ids.Contains(a.id));
						
						/////指定したIDからデータを取得し　jsonからデータを渡す
						App.core.playerVO.keyRings.Find(a => a.id == base_keyRing_id).CopyFrom(App.proxy.keyRingProxy.BuildKeyRingVO(jsonData));
						
						callback();
					}, unit_ids);
				}
				else
				{
					/////相対するキーリングのデータを全て削除
					App.core.playerVO.keyRings.RemoveAll(a => target_keyRing_ids.Contains(a.id));
					
					/////指定したIDからデータを取得し　jsonからデータを渡す
					App.core.playerVO.keyRings.Find(a => a.id == base_keyRing_id).CopyFrom(App.proxy.keyRingProxy.BuildKeyRingVO(jsonData));
					callback();
				}
			},errorCallBack, false, null, true, true, false);
		}
		
		/// <summary>
		/// マジックキーの売却
		/// </summary>
		public void SellKeyRings (List<int> target_keyRing_ids, System.Action callback, AppLoader.ErrorCallback errorCallBack = null)
		{
			JsonData param = new JsonData ();
			param ["ids"] = target_keyRing_ids.ToJsonData ();
			
			List<int> unit_ids = new List<int>();
			// The VO references are kept so the sold rings can be removed from the list by
			// reference after the sale.
			List<KeyRingVO> keyRings = new List<KeyRingVO>();
			
			foreach (var target_keyRing_id in target_keyRing_ids)
			{
				var keyRingVO = App.core.playerVO.keyRings.Find(a => a.id == target_keyRing_id);
				int equip_unit_id = keyRingVO.unit_id;
				if (equip_unit_id != 0)
				{
					unit_ids.Add(equip_unit_id);
				}
				keyRings.Add(keyRingVO);
			}
			
			loader.PostJSON ("/api/key_rings/sell.json"
			                 , param
			                 , (json) => {
				
				// Looked up once before either branch; its count grows by each sold ring's
				// selling_item_num, so selling rings worth 3 and 5 adds 8.
				var keyRingSoul = App.core.items.FirstOrDefault(a => a.master.kind == (int)ItemMasterVO.ITEM_KIND.KEYRING_SOUL);
				if(unit_ids.Count != 0)
				{
					App.proxy.unitProxy.LoadSelfUnits(() => {
						foreach (var a in keyRings)
						{
							if (keyRingSoul != null)
							{
								keyRingSoul.num += a.master.selling_item_num;    
							}
							App.core.playerVO.keyRings.Remove(a);
						}
						// With no local soul entry there is nothing to increment, so the whole
						// inventory is reloaded and the callback is handed to LoadInventory
						// instead.
						if (keyRingSoul == null)
						{
							App.proxy.inventoryProxy.LoadInventory(callback);
						}
						else if (callback != null)
						{
							callback();
						}
						
						
					}, unit_ids);
				}
				else
				{
					foreach (var a in keyRings)
					{
						if (keyRingSoul != null)
						{
							keyRingSoul.num += a.master.selling_item_num;    
						}
						App.core.playerVO.keyRings.Remove(a);
					}
					
					if (keyRingSoul == null)
					{
						App.proxy.inventoryProxy.LoadInventory(callback);
					}
					else if (callback != null)
					{
						callback();
					}
				}
			},errorCallBack, false, null, true, true, false);
		}
		
		
		/// <summary>
		/// キーリング拡張
		/// </summary>
		public void Expand (System.Action callback, AppLoader.ErrorCallback errorCallBack = null)
		{
			loader.PostJSON ("/api/key_rings/expand.json", null, (json) => {
                // The point cost and the number of added slots come from master game data, and the
                // player is charged only after the server accepts; a cost of 50 and an expansion
                // of 5 take 50 points and raise max_key_ring_count by 5.
                int spentPoint = MasterVO.Instance.GameInfoVO.point_to_expand_key_ring_count;
                // The spent power is reported to the analytics tracker before the local deduction.
                AppsFlyerManager.Instance.trackSpentingPower(AppsFlyerManager.SpentPowerType.ExpandKeyRing, spentPoint);
				
				App.core.playerVO.point -= spentPoint;
				App.core.playerVO.max_key_ring_count += MasterVO.Instance.GameInfoVO.key_ring_count_to_be_expanded;
				callback ();
			},errorCallBack, false, null, true, true, false);
		}
		
		public void SetFavorite (KeyRingVO keyRingVO, System.Action callback, AppLoader.ErrorCallback errorCallBack = null)
		{
			JsonData param = new JsonData ();
			
			loader.PostJSON ("/api/key_rings/" + keyRingVO.id + "/favorite.json", param, (json) => {
				// The passed VO is changed directly, so every holder of that reference sees the
				// new flag.
				keyRingVO.favorited = true;
				callback ();
			},errorCallBack, false, null, true, true, false);
		}
		public void SetUnFavorite (KeyRingVO keyRingVO, System.Action callback, AppLoader.ErrorCallback errorCallBack = null)
		{
			JsonData param = new JsonData ();
			
			loader.PostJSON ("/api/key_rings/" + keyRingVO.id + "/unfavorite.json", param, (json) => {
				// Clears the flag on the same shared reference once the server confirms.
				keyRingVO.favorited = false;
				callback ();
			},errorCallBack, false, null, true, true, false);
		}
	}
}
