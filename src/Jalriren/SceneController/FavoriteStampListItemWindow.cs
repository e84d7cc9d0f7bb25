/*
 * Window that rebuilds a grid of favorite-toggle stamp cells for one category at a time: chat is
 * 1, matching 2 and battle 3, and each tab handler stores the category before rebuilding.
 */
using System.Linq;
using Jalriren.Core;
using Jalriren.UI;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.SceneController
{
	public class FavoriteStampListItemWindow : WindowBase
	{
		[SerializeField]
		private Transform _content;

		[SerializeField]
		private GameObject _stampIconPrefab;

		[SerializeField]
		private ToggleListManager _toggleList;
		[SerializeField]
		private ScrollRect _scroll;

		private int _category;

		public void Initialize()
		{
			_category = 1;
			_toggleList.Initialize(0);
			SetStampList(_category);
		}

		public void SetStampList(int category)
		{
			//スクロールリストの初期化
			if (_content.childCount > 1) {
				_content.DestroyAllChild();
				_scroll.verticalNormalizedPosition = 1;
			}
			// Every stamp master whose categoris list contains the category gets a cell, so one
			// stamp can appear under several tabs.
			var stampMasters = App.core.stampMasters.Values.Where(a => a.categoris.Contains(category)).ToList();
			foreach (var stampMaster in stampMasters) {
				var item = Instantiate(_stampIconPrefab).GetComponent<FavoriteStampListItem>();
				item.gameObject.SetActiveEx(true);
				item.Initialize(stampMaster, category);
				item.transform.SetParent(_content, false);
			}
		}

		public void OnClickChat()
		{
			_category = 1;
			SetStampList(_category);
		}

		public void OnClickMatching()
		{
			_category = 2;
			SetStampList(_category);
		}
		public void OnClickBattle()
		{
			_category = 3;
			SetStampList(_category);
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
