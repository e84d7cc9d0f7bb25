/*
 * Posts enhancement changes for a unit, either to a chosen enhancement code or by using one item.
 * On success it rebuilds the unit from the response, deducts the consumed items from
 * App.core.items, swaps the rebuilt unit into App.core.unitVOs by id and returns it to the
 * callback. Neither request passes an error callback.
 */
using System;
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.VO;
using LitJson;
using System.Linq;

namespace Jalriren.Proxy
{
	public class EnhancementProxy : BaseProxy
	{
		public EnhancementProxy()
		{	
		}

		public void Update(UnitVO unitVO , int afterEnhancementCode , List<EnhancementMasterVO> getEnhancementVOs , Action<UnitVO> callback  )
		{
			JsonData json = new JsonData();

			// The request is addressed by the unit's enhancement record id, not by the unit id.
			json["id"] = unitVO.enhancement_id;

			json["enhancement_code"] = afterEnhancementCode;

			loader.PostJSON
			(
				"/api/enhancements/" + unitVO.enhancement_id + ".json" ,
				json ,
				delegate(JsonData js) 
				{
					UnitVO newUnitVO = BuildOrUpdateUnitVO (js);

					// This assumes every required item is present in App.core.items; First throws
					// otherwise and the callback is not reached. For example, two steps that each
					// need 3 of the same item reduce it by 6.
					foreach(EnhancementMasterVO enhancementMasterVO in getEnhancementVOs)
					{
						foreach (EnhanceItemVO enhanceItemVO in enhancementMasterVO.requireItemVOs) 
						{
							App.core.items.First( vo => vo.item_code == enhanceItemVO.itemVO.item_code ).num
								-= enhanceItemVO.itemVO.num;
						}
					}

					// The loop does not stop at the first match, so every entry with the same id
					// is replaced.
					for( int i = 0; i < App.core.unitVOs.Count; i++ ) 
					{
						UnitVO unitVO2 = App.core.unitVOs[i];

						if( unitVO2.id == newUnitVO.id ) 
						{
							App.core.unitVOs[i] = newUnitVO;
						}
					}
						
					callback.Invoke (newUnitVO);
				}, 
				null,
				false
			);

		}

        public void UpdateByItem(UnitVO unitVO, int itemCode, Action<UnitVO> callback)
        {
            JsonData json = new JsonData();

            json["id"] = unitVO.enhancement_id;
            json["item_code"] = itemCode;

            loader.PostJSON
            (
                "/api/enhancements/" + unitVO.enhancement_id + "/update_by_item.json",
                json,
                delegate (JsonData js)
                {
                    UnitVO newUnitVO = BuildOrUpdateUnitVO(js);


                    // Exactly one of the item is used; if the item is not held, no count changes
                    // and no error is raised.
                    ItemVO itemVO = App.core.items.FirstOrDefault(vo => vo.item_code == itemCode);
                    if (itemVO != null)
                    {
                        itemVO.num--;
                    }

                    for (int i = 0; i < App.core.unitVOs.Count; i++)
                    {
                        UnitVO unitVO2 = App.core.unitVOs[i];

                        if (unitVO2.id == newUnitVO.id)
                        {
                            App.core.unitVOs[i] = newUnitVO;
                        }
                    }

                    callback.Invoke(newUnitVO);
                },
                null,
                false
            );

        }
    }
}
