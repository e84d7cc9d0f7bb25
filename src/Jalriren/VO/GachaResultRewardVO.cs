using UnityEngine;
using Jalriren.Core;

namespace Jalriren.VO
{
	/// <summary>
	/// ガチャ結果報酬
	/// </summary>
    public class GachaResultRewardVO
    {

        public ItemVO itemVO;

		public UnitVO unitVO;

		public KeyRingVO keyRingVO;

		public AvatarVO avatarVO;

		//アバターコード : AvatarVOにMasterVOを保持するのでいらなさげ
		public int avatarCode;
		//第二アバターを獲得したか : どうやって高レアのAvatraVOわたろうかと思いました
		public bool got_second_avatar;

		public AvatarVO secondAvatarVO;

		/// <summary>
		/// ガチャムービーを再生するかどうかのフラグ
		/// </summary>
		public bool play_movie;
		

		//リリース時にケアが入りたくさんのレアリティと引かれるかも
		public int rarity{
			// Checks run in order: unit, key ring, item. Item kind KATAGAMI uses the shikihime's
			// first_rarity, and a key ring ticket gives 3. Anything else is 1.
			get {
				if (unitVO != null) {
					return unitVO.rarity;
				} else if (keyRingVO != null) {
					return keyRingVO.master.rarity;
                } else if (itemVO != null) {
                    if (itemVO.master.kind == (int)ItemMasterVO.ITEM_KIND.KATAGAMI) return App.core.shikihimeMasters[itemVO.master.kind_code].first_rarity;
                    else if (itemVO.master.is_key_ring_ticket) return 3;
                }
                return 1;
			}
		}
        
	}
}
