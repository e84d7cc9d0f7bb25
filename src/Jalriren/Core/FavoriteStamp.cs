using System.Collections.Generic;
using Jalriren.Core.AssetBundle;
using UnityEngine;

namespace Jalriren.Core
{
	/// <summary>
	/// Saved favourite stamps. Each name maps to a bit mask with one bit per category.
	/// </summary>
	public class FavoriteStamp : SavableSingleton<FavoriteStamp>
	{
		public Dictionary<string, int> favoriteStampDic = new Dictionary<string, int>();
		/// <summary>
		/// お気に入りスタンプを追加
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="category">Category.</param>
		public void AddFavoriteStamp(string name, int category)
		{
			if (!favoriteStampDic.ContainsKey(name)) {
				// A name seen for the first time gets just this category's bit. Later categories
				// are OR-ed in.
				favoriteStampDic[name] = GetBitFlag(category);
				return;
			}
			favoriteStampDic[name] = favoriteStampDic[name] | GetBitFlag(category);
		}

		/// <summary>
		/// お気に入りスタンプを削除
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="category">Category.</param>
		public void RemoveFavoriteStamp(string name, int category)
		{
			// The name must already be a key, or the dictionary indexer throws.
			favoriteStampDic[name] = favoriteStampDic[name] & ~GetBitFlag(category);
		}

		/// <summary>
		/// お気に入りに入っているか
		/// </summary>
		/// <returns><c>true</c>, if favorite stamp was ised, <c>false</c> otherwise.</returns>
		/// <param name="name">Name.</param>
		/// <param name="category">Category.</param>
		public bool IsFavoriteStamp(string name, int category)
		{
			if (!favoriteStampDic.ContainsKey(name)) {
				return false;
			}
			return (favoriteStampDic[name] & GetBitFlag(category)) > 0;
		}

		/// <summary>
		/// Category 1 gives bit 1, category 3 gives bit 4. Category 0 or less gives an invalid
		/// shift, and only 32 categories fit in an int.
		/// </summary>
		private int GetBitFlag(int value)
		{
			return 1 << value - 1;
		}
	}
}
