/*
 * Defines item master rows with their kind codes, and the item stacks the player holds. The master
 * builds its icon path by kind, and have_num reads the held amount from whichever player store
 * matches that kind. ItemVO caches its master row from App.core.itemMasters on first access. The
 * static kind checks take raw int kinds, so they work without a master object.
 */
using UnityEngine;
using System;
using UniLinq;
using Jalriren.Core.AssetBundle;
using Jalriren.Core;

namespace Jalriren.VO
{
	[Serializable]
	public class ItemMasterVO
	{
		/// <summary>アイテム種別</summary>
		public enum ITEM_KIND
		{
			KEYRING		= 1,		//キーリング
			SPEED_TICKET= 2,		//時間短縮チケット（デバック処理用の特別アイテムです）
			POWER		= 3,		//AP購入チケット
			AP			= 4,		//AP回復剤
			PLAYER_EXP	= 5,		//経験値アイテム
			MONEY		= 6,		//お金
			GARDEN_OBJECT = 7,		//ガーデンオブジェクト
			SHIKIHIME_SOUL = 11,	//式姫の魂
			KEYRING_SOUL = 12,		//キーリング錬成素材
			GUILD_SOUL  = 13,		//生命の木打ち上げ納品物
			LARGE_GOLD_COIN  = 14,		//金貨大
			SMALL_GOLD_COIN  = 15,		//金貨小
			YOMI_SOUL = 16,			//魂玉
			GEM = 17,				//GEM
			RANKING_MEDAL = 18,		//ランキングメダル
			AVATAR_SOUL = 20,		//アバター精錬素材
			KEY_RING_TICKET_1=51,	//レアリティ1キーリング確定○○配布ガチャチケ
			KEY_RING_TICKET_2=52,	//レアリティ2キーリング確定○○配布ガチャチケ
			KEY_RING_TICKET_3=53,	//レアリティ3キーリング確定○○配布ガチャチケ
			KEY_RING_TICKET_4=54,	//レアリティ4キーリング確定○○配布ガチャチケ
			KEY_RING_TICKET_5=55,	//レアリティ5キーリング確定○○配布ガチャチケ
			KEY_RING_TICKET_6=56,	//レアリティ6キーリング確定○○配布ガチャチケ
			KATAGAMI = 120,			//トレーニング経験値アイテム
			OBJECT_SOUL_1 = 305,	//オブジェ精錬素材1
			OBJECT_SOUL_2 = 304,	//オブジェ精錬素材2
			OBJECT_SOUL_3 = 306,	//オブジェ精錬素材3
			OBJECT_SOUL_4 = 303,	//オブジェ精錬素材4
			OBJECT_SOUL_5 = 301,	//オブジェ精錬素材5
			OBJECT_SOUL_6 = 302,	//オブジェ精錬素材6
			AVATAR = 130,	//アバター

			//ここからHuntingMasterCorp.report_item_type
			ENHANCEMENT_SKIP = 140,	// 強化チケット
			TITLE = 150,			//称号
			EMBLEM = 160,			//プロフィールアイコン
			ENHANCEMENT = 999,		//強化素材(EnhancemetRequirementMaterialCoprのマスターがないので、直書きしてる)
			SPIRIT_MEDAL=45,        //数珠メダル
			VOTE_TIKET=44,          //投票チケ
			AVATAR_BONUS_ITEM = 170,//ボーナスアイテム
		};
		
		//フィールド
		public int code;			//番号
		public string name;			//名前
		public int so;				//SO
		public int kind;			//アイテム種別
		public int kind_code;		//所属先コード
		public int rarity;			//レアリティ
		public string image_name;	//画像名
		
		//プロパティ
		/// <summary>アイテムアイコンへのパス</summary>
		public string asset_bundle_icon_path
		{
			get
			{
				// Garden objects and key rings use their own bundle folders; every other kind,
				// including numbers with no enum member, falls back to the item icon folder.
				switch((ITEM_KIND)kind)
				{
					case ITEM_KIND.GARDEN_OBJECT:
						return AssetBundlePaths.garden_object_path + image_name;
					case ITEM_KIND.KEYRING:
						return AssetBundlePaths.keyring_icon_path + image_name;
					default:
						return AssetBundlePaths.item_icon_path + image_name;
				}
			}
		}
		
        public int have_num
        {
            get
            {
                // Money, purchase points and AP come straight from the player record, cast to int.
                // Key rings are counted as owned instances whose master resolves to this item
                // code.
                if(kind == (int)ITEM_KIND.MONEY)
                    return (int)App.core.playerVO.money;
                else if(kind == (int)ITEM_KIND.POWER)
                    return (int)App.core.playerVO.point;
                else if(kind == (int)ITEM_KIND.AP)
                    return (int)App.core.playerVO.ap;
                else if(kind == (int)ITEM_KIND.KEYRING)
                    return (from a in App.core.playerVO.keyRings where a.master.item_master.code == code select a).Count();
				else if(kind == (int)ITEM_KIND.AVATAR)
				{
					// For avatars kind_code is the avatar master code. Ownership is matched by
					// appearance code, so the result is only ever 0 or 1.
					AvatarMasterVO mvo = MasterVO.Instance.AvatarMasterDic[kind_code];
					var _vo = App.core.playerVO.avatars.Find(a=>a.master.appearance_code == mvo.appearance_code);
					return _vo == null ? 0 : 1;
				}
                else
                {
                    // All other kinds read the first stack in App.core.items with this code; no
                    // stack means 0 held.
                    var linq = from a in App.core.items where a.item_code == code select a;
                    ItemVO vo = linq.FirstOrDefault();
                    if(vo == null)
                        return 0;
                    else
                        return vo.num;
                }
            }
        }
		
		/// <summary>キーリングガチャ交換チケットか</summary>
		public bool is_key_ring_ticket { get { return isKeyRingTicket(kind); } }
		
		/// <summary>
		/// True only for kinds 51 to 56, the six rarity tickets.
		/// </summary>
		public static bool isKeyRingTicket(int a_kind)
		{
			switch(a_kind)
			{
				case (int)ITEM_KIND.KEY_RING_TICKET_1:
				case (int)ITEM_KIND.KEY_RING_TICKET_2:
				case (int)ITEM_KIND.KEY_RING_TICKET_3:
				case (int)ITEM_KIND.KEY_RING_TICKET_4:
				case (int)ITEM_KIND.KEY_RING_TICKET_5:
				case (int)ITEM_KIND.KEY_RING_TICKET_6: return true;
				default: return false;
			}
		}
		
		/// <summary>
		/// The cast lets any int through; values outside 301 to 306 reach the final return false.
		/// </summary>
		public static bool IsObjectSoul(int a_kind)
		{
			switch((ITEM_KIND)a_kind)
			{
				case ITEM_KIND.OBJECT_SOUL_1:
				case ITEM_KIND.OBJECT_SOUL_2:
				case ITEM_KIND.OBJECT_SOUL_3:
				case ITEM_KIND.OBJECT_SOUL_4:
				case ITEM_KIND.OBJECT_SOUL_5:
				case ITEM_KIND.OBJECT_SOUL_6:
					return true;
			}
			return false;
		}
	  
	}
	
	[Serializable]
	public class ItemVO
	{
        public int id;
        public int item_code;
        public int num;
		
		private ItemMasterVO _itemMaster;
		
		public ItemMasterVO master
		{
			get
			{
				// Looks up App.core.itemMasters only while the cache is null; later reads return
				// the stored row.
				return _itemMaster = _itemMaster ?? App.core.itemMasters[item_code];
			}
		}
		
        public void copyFrom(ItemVO a_vo)
        {
            id = a_vo.id;
            item_code = a_vo.item_code;
            num = a_vo.num;
        }
	}
}
