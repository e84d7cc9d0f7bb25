/*
 * Popup that lists the player's enhancement items with one prefab row per item, and closes with an
 * animation.
 */
using System.Linq;
using Jalriren.Core;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.SceneController
{
	/// <summary>
	/// 強化アイテム一覧pop
	/// </summary>
	public class EnhancementItemListWindow : WindowBase
	{
		[SerializeField]
		private Transform _content;

		[SerializeField]
		private GameObject _itemListItemPrefab;
		[SerializeField]
		private GameObject _noItemText;

		public void Initialize()
		{
			// Lists owned items whose master kind is ENHANCEMENT, ordered by item code.
			var masters = App.core.items.Where(a => a.master.kind == (int)ItemMasterVO.ITEM_KIND.ENHANCEMENT).OrderBy(a => a.item_code).ToList();

			foreach (var item in masters) {
				var itemListItem = Instantiate(_itemListItemPrefab).GetComponent<EnhancementItemListItem>();
				itemListItem.Initialize(item.master);
				itemListItem.gameObject.SetActive(true);
				itemListItem.transform.SetParent(_content);
			}
			// The no-item text is only ever hidden here; with zero matching items it keeps
			// whatever active state the prefab gave it.
			if (masters.Count > 0) {
				_noItemText.SetActive(false);
			}
		}

		public void OnClickCloseButton()
		{
			AnimationClose();
		}

		/// <summary>
		/// Runs the base disposal first, then destroys the window's own GameObject.
		/// </summary>
		protected override void Dispose()
		{
			base.Dispose();
			Destroy(gameObject);
		}
	}
}
