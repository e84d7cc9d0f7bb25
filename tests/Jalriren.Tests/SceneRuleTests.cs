/*
 * Checks two rules without a server: where a garden object snaps and whether it may stand there,
 * and when a map region counts as open. xUnit makes a new instance per test, so the constructor's
 * Player.Reset runs before each one, and the "Player" collection keeps these tests from running in
 * parallel with others in it.
 */
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.VO;
using Scenes.Garden;
using Scenes.WorldMap;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Jalriren.Tests
{
    /// <summary>Rules the garden edit and the region maps rest on.</summary>
    [Collection("Player")]
    public class SceneRuleTests
    {
        public SceneRuleTests()
        {
            Player.Reset();
        }

        /// <summary>image_name "x_ABCDEFG": G action, F height, E depth, D width, A type (5 object, else carpet).</summary>
        static GardenBuilding3d Place(Transform garden, string imageName, Vector3 position)
        {
            // The master row carries only the image name, which the building reads its kind and
            // size from; the position goes on the VO before Initialize.
            var vo = new GardenObjectVO(new ItemMasterVO { name = imageName, image_name = imageName });
            vo.pos_3d = position;
            var go = new GameObject(imageName);
            go.transform.SetParent(garden, false);
            var building = go.AddComponent<GardenBuilding3d>();
            building.Initialize(vo);
            return building;
        }

        [Fact]
        public void GardenObjectsSnapToTilesAndStandOnlyOnFreeTilesOfTheArea()
        {
            var garden = new GameObject("Garden3d").transform;
            var table = Place(garden, "table_5002211", new Vector3(0.3f, 1.2f, 4.8f));
            // For the 2-wide, 2-deep table, 0.3, 1.2, 4.8 rounds to 0.5, 0, 4.5: the height is
            // dropped and x and z land on half-tile offsets.
            Assert.Equal(new Vector3(0.5f, 0f, 4.5f), table.RoundPos());
            table.transform.localPosition = table.RoundPos();
            // The table is moved to its rounded spot before it is checked, and there it stands on
            // free tiles.
            Assert.True(table.AbleToSet());

            var chair = Place(garden, "chair_5001111", new Vector3(1f, 0f, 5f));
            Assert.Equal(new Vector3(1f, 0f, 5f), chair.RoundPos());
            // The 1×1 chair at 1, 0, 5 lies within the table's tiles and may not stand, while a
            // carpet at that same spot may.
            Assert.False(chair.AbleToSet());
            var carpet = Place(garden, "carpet_1001111", new Vector3(1f, 0f, 5f));
            Assert.True(carpet.AbleToSet());

            // At x 40 the chair is off the area and may not stand either.
            chair.transform.localPosition = new Vector3(40f, 0f, 0f);
            Assert.False(chair.AbleToSet());
        }

        [Fact]
        public void AMapRegionOpensOnceOneOfItsAreasCanBeEntered()
        {
            var first = new RegionMasterVO { code = 1, kind = (int)RegionMasterVO.KIND.MAIN };
            var second = new RegionMasterVO { code = 2, kind = (int)RegionMasterVO.KIND.MAIN };
            MasterVO.Instance.RegionMasterDic = new Dictionary<int, RegionMasterVO> { { 1, first }, { 2, second } };
            MasterVO.Instance.AreaMasterDic = new Dictionary<int, AreaMasterVO> {
                { 101, new AreaMasterVO { code = 101, region_code = 1 } },
                { 102, new AreaMasterVO { code = 102, region_code = 1 } },
                { 201, new AreaMasterVO { code = 201, region_code = 2 } },
            };

            // Area 102 is in region 1, so region 1 opens and region 2, whose only area is 201,
            // stays closed until the current area becomes 201.
            App.core.playerVO.current_area_code = 102;
            Assert.True(MapModule.IsOpenRegion(first));
            Assert.False(MapModule.IsOpenRegion(second));

            App.core.playerVO.current_area_code = 201;
            Assert.True(MapModule.IsOpenRegion(second));
        }
    }
}
