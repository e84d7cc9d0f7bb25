using UnityEngine;

namespace Jalriren.UI
{
	/// <summary>
	/// One pooled cell of a TableViewController. The controller sets DataIndex, passes the item
	/// to UpdateContent and then places the cell by one of its edges. Edges are in the parent's
	/// coordinates: the anchored position plus that edge of the cell's own rect.
	/// </summary>
	public class TableViewCell<T> : ViewController
	{
		public int DataIndex { get; set; }

		public virtual void UpdateContent(T itemData)
		{
		}

		public virtual void Dispose()
		{
		}

		public float Height {
			get { return CachedRectTransform.sizeDelta.y; }
			set {
				var sizeDelta = CachedRectTransform.sizeDelta;
				sizeDelta.y = value;
				CachedRectTransform.sizeDelta = sizeDelta;
			}
		}

		public float Width {
			get { return CachedRectTransform.sizeDelta.x; }
			set {
				var sizeDelta = CachedRectTransform.sizeDelta;
				sizeDelta.x = value;
				CachedRectTransform.sizeDelta = sizeDelta;
			}
		}

		public Vector2 Top {
			get { return CachedRectTransform.anchoredPosition + new Vector2(0f, CachedRectTransform.rect.yMax); }
			set { CachedRectTransform.anchoredPosition = value - new Vector2(0f, CachedRectTransform.rect.yMax); }
		}

		public Vector2 Bottom {
			get { return CachedRectTransform.anchoredPosition + new Vector2(0f, CachedRectTransform.rect.yMin); }
			set { CachedRectTransform.anchoredPosition = value - new Vector2(0f, CachedRectTransform.rect.yMin); }
		}

		public Vector2 Left {
			get { return CachedRectTransform.anchoredPosition + new Vector2(CachedRectTransform.rect.xMin, 0f); }
			set { CachedRectTransform.anchoredPosition = value - new Vector2(CachedRectTransform.rect.xMin, 0f); }
		}

		public Vector2 Right {
			get { return CachedRectTransform.anchoredPosition + new Vector2(CachedRectTransform.rect.xMax, 0f); }
			set { CachedRectTransform.anchoredPosition = value - new Vector2(CachedRectTransform.rect.xMax, 0f); }
		}
	}
}
