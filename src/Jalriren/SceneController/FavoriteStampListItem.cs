/*
 * One stamp cell in the favorites list that toggles whether the stamp is a favorite for a single
 * category, saving each change through FavoriteStamp and showing it with a marker icon.
 */
using Jalriren.Core;
using Jalriren.VO;
using Scenes.Shared;
using UnityEngine;

namespace Jalriren.SceneController
{
	public class FavoriteStampListItem : MonoBehaviour
	{
		[SerializeField]
		private StampIcon _stampIcon;
		[SerializeField]
		private GameObject _favoriteIcon;

		private bool _isFavorite = false;
		private int _category;

		public void Initialize(StampMasterVO stampMasterVO, int category)
		{
			_category = category;
			_isFavorite = FavoriteStamp.Instance.IsFavoriteStamp(stampMasterVO.name, _category);
			_stampIcon.Initialize(stampMasterVO, OnClickStampListIcon);
			UpdateFavoriteIcon();
		}

		//お気に入りアイコンの表示を更新
		private void UpdateFavoriteIcon()
		{
			_favoriteIcon.SetActiveEx(_isFavorite);
		}

		//スタンプクリック時にお気に入りの更新
		private void OnClickStampListIcon(StampMasterVO master)
		{
			// Remove is only reached when the stored mask already holds this name, since the flag
			// was true either from IsFavoriteStamp or from an earlier Add.
			if (_isFavorite) {
				FavoriteStamp.Instance.RemoveFavoriteStamp(master.name, _category);
			} else {
				FavoriteStamp.Instance.AddFavoriteStamp(master.name, _category);
			}
			FavoriteStamp.Instance.Save();
			_isFavorite = !_isFavorite;
			UpdateFavoriteIcon();
		}
	}
}
