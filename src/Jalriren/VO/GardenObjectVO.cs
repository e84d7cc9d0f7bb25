/*
 * Describes one placed garden object. Its shape and behavior come from the number after the first
 * '_' in the item master's image_name: ParameterDigit picks single decimal digits, giving action
 * (units), height (tens), collisionY (hundreds), collisionX (thousands) and type (millions).
 * collision, texPixel and isUnitObject derive from those digits, while pos_3d holds the board
 * position in units of 0.1, exposed as whole tenths by the position properties.
 */
using System;
using Jalriren.Core;
using UnityEngine;

namespace Jalriren.VO
{
	public class GardenObjectVO
	{
		/// <summary>
		/// 畑のサイズ拡張オフセット
		/// </summary>
		public const int OFFSET_EXPAND_GARDEN = 3; 

		private ItemMasterVO _itemMaster;

        public GardenObjectVO() {
            // Takes the next 1-based index after the objects in App.core.gardenObjectVOs; the
            // other constructor leaves index at 0.
            this.index = App.core.gardenObjectVOs.Count + 1;
        }

        public GardenObjectVO(ItemMasterVO itemMasterVO) {
            this._itemMaster = itemMasterVO;
            this.item_code = itemMasterVO.code;
        }

        public int index;
		/// <summary>
		/// ItemMasterVOから引き出すキー
		/// </summary>
		public int item_code;

        /// <summary>
        /// 配置するゲーム盤座標
        /// 1boardを1unitの大きさ(0.1)で扱っています
        /// </summary>
        public Vector3 pos_3d;

        /// <summary>
        /// 反転しているかどうか
        /// </summary>
        public bool inversed;

        public string name {
            get { return this.itemMaster.name; }
        }

        /// <summary>
        /// 縦横それぞれのボードの長さ
        /// 例: 3x3なら(x=3, y=3)
        /// </summary>
		public Vector2 collision {
            get {
                // Each side shrinks by 0.01, then X and Y swap when inversed: 3x2 gives (2.99,
                // 1.99), or (1.99, 2.99) inversed.
                Vector2 result = new Vector2(this.collisionX,this.collisionY) - new Vector2(0.01f,0.01f);
                if(inversed) {
                    result = new Vector2(result.y,result.x);
                }
                return result;
            }
        }

        /// <summary>
        /// UVマッピング用座標
        /// </summary>
        public Vector2 texPixel { 
            get {
                // With X 3, Y 2, height 2: x = 64+64+32 = 160, y = 32+32+16+64 = 144, scaled by
                // 1.13 to (180.8, 162.72).
                int x = 64 + (32*(collisionX-1)) + (32*(collisionY-1));
                int y = 32 + (16*(collisionX-1)) + (16*(collisionY-1)) + (32*(height));
                return new Vector2(x, y) * 1.13f;
            }
        }

        public bool isUnitObject {
            get { return this.collisionX == 1 & this.collisionY == 1 && this.height == 1; }
        }

        public int parameter_code {
            // A parsed value of 5003221 gives action 1, height 2, Y 2, X 3 and type 5.
            get { return int.Parse(this.itemMaster.image_name.Split('_')[1]); }
        }

        private int collisionX {
            get { return this.ParameterDigit(3); }
        }

        private int collisionY {
            get { return this.ParameterDigit(2); }
        }

        private int height {
            get { return this.ParameterDigit(1); }
        }

        public ACTION action {
            get { return (ACTION)this.ParameterDigit(0); }
        }

        public TYPE type {
            get {
                // Millions digit 5 means OBJECT, 7 means ITEM; every other digit, including 0,
                // gives CARPET.
                switch(this.ParameterDigit(6)) {
                    case 5: 
                        return TYPE.OBJECT; 
                    case 7:
                        return TYPE.ITEM;
                    default: 
                        return TYPE.CARPET; 
                }
            }
        }

		public ItemMasterVO itemMaster {
			get {
				return _itemMaster ?? (_itemMaster = App.core.itemMasters[item_code]);
			}
		}

        /// <summary>
        /// Takes the remainder by 10^(digit+1), divides by 10^digit and truncates: 5003221 with
        /// digit 2 gives 221/100 = 2.21, so 2.
        /// </summary>
        int ParameterDigit(int digit) { return (int)(this.parameter_code % Mathf.Pow(10, digit+1)/Mathf.Pow(10,digit)); }

        /// <summary>
        /// Same layout formula as texPixel, read straight from an image name and without the 1.13
        /// scale.
        /// </summary>
        public static Vector2 GetIconSize(string imageName) {
            int collisionX = int.Parse(imageName.Split('_')[1]);
            int digit = 4 - 1;
            int collisionX_1 = (int)(collisionX % Mathf.Pow(10, digit + 1) / Mathf.Pow(10, digit));
            digit = 3 - 1;
            int collisionY_1 = (int)(collisionX % Mathf.Pow(10, digit + 1) / Mathf.Pow(10, digit));
            digit = 2 - 1;
            int height_1 = (int)(collisionX % Mathf.Pow(10, digit + 1) / Mathf.Pow(10, digit));


            int x = 64 + (32 * (collisionX_1 - 1)) + (32 * (collisionY_1 - 1));
            int y = 32 + (16 * (collisionX_1 - 1)) + (16 * (collisionY_1 - 1)) + (32 * height_1);
            return new Vector2(x, y);
        }

        // Convenience Methods

        /// <summary>
        /// x軸座標をintに正規化し、10倍で返す
        /// </summary>
        public int position_x {
            get {
                // The int cast truncates toward zero, so a positive position between tenths
                // reports the lower tenth.
                return (int)(pos_3d.x * 10);
            }
            set {
                pos_3d.x = (float)(value) * 0.1f;
            }
        }
        /// <summary>
        /// y軸座標をintに正規化し、10倍で返す
        /// </summary>
        public int position_y {
            get {
                return (int)(pos_3d.y * 10);
            }
            set {
                pos_3d.y = (float)(value) * 0.1f;
            }
        }
        /// <summary>
        /// z軸座標をintに正規化し、10倍で返す
        /// </summary>
        public int position_z {
            get {
                return (int)(pos_3d.z * 10);
            }
            set {
                pos_3d.z = (float)(value) * 0.1f;
            }
        }

        /// <summary>
        /// Numbering starts at 1, so a units digit of 0 maps to no named member.
        /// </summary>
        public enum ACTION { NONE = 1, SIT, SIT_OPPOSITE, ATTACK }

        public enum TYPE { CARPET = 1, OBJECT, ITEM }
	}
}
