/*
 * Picks tips from the master tip list. Pick returns a random displayable text-only tip.
 * NextDownloadImagePath picks a random displayable tip and keeps its image path in
 * _downloadImagePath, which GetImageTipsVO later matches against, so call it first.
 */
using System.Collections.Generic;
using System.Linq;
using Jalriren.VO;

namespace Jalriren.SceneController
{

	public class Tips
	{
		/// <summary>
		/// tips.jsonから取得
		/// </summary>
		private List<TipsVO> tipsVOList
		{
			get
			{
				// Re-read on every access; a null master list becomes an empty one, which sends
				// Pick and NextDownloadImagePath to their fallbacks.
				return MasterVO.Instance.TipsVOs ?? new List<TipsVO>();
			}
		}

		/// <summary>
		/// 実際にダウンロードした時に入るオブジェクト
		/// </summary>
		private string _downloadImagePath = string.Empty;
		public string downloadImagePath
		{
			get
			{
				return _downloadImagePath;
			}
		}


		/// <summary>
		/// テキストのみ取得
		/// </summary>
		public TipsVO Pick()
		{
			var datas = tipsVOList.Where( ( vo ) => vo.image_path == string.Empty && vo.isDisplay );

			if( !datas.Any() )
			{
				var defaultTipsVO = new TipsVO();
				defaultTipsVO.content = "心躍るような楽しそうな説明/画像。";
				return defaultTipsVO;
			}

			// Next's upper bound is exclusive, so with 3 matches the index is 0, 1 or 2.
			int index = new System.Random().Next( 0, datas.Count() );
			return datas.ElementAtOrDefault( index );
		}

		public TipsVO GetImageTipsVO()
		{
			return tipsVOList.FirstOrDefault( ( vo ) => vo.image_path == _downloadImagePath );
		}

		/// <summary>
		/// 次にダウンロードする画像を決めて、決めた画像のパスを返す
		/// </summary>
		/// <returns>The download image.</returns>
		public string NextDownloadImagePath()
		{
			// Range(0, 10) on ints yields 0 to 9, so five of ten outcomes choose kind 0; an empty
			// kind does not fall back to the other kind.
			List<TipsVO> datas;

			// 50%の確率で画像のみ
			if( UnityEngine.Random.Range( 0, 10 ) < 5 )
			{
				datas = tipsVOList.Where( ( vo ) => vo.kind == 0 && vo.isDisplay ).ToList();
			}
			else
			{
				datas = tipsVOList.Where( ( vo ) => vo.kind == 1 && vo.isDisplay ).ToList();
			}


			if( !datas.Any() )
			{
				_downloadImagePath = string.Empty;
				return _downloadImagePath;
			}

			int index = new System.Random().Next( 0, datas.Count() );
			_downloadImagePath = datas.ElementAtOrDefault( index ).image_path;

			return _downloadImagePath;
		}
	}

}
