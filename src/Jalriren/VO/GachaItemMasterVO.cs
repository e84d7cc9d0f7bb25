using Jalriren.Core;

namespace Jalriren.VO
{
	/// <summary>
	/// ガチャアイテムマスターのVO
	/// </summary>
	public class GachaItemMasterVO
    {
        public int item_code;
        public int quantity;
        public int weight;
        public bool pickup;
        public int avatar_code;

		public ItemMasterVO item_master {
			get {
				return App.core.itemMasters [item_code];
			}
		}

		public ShikihimeMasterVO shikihime_master {
			get {
				// Only KATAGAMI items map to shikihime, through kind_code. A missing entry yields
				// null instead of throwing.
				return (item_master != null && item_master.kind == (int)ItemMasterVO.ITEM_KIND.KATAGAMI && App.core.shikihimeMasters.ContainsKey (item_master.kind_code)) ? App.core.shikihimeMasters [item_master.kind_code] : null;
			}
		}

		public KeyRingMasterVO key_ring_master {
			get {
                // Every kind but KATAGAMI is tried as a key ring. The two branches never both match.
                return (item_master != null && item_master.kind != (int)ItemMasterVO.ITEM_KIND.KATAGAMI && App.core.keyRingMasterDic.ContainsKey(item_master.kind_code)) ? App.core.keyRingMasterDic [item_master.kind_code] : null;
			}
		}

		/// <summary>
		/// レアリティ
		/// </summary>
		public int rarity {
			get {
				// Checks run in order: shikihime, key ring, key ring ticket, plain item. The first
				// match wins.
				int returnval = 1;
				if (shikihime_master != null) {
					returnval = shikihime_master.first_rarity;
				} else if (key_ring_master != null) {
					returnval = key_ring_master.rarity;
				}  else if (item_master.is_key_ring_ticket) {
					returnval = 3;
				} else if (item_master != null) {
					returnval = 1;
				}

				// A zero or negative master rarity is clamped up to 1.
				if (returnval <= 0) returnval = 1;

				return returnval;
			}
		}

    }
}
