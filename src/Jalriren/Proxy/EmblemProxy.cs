/*
 * Sends emblem equip, unequip, produce, compose and favorite requests through the inherited
 * loader, and in each success handler mirrors the server's change in App.core.playerVO.emblems
 * before calling the caller's callback. Equip, unequip and compose first collect the ids of the
 * units whose emblems change, ask unitProxy.LoadSelfUnits to reload those units, and patch the
 * local emblem list only inside that reload's completion. Produce deducts the recipe's items from
 * the inventory, then replaces or appends the returned emblem. Each request passes errorCallBack
 * through to the loader.
 */
using System;
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.VO;
using LitJson;
using System.Linq;
using Jalriren.Util;

namespace Jalriren.Proxy
{
	public class EmblemProxy : BaseProxy
	{
		public EmblemProxy()
		{	
		}

		public void EquipEmblem(int unit_id , int emblem_id , Action callback , AppLoader.ErrorCallback errorCallBack = null )
		{
			JsonData json = new JsonData();

			json ["unit_id"] = unit_id;

			List<int>  unit_ids = new List<int> ();

            unit_ids.Add (unit_id);

            // A non-zero unit_id means the emblem is already on another unit, so that unit is
            // reloaded as well; for example, emblem 7 on unit 3 equipped to unit 5 gives unit_ids
            // [5, 3].
            int target_unit_id = App.core.playerVO.emblems.Find (p => p.id == emblem_id).unit_id;

            if (target_unit_id != 0) {
				unit_ids.Add (target_unit_id);
			}

			loader.PostJSON
			( 
				"/api/emblems/" + emblem_id + "/equip.json", 
				json, 
				delegate(JsonData j)
				{	
					// The clear has to come before the assign: if emblem 7 is already on unit 5,
					// the first Find returns emblem 7 and sets it to 0, and the second Find sets
					// it back to 5; in the reverse order it would end at 0.
					App.proxy.unitProxy.LoadSelfUnits (() => {

                        EmblemVO unitEmblemVO = App.core.playerVO.emblems.Find( t => t.unit_id == unit_id );

                        if (unitEmblemVO != null)
                        {
                            unitEmblemVO.unit_id = 0;
                        }

                        EmblemVO equipEmblemVO = App.core.playerVO.emblems.Find( t => t.id == emblem_id );
                        if (equipEmblemVO != null)
                        {
                            equipEmblemVO.unit_id = unit_id;
                        }

                        callback.Invoke();
                    }, unit_ids );

				}, 
				errorCallBack ,
				false
			);

		}

        public void UnEquipEmblem(int unit_id, int emblem_id,  Action callback, AppLoader.ErrorCallback errorCallBack = null)
        {
            JsonData json = new JsonData();

            json ["unit_id"] = unit_id;

			List<int>  unit_ids = new List<int> ();

            unit_ids.Add (unit_id);

            loader.PostJSON
            ( 
                "/api/emblems/" + emblem_id + "/unequip.json", 
                json, 
                delegate(JsonData j)
                {	
					App.proxy.unitProxy.LoadSelfUnits (() => {

                        // Only the emblem's own link is cleared, and only the unequipping unit is
                        // reloaded.
                        EmblemVO unitEmblemVO = App.core.playerVO.emblems.Find( t => t.id == emblem_id );

                        if (unitEmblemVO != null)
                        {
                            unitEmblemVO.unit_id = 0;
                        }

                        callback.Invoke();
                    }, unit_ids);
                }, 
                errorCallBack ,
                false
            );

        }

        public void ProduceEmblem(EmblemProductMasterVO emblemProductMasterVO, Action<EmblemVO, bool> callback, AppLoader.ErrorCallback errorCallBack = null)
		{
			JsonData json = new JsonData();

			json["emblem_product_code"] = emblemProductMasterVO.code;

			loader.PostJSON
			(
				"/api/emblems/produce.json",
				json,
				delegate(JsonData js)
				{
					// Each required item is reduced by its listed num, and only after the server
					// has accepted the request.
					foreach ( EmblemProductItemMasterVO productItemMasterVO in emblemProductMasterVO.required_item_masters )
					{
						App.proxy.inventoryProxy.ReduceItem ( productItemMasterVO.itemVO.item_code, productItemMasterVO.itemVO.num );
					}

					EmblemVO newEmblemVO = new EmblemVO ();
                    bool rankUped = false;

                    // When the response is null, no emblem is stored and callback is not invoked.
                    if(js != null) {
						newEmblemVO = BuildVO<EmblemVO>(js);

						// An id that is already owned means an existing emblem was upgraded, so it
						// is replaced in place with rankUped true; a new id is appended with
						// rankUped false.
						int index = App.core.playerVO.emblems.FindIndex( vo => vo.id == newEmblemVO.id );

						if ( index != -1 )
						{
							App.core.playerVO.emblems[index] = newEmblemVO;
                            rankUped = true;

                            // If the upgraded emblem is on a loaded unit, that unit is reloaded
                            // before the callback so its data reflects the new emblem.
                            if( App.core.unitVOs.FirstOrDefault( vo => vo.id == newEmblemVO.unit_id ) != null ) 
                            {
                                List<int> unit_ids = new List<int>();

                                unit_ids.Add(newEmblemVO.unit_id);

                                App.proxy.unitProxy.LoadSelfUnits(() =>
                                {
                                    callback.Invoke(newEmblemVO, rankUped);
                                }, unit_ids);
                            } else {
                                callback.Invoke(newEmblemVO, rankUped);
                            }

                        }
						else
						{
							App.core.playerVO.emblems.Add(newEmblemVO);
                            callback.Invoke(newEmblemVO, rankUped);
                        }
					}
				},
				errorCallBack,
				false
			);
		}

        public void ComposeEmblem(int base_emblem_id , List<int> target_emblem_ids , Action callback , AppLoader.ErrorCallback errorCallBack = null )
		{
			JsonData json = new JsonData();

			json ["emblem_ids"] = target_emblem_ids.ToJsonData();

			List<int>  unit_ids = new List<int> ();

			// The holders of the base emblem and of every consumed emblem are gathered so that
			// each unit that loses or changes an emblem gets reloaded.
			int target_unit_id = App.core.playerVO.emblems.Find (p => p.id == base_emblem_id).unit_id;

			if (target_unit_id != 0) {
				unit_ids.Add (target_unit_id);
			}
				
			foreach (int target_emblem_id in target_emblem_ids)
			{
                EmblemVO emblemVO = App.core.playerVO.emblems.Find(p => p.id == target_emblem_id);
				target_unit_id = emblemVO.unit_id;

				if (target_unit_id != 0) {
					unit_ids.Add (target_unit_id);
				}
			}

			loader.PostJSON
			( 
				"/api/emblems/" + base_emblem_id + "/compose.json", 
				json, 
				delegate(JsonData j)
				{	

					// If none of the emblems is equipped, the list is patched at once without a
					// reload. For example, with base 10 and targets [11, 12], emblems 11 and 12
					// are removed and emblem 10 is overwritten from the response.
					if ( unit_ids.Count != 0 )
					{
						App.proxy.unitProxy.LoadSelfUnits (() => {

							App.core.playerVO.emblems.RemoveAll(a => target_emblem_ids.Contains(a.id));

							App.core.playerVO.emblems.Find (a => a.id == base_emblem_id).CopyFrom (BuildVO<EmblemVO>(j));

							callback.Invoke ();

						}, unit_ids );
					}
					else 
					{
						App.core.playerVO.emblems.RemoveAll(a => target_emblem_ids.Contains(a.id));

						App.core.playerVO.emblems.Find (a => a.id == base_emblem_id).CopyFrom (BuildVO<EmblemVO>(j));

						callback.Invoke ();
					}
				}, 
				errorCallBack ,
				false
			);

		}

        public void SetFavorite(EmblemVO emblemVO, Action callback, AppLoader.ErrorCallback errorCallBack = null )
		{
			JsonData json = new JsonData();

			// The emblem id goes in the path and the body is empty.
			loader.PostJSON
			( 
				"/api/emblems/" + emblemVO.id + "/favorite.json", 
				json, 
				delegate(JsonData j)
				{	

					// The flag is set on the passed object, so every holder of that same reference
					// sees the change.
					emblemVO.favorited = true;
					callback.Invoke ();
				}, 
				errorCallBack ,
				false
			);

		}

        public void SetUnFavorite(EmblemVO emblemVO, Action callback, AppLoader.ErrorCallback errorCallBack = null )
		{
			JsonData json = new JsonData();

			loader.PostJSON
			( 
				"/api/emblems/" + emblemVO.id + "/unfavorite.json", 
				json, 
				delegate(JsonData j)
				{	
					emblemVO.favorited = false;
					callback.Invoke ();
				}, 
				errorCallBack ,
				false
			);

		}
	}
}
