using System;

namespace Jalriren.VO
{
    /// <summary>
    /// Per-player progress on one title condition.
    /// </summary>
    public class TitleConditionVO
    {
        public int kind_amount;
        public int title_condition_code;

        // レスポンスはDatetimeオブジェクトのJson文字列で取得
        //　変換はクライアント側で行う
        public string achieved_at_str;

        /// <summary>
        /// 達成日時
        /// </summary>
        public DateTime achieved_at {
			get {
				// DateTime.MinValue stands for "not achieved"; a malformed string throws
				// FormatException.
				return   (String.IsNullOrEmpty(achieved_at_str) == false) ? DateTime.Parse(achieved_at_str) : DateTime.MinValue;
			}
		}

        /// <summary>
        /// 称号を持っているかどうか
        /// </summary>
        /// <returns><c>true</c>, if achievement was ised, <c>false</c> otherwise.</returns>
        public bool isAchievement()
        {
            // Achieved exactly when a date string is present.
            return String.IsNullOrEmpty(achieved_at_str) == false;
        }

    }
}
