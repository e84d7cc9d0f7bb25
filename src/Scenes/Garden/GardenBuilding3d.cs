using System.Collections.Generic;
using Jalriren.VO;
using UnityEngine;

namespace Scenes.Garden {

    /// <summary>
    /// The 3D side of a placed garden object. It covers collision-sized square tiles one unit each,
    /// centred on whole units, and may only stand where every tile lies in the garden's setting
    /// area and no other object of its type covers one of them.
    /// </summary>
    public class GardenBuilding3d : GardenObject3d {

        public GardenBuilding gb2d;

        GardenObjectVO _gardenObjectVO;

        public GardenObjectVO gardenObjectVO {
            get { return this._gardenObjectVO; }
        }

        public void Initialize(GardenObjectVO vo) {
            this._gardenObjectVO = vo;
            Initialize(vo.name, vo.pos_3d, Quaternion.identity);
        }

        /// <summary>
        /// Buildings do not move by themselves; the 2D side follows their position.
        /// </summary>
        public override void Execute() {
        }

        /// <summary>
        /// The current position moved onto the tile grid and down to the floor: an odd width sits
        /// on a whole unit, an even width half a unit off it, so every tile centre is a whole unit.
        /// </summary>
        public Vector3 RoundPos() {
            var pos = this.transform.localPosition;
            return new Vector3(RoundAxis(pos.x, SizeX()), 0.0f, RoundAxis(pos.z, SizeZ()));
        }

        /// <summary>
        /// Whether the object may stand at its rounded position.
        /// </summary>
        public bool AbleToSet() {
            var tiles = GetTilePosList(RoundPos());
            foreach (var tile in tiles) {
                if (!GardenManager.AbleToSetArea(tile)) {
                    return false;
                }
            }

            foreach (var other in this.transform.parent.GetComponentsInChildren<GardenBuilding3d>()) {
                if (other == this || other.gardenObjectVO == null || other.gardenObjectVO.type != this._gardenObjectVO.type) {
                    continue;
                }
                foreach (var otherTile in other.GetTilePosList(other.transform.localPosition)) {
                    if (tiles.Exists(tile => tile.x == otherTile.x && tile.z == otherTile.z)) {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The tile centres covered with the object centred at center, in garden coordinates.
        /// </summary>
        public List<Vector3> GetTilePosList(Vector3 center) {
            var result = new List<Vector3>();
            int sizeX = SizeX();
            int sizeZ = SizeZ();
            for (int i = 0; i < sizeX; i++) {
                for (int j = 0; j < sizeZ; j++) {
                    result.Add(new Vector3(center.x + TileOffset(sizeX, i), center.y, center.z + TileOffset(sizeZ, j)));
                }
            }
            return result;
        }

        int SizeX() {
            return Mathf.RoundToInt(this._gardenObjectVO.collision.x);
        }

        int SizeZ() {
            return Mathf.RoundToInt(this._gardenObjectVO.collision.y);
        }

        /// <summary>
        /// The offset of tile i from the centre along a side of size tiles, e.g. -0.5 and 0.5 for
        /// two tiles, -1, 0 and 1 for three.
        /// </summary>
        static float TileOffset(int size, int i) {
            return -(size - 1) * 0.5f + i;
        }

        static float RoundAxis(float value, int size) {
            return size % 2 == 0 ? Mathf.Floor(value) + 0.5f : Mathf.Round(value);
        }
    }
}
