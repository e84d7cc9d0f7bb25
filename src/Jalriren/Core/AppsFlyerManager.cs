/*
 * Sends AppsFlyer rich events through one lazily created instance: registration completion, the
 * player's current rank, and power spending with what it went to and how much. Every value is sent
 * as a string, so enum members and numbers go through ToString.
 */
using System.Collections.Generic;

namespace Jalriren.Core
{
	/// <summary>
	/// AppsFlyer へのイベント送信（プレイヤー作成、ランクアップ、ポイントの消費）
	/// </summary>
	public class AppsFlyerManager
	{
		/// <summary>
		/// ポイント（power）を何に使ったか
		/// </summary>
		public enum SpentPowerType
		{
			Shop,
			Gacha,
			ExpandKeyRing,
			EasyMode,
			Ap,
		}

		private static AppsFlyerManager _instance;

		public static AppsFlyerManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new AppsFlyerManager();
				}
				return _instance;
			}
		}

		private AppsFlyerManager()
		{
		}

		public void trackCreatedPlayer()
		{
			AppsFlyer.trackRichEvent("af_complete_registration", new Dictionary<string, string>());
		}

		/// <summary>
		/// 今のランクを送る
		/// </summary>
		public void trackRankUp()
		{
			AppsFlyer.trackRichEvent("af_level_achieved", new Dictionary<string, string>
			{
				{ "af_level", App.core.playerVO.rank.ToString() },
			});
		}

		/// <summary>
		/// 使った先と量を送る
		/// </summary>
		public void trackSpentingPower(SpentPowerType type, int power)
		{
			// type.ToString() sends the member name, so SpentPowerType.Gacha with 50 power gives
			// af_content_type "Gacha" and af_quantity "50".
			AppsFlyer.trackRichEvent("af_spent_credits", new Dictionary<string, string>
			{
				{ "af_content_type", type.ToString() },
				{ "af_quantity", power.ToString() },
			});
		}
	}
}
