/*
 * Gallery popup that builds one tile per story still. A clicked tile's texture fills an enlarged
 * image, which is hidden again when it is clicked.
 */
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;


namespace Jalriren.SceneController
{
	public class GalleryWindow : WindowBase
	{
		[SerializeField]
		private Transform _content;

		[SerializeField]
		private GameObject _galleryListItemPrefab;

		[SerializeField]
		private RawImage _expandStillImage;

		/// <summary>
		/// GalleryListItemInitializeで使用する構造体
		/// </summary>
		public class StillListItem
		{
			public string name;
			public int areaCode;

			public StillListItem(string a_name, int a_areaCode)
			{
				name = a_name;
				areaCode = a_areaCode;
			}
		}

		public void Initialize()
		{
			var stillLists = GetStillList();
			foreach (var stillList in stillLists) {
				var item = Instantiate(_galleryListItemPrefab).GetComponent<GalleryListItem>();
				item.transform.SetParent(_content, false);
				item.gameObject.SetActive(true);
				// Each tile gets OnClickGalleryListItem as its click callback, so a loaded texture
				// opens the enlarged view.
				item.Initialize(stillList.areaCode, stillList.name, (texture) => OnClickGalleryListItem(texture));
			}
		}
		/// <summary>
		/// ギャラリーに表示する静止画のリストを返す
		/// </summary>
		/// <returns></returns>
		public List<StillListItem> GetStillList()
		{
			// Entries follow the order of AreaMasterVOs and of each area's still_story.
			List<StillListItem> stillListItems = new List<StillListItem>();
			//ストーリーに静止画が指定されているエリアのみ予め取得
			var storyAreas = MasterVO.Instance.AreaMasterVOs.FindAll(a => a.still_story.Count != 0);

			foreach (var storyArea in storyAreas) {
				//エリアによって見れるかどうか判断しなければいけ無いので、エリアコードも渡す
				//エリア指定外はギャラリーに見れるように-1にしている
				foreach (var still in storyArea.still_story) {
					// Stills of RESULT-kind areas get -1, so they are shown without a progress
					// check; an area with two stills yields two entries that share its code.
					var areaCode = storyArea.region_kind != RegionKind.RESULT ? storyArea.code : -1;
					stillListItems.Add(new StillListItem(still, areaCode));
				}
			}
			return stillListItems;
		}

		public void OnClickExpandStillImage()
		{
			_expandStillImage.gameObject.SetActive(false);
		}

		private void OnClickGalleryListItem(Texture texture)
		{
			_expandStillImage.gameObject.SetActive(true);
			_expandStillImage.texture = texture;
		}

		public void OnClickCloseButton()
		{
			AnimationClose();
		}

		protected override void Dispose()
		{
			base.Dispose();
			Destroy(gameObject);
		}
	}
}
