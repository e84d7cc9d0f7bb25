/*
 * Holds shared UI constants: packed uint colours, a Color array indexed by job built through
 * Utils.ConvertHexToColor, party-number label strings and a table of party power colour strings.
 */
using UnityEngine;
using Jalriren.Util;

namespace Jalriren.UI
{
	/// <summary>
	/// UI用のconst値
	/// </summary>
	public class UIConstValues
	{
#region UIカラー
		/// <summary>
		/// Stored as uint so they can be compile-time constants; COLOR_JOB turns them into Color
		/// values through Utils.ConvertHexToColor.
		/// </summary>
		public const uint COLOR_DARK = 0x4C4C4CFF;
		public const uint COLOR_SOFT_DARK = 0xc0c0c0ff;
		public const uint COLOR_PINK_DARK = 0xd35986ff;
		

		public const uint COLOR_ERROR_RED = 0xFF4E4EFF;
		public const uint COLOR_ATTENTION_YELLOW = 0xFFFC00FF;

		public const uint COLOR_STATUS_UP = 0x38FF41FF;
		public const uint COLOR_STATUS_DOWN = 0xFF414EFF;
		public const uint COLOR_SKILL_ADD 	= 0xE46CFFFF;


		public const uint COLOR_TEXT_OUTLINE_RED = 0x9d03107f;
		public const uint COLOR_TEXT_OUTLINE_GREEN = 0x0254287f;
		public const uint COLOR_TEXT_OUTLINE_ORANGE = 0xb300247F;
		public const uint COLOR_TEXT_OUTLINE_BLUE = 0x294e937f;
		public const uint COLOR_TEXT_OUTLINE_OCHER = 0x764a237f;

		public const uint COLOR_CUT = 0XEC260Bff;
		public const uint COLOR_PIERCE = 0X1FAF45ff;
		public const uint COLOR_CRUSH = 0XFEB230ff;
		public const uint COLOR_SHOOT = 0XC4F96Aff;
		public const uint COLOR_MAGIC = 0XEBA0FFff;
		public const uint COLOR_HEAL = 0XA7C3FCff;
		public const uint COLOR_NARRATION = 0x323C82ff; // 独り言/心の声/旅先からの連絡

		/// <summary>
		/// Built once when the class is first initialised; the array position is the lookup key,
		/// with the "none" entry at 0 followed by six job entries.
		/// </summary>
		public static readonly Color[] COLOR_JOB = new Color[]
		{
			Utils.ConvertHexToColor(COLOR_DARK),			// 無し

			Utils.ConvertHexToColor(COLOR_CUT),			// ソードマン
			Utils.ConvertHexToColor(COLOR_PIERCE),			// アタッカー
			Utils.ConvertHexToColor(COLOR_CRUSH),			// パラディン
			Utils.ConvertHexToColor(COLOR_SHOOT),			// アーチャー
			Utils.ConvertHexToColor(COLOR_MAGIC),			// ウィザード
			Utils.ConvertHexToColor(COLOR_HEAL)			// ヒーラー
		};

#endregion

		/// <summary>
		/// Exactly ten labels, so indices 0 to 9 are the only valid lookups.
		/// </summary>
		public static readonly string[] PARTY_NUM_TEXT = new string[] { "壱", "弐", "参", "肆", "伍", "陸", "漆", "捌", "玖", "拾" };

		/// <summary>
		/// Ten entries whose second five repeat the first five in the same order; the field is not
		/// readonly, so the array reference can be replaced at runtime.
		/// </summary>
		public static string[] PARTY_POWR_COLOR_TABLE = new string[] { "#ff7f5c", "#ffc436", "#ccd26c", "#9ef3f6", "#c5b3f7",
			"#ff7f5c", "#ffc436", "#ccd26c", "#9ef3f6", "#c5b3f7"  };
		
	}
}
