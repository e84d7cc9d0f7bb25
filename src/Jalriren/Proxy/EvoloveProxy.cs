/*
 * Posts a unit id to evolve that unit. On success it deducts the required souls from the item
 * whose master kind_code matches the unit's shikihime_code, rebuilds the unit through unitProxy,
 * replaces every matching entry in App.core.unitVOs and passes the new unit to the callback.
 */
using System;
using Jalriren.Core;
using Jalriren.VO;
using LitJson;
using System.Linq;

namespace Jalriren.Proxy
{
    public class EvoloveProxy : BaseProxy
    {
        public EvoloveProxy()
        {	
        }

        public void Evolve(UnitVO unitVO, Action<UnitVO> callback)
        {
            JsonData json = new JsonData();

            json["id"] = unitVO.id;

            loader.PostJSON
            (
                "/api/evolves.json",
                json,
                delegate (JsonData js)
                {
                    // The amount deducted is the requirement from the pre-evolution unitVO, read
                    // before the unit is rebuilt.
                    App.core.items.FirstOrDefault( vo => vo.master.kind_code == unitVO.shikihime_code ).num -= unitVO.required_soul_num_to_evolve;

                    UnitVO newUnitVO = App.proxy.unitProxy.BuildOrUpdateUnitVO(js);

                    for (int i = 0; i < App.core.unitVOs.Count; i++)
                    {
                        UnitVO unitVO2 = App.core.unitVOs[i];

                        if (unitVO2.id == newUnitVO.id)
                        {
                            App.core.unitVOs[i] = newUnitVO;
                        }
                    }

                    callback(newUnitVO);
                },
                null,
                false
            );
        }
    }
}
