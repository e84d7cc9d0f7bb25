/*
 * Master data for one gacha: prices, free count, open window, step and stopper settings and
 * recommended items. Date strings become DateTime bounds, with empty meaning unbounded, and
 * isOpen, remaining_days and RemainingTime all measure against App.Now. recommended_codes fills a
 * private cache from avatar codes on first use and serves it afterwards.
 */
using System;
using System.Collections.Generic;
using Jalriren.Core;
using UnityEngine;
using UniLinq;

namespace Jalriren.VO
{
	/// <summary>
	/// ガチャのマスターデータのVO
	/// </summary>
	[Serializable]
	public class GachaMasterVO
	{
		/// <summary>
		/// 無料ガチャを引くことができるまでの分
		/// </summary>
		public const int FREE_GACHA_INTERVAL = 10;

		// チュートリアルガチャはgacha_gode = 7にすることで、立ち回りっぽくする。
		// マスター編集の際は注意

		public const int TUTORIAL_GACHA_CODE = 7;

        public const int UNIQ_SHIKIHIME_GACHA_KIND = 2;

        public int      id;
        public int      code;
        public int      kind;
        public string   name;
        public string   image_name;
        public string   recommend_image_name;
        public string   information_path;
        public int      currency_item_code;
        public int      price;
        public int      ten_shot_price;
        public int      free_count;
        public string   open_at_str;
        public string   closed_at_str;
        public int      max_count;
        public int      max_step_count;
        public bool     is_show_rarity;
        public int      view_type;
		public List<GachaStopperMasterVO>   gacha_stopper_masters;
		public List<int>    recommended_item_codes;
		public List<int>    recommended_avatar_codes;
		/// <summary>
		/// Once non-empty this cache is returned as is and never rebuilt, even if
		/// recommended_avatar_codes changes.
		/// </summary>
		private List<int> recommended_avatar_item_codes = new List<int>();
		
		public DateTime open_at {
			get {
                return !string.IsNullOrEmpty(open_at_str) ? DateTime.Parse(open_at_str) : DateTime.MinValue;
			}
		}

		public DateTime closed_at {
			get {
				return !string.IsNullOrEmpty(closed_at_str) ? DateTime.Parse(closed_at_str) : DateTime.MaxValue;
			}
		}

		/// <summary>
		/// おすすめアイテムコードリスト
		/// </summary>
		public List<int> recommended_codes {
			// Tried in order: the cache, then a build from recommended_avatar_codes (one item code
			// per avatar code, same order), then recommended_item_codes unchanged.
			get {
				// item_codeが入っていなかった場合（9011～9012BB）だけavatar_codeから作る
				if (recommended_avatar_item_codes.Count > 0) {
					return recommended_avatar_item_codes;
				} else if (recommended_avatar_codes.Count > 0) {
					// avatar_codeしかない場合（9011～9012）
					foreach (int avatar_code in recommended_avatar_codes) {
						// Picks the first AVATAR item whose kind_code equals the avatar code.
						recommended_avatar_item_codes.Add (MasterVO.Instance.ItemMasterDic.Values.ToList ().FirstOrDefault (a => a.kind == (int)ItemMasterVO.ITEM_KIND.AVATAR && a.kind_code == avatar_code).code);
					}
					return recommended_avatar_item_codes;
				} else {
					// 上記２つ以外（それ以前のガチャ）
					return recommended_item_codes;
				}
			}
		}

		/// <summary>
		/// ステップアップするタイプかどうか
		/// </summary>
		public bool stepable {
			get {
				// A max_step_count of 0 or 1 means a single-step gacha.
				return max_step_count > 1;
			}
		}

		/// <summary>
		/// 開催期間かどうか
		/// </summary>
		public bool isOpen {
			get {
                DateTime now = App.Now;
				return open_at <= now && now <= closed_at;
			}
		}

		/// <summary>
		/// 残り日数（-1なら期限なし）
		/// </summary>
		public int remaining_days {
			get {
				// Matches only when closed_at_str is null or empty.
				if (closed_at == DateTime.MaxValue) {
					return -1;
				} else {
					// Partial days round up: 1.2 days left gives 2, 0.3 gives 1.
					return (int)Math.Ceiling ((closed_at - App.Now).TotalDays);
				}
			}
		}

		/// <summary>
		/// 残り時間を文字列で返す（〇〇日 or 〇〇時間 or 〇〇分）
		/// </summary>
		public string RemainingTime ()
		{
			// Only the largest unit is shown: 30 hours gives 1日; 5.5 hours gives 6時間 and 23.5
			// gives 24時間 because one is added before flooring; 0.5 hours gives 31分.
			TimeSpan interval = closed_at - App.Now;

			float totalH = (float)interval.TotalHours;
			if (totalH >= 24f) {
				return "残り" + Mathf.FloorToInt (totalH / 24f) + "日";
			} else if (interval.TotalHours < 1) {
				return "残り" + Mathf.FloorToInt ((float)interval.TotalMinutes + 1) + "分";
			} else {
				return "残り" + Mathf.FloorToInt (totalH + 1) + "時間";
			}
		}

		/// <summary>
		/// stepCountに対応するdescriptionがなければ空文字
		/// </summary>
		public string GetNextDescription (int stepCount)
		{
			if (gacha_stopper_masters.Count == 0) {
				return string.Empty;
			}
			// List order decides: with stopper steps 3 then 5, stepCount 4 yields step 5's
			// description.
			var stopper = gacha_stopper_masters.FirstOrDefault (vo => vo.step_count >= stepCount);
			if (stopper == null) {
				return string.Empty;
			} else {
				return stopper.description;
			}
		}

		public bool isFree {
			get {
				return free_count > 0;
			}
		}
		
		public string bannerURL {
			get {
				return "https://cdn.banner-assets.example/gacha/" + image_name + ".png";
			}
		}
		
		public string pickupURL {
			get {
				return "https://cdn.banner-assets.example/pickup/" + recommend_image_name + ".png";
			}
		}

		public bool visible {
			get {
				// view_type 1 always shows the gacha; otherwise it shows only while the currency
				// item's have_num is above zero.
				if (view_type == 1) {
					return true;
				} else {
					return MasterVO.Instance.ItemMasterDic [ currency_item_code].have_num > 0;
				}
			}
		}
    }
}
