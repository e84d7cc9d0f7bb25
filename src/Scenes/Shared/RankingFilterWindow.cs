using System;
using System.Linq;
using Jalriren.SceneController;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shared
{
	/// <summary>
	/// Lets the player pick the rank category of a ranking: one button per rank band of the same
	/// ranking (kind and kind_code) and period as the current category, lowest band first; the
	/// current one is shown lit.
	/// </summary>
	public class RankingFilterWindow : WindowBase
	{
		[SerializeField]
		private GameObject _categoryButtonPrefab;
		[SerializeField]
		private Transform _categoryButtonParent;

		private Action<RankingCategoryMasterVO> _onSelect;

		/// <summary>
		/// onSelect runs with the tapped category, then the window closes.
		/// </summary>
		public void Initialize(RankingCategoryMasterVO currentCategory, Action<RankingCategoryMasterVO> onSelect)
		{
			_onSelect = onSelect;

			var categories = MasterVO.Instance.RankingCategoryMasterVOs
				.Where(a => a.kind == currentCategory.kind && a.kind_code == currentCategory.kind_code
					&& a.beginning_at == currentCategory.beginning_at && a.end_at == currentCategory.end_at)
				.OrderBy(a => a.min_rank)
				.ToList();
			foreach (var category in categories)
			{
				var selected = category;
				var go = Instantiate(_categoryButtonPrefab, _categoryButtonParent, false);
				go.SetActive(true);
				go.FindDeep("Text").GetComponent<Text>().text = category.categoryLabel;
				go.GetComponent<Image>().color = category.code == currentCategory.code ? Color.white : Color.gray;
				go.GetComponent<Button>().onClick.AddListener(() => OnClickCategoryButton(selected));
			}
		}

		private void OnClickCategoryButton(RankingCategoryMasterVO category)
		{
			if (mode != Mode.Opened) return;
			if (_onSelect != null)
			{
				_onSelect(category);
			}
			AnimationClose();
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
