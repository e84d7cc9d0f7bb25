/*
 * Defines five decoration tiers keyed 1 to 5, each giving a medal threshold, a display name and a
 * reward item code and amount; the tree window, present window and reward rows look tiers up by
 * key.
 */
using System.Collections.Generic;

namespace Scenes.Event.Xmas
{
	public class XmasDecorateData
	{

		public static Dictionary<int, DecorationData> _decoTable = null;

		public static Dictionary<int, DecorationData> decoTable {
			get {
				// Built on first read and reused after that; thresholds rise by 400,000 per key,
				// so key 1 is the lowest and key 5 the highest.
				if (_decoTable == null) {
					var data = new Dictionary<int, DecorationData>();
					data.Add (5, new DecorationData (2000000, "星", 90, 1));
					data.Add (4, new DecorationData (1600000, "プレゼントボックス", 3, 1500));
					data.Add (3, new DecorationData (1200000, "オーナメント", 12101, 1));
					data.Add (2, new DecorationData (800000, "リボンとモール", 3, 1000));
					data.Add (1, new DecorationData (400000, "電飾", 3, 500));
					_decoTable = data;
				}
				return _decoTable;
			}
		}

		public class DecorationData
		{
			public int num;
			public string decorationName;
			public int itemCode;
			public int itemNum;

			public DecorationData (int num, string decorationName, int itemCode, int itemNum)
			{
				this.num = num;
				this.decorationName = decorationName;
				this.itemCode = itemCode;
				this.itemNum = itemNum;
			}
		}
	}
}
