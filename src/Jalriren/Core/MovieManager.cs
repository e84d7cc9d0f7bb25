/*
 * Finds the MovieManager component once under App and caches it, then parents a gacha movie to it
 * without keeping world position and activates the movie.
 */
using UnityEngine;
using Scenes.Gacha;

namespace Jalriren.Core
{
	/// <summary>
	/// ムービー演出（ガチャなど）を他の画面より上に出すレイヤー。App の下の "MovieManager"。
	/// </summary>
	public class MovieManager : MonoBehaviour
	{
		private static MovieManager _instance;

		public static MovieManager instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = App.Instance.FindDeep("MovieManager").GetComponent<MovieManager>();
				}
				return _instance;
			}
		}

		/// <summary>
		/// ガチャ演出をこのレイヤーに置いて見せる。演出は終わると自分で消える。
		/// </summary>
		public static void PlayGachaMovie(GachaMovie movie)
		{
			movie.transform.SetParent(instance.transform, false);
			movie.gameObject.SetActive(true);
		}
	}
}
