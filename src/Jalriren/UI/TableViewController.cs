/*
 * Keeps only the cells near the viewport of a Unity ScrollRect alive and reuses them as the list
 * scrolls, laying them out as a vertical list, a horizontal list or a grid. A subclass fills
 * tableData and overrides the per-index size methods, then calls UpdateContents. That call sizes
 * the scroll content, computes visibleRect and clones cellBase until the viewport is covered.
 * Start hides the template and subscribes OnScrollPosChanged. On each scroll event the cells that
 * left one edge are moved to the opposite edge and given the neighbouring data index. The linked
 * list is kept in ascending data-index order, and all placement code depends on that order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Jalriren.UI
{
	/// <summary>
	/// Unity adds a ScrollRect when this component is added, so the getter below always finds one.
	/// </summary>
	[RequireComponent(typeof(ScrollRect))]
	public class TableViewController<T> : ViewController
	{
		[SerializeField]
		RectOffset padding;
		ScrollRect cachedScrollRect;
		/// <summary>
		/// Looks the ScrollRect up on first access and reuses the stored reference afterwards.
		/// </summary>
		public ScrollRect CachedScrollRect {
			get {
				if (cachedScrollRect == null) {
					cachedScrollRect = GetComponent<ScrollRect>();
				}
				return cachedScrollRect;
			}
		}

		/// <summary>
		/// Read live from the ScrollRect, so its vertical flag picks between the vertical and
		/// horizontal paths each time a dispatch runs.
		/// </summary>
		bool isVertical {
			get {
				return CachedScrollRect.vertical;
			}
		}

		/// <summary>
		/// Checked before isVertical in every dispatch, so grid layout wins over the ScrollRect's
		/// orientation.
		/// </summary>
		[SerializeField]
		bool isGrid;
		/// <summary>
		/// Template that is cloned for each cell; it must carry a TableViewCell&lt;T&gt;, and its
		/// parent becomes the parent of every clone.
		/// </summary>
		[SerializeField]
		GameObject cellBase;
		/// <summary>
		/// Grows visibleRect beyond the viewport, so cells are created and kept a little before
		/// they scroll into view.
		/// </summary>
		[SerializeField]
		RectOffset visibleRectPadding;

		/// <summary>
		/// Each entry's position in this list is the DataIndex given to the cell that shows it.
		/// </summary>
		protected List<T> tableData = new List<T>();

		[SerializeField]
		private float spacingHeight = 4;
		[SerializeField]
		private float spacingWidth = 4;
		/// <summary>
		/// Cells per grid row; the row count is ceil(Count / constraintCount).
		/// </summary>
		[SerializeField]
		protected int constraintCount = 5;
		[SerializeField]
		protected int raneNum = 3;

		/// <summary>
		/// Ordered by DataIndex, so First is the top or leftmost cell; reuse rotates nodes between
		/// the two ends instead of creating cells.
		/// </summary>
		LinkedList<TableViewCell<T>> cells = new LinkedList<TableViewCell<T>>();
		Rect visibleRect = new Rect();
		/// <summary>
		/// Starts above any normal normalized position, so the first vertical or grid event calls
		/// the reuse method with 1 and the first horizontal event calls it with -1.
		/// </summary>
		Vector2 prevScrollPos = new Vector2(1000f, 1000f);

		protected virtual void Awake()
		{
		}

		/// <summary>
		/// Base size is 0; subclasses override this, and grid code passes a row index here or uses
		/// index 0 as the uniform row height.
		/// </summary>
		protected virtual float CellHeightAtIndex(int index)
		{
			return 0;
		}

		protected virtual float CellWidthAtIndex(int index)
		{
			return 0;
		}


		/// <summary>
		/// Sets only the scrolling axis of content.sizeDelta; the other axis keeps its current
		/// value. Example in vertical mode with 3 items of height 50, spacing 4 and padding 10/10:
		/// 50+50+4+50+4 = 158, plus 20 gives 178.
		/// </summary>
		protected void UpdateContentSize()
		{
			var size = CachedScrollRect.content.sizeDelta;
			if (isGrid) {
				float total = 0;
				// Row count by float division; 12 items with constraintCount 5 gives ceil(2.4) = 3
				// rows.
				for (int i = 0; i < Mathf.Ceil(tableData.Count / (float)constraintCount); i++) {
					total += CellHeightAtIndex(i);
					if (i > 0)
					{
						total += spacingHeight;
					}
				}
				size.y = padding.top + total + padding.bottom;
			} else if (isVertical) {
				float total = 0;
				for (int i = 0; i < tableData.Count; i++)
				{
					total += CellHeightAtIndex(i);
					if (i > 0)
					{
						total += spacingHeight;
					}
				}
				size.y = padding.top + total + padding.bottom;
			} else {
				float total = 0;
				for (int i = 0; i < tableData.Count; i++)
				{
					total += CellWidthAtIndex(i);
					if (i > 0)
					{
						total += spacingWidth;
					}
				}
				size.x = padding.left + total + padding.right;
			}
			// sizeDelta is a struct copy, so the changed value has to be written back to take
			// effect.
			CachedScrollRect.content.sizeDelta = size;
		}	

		public virtual void Dispose()
		{
			if (cells != null) {
				foreach (var cell in cells) {
					cell.Dispose();
				}
			}
		}

		/// <summary>
		/// Hides the template so it is never shown as a cell, then routes every scroll change to
		/// OnScrollPosChanged.
		/// </summary>
		protected virtual void Start()
		{
			cellBase.SetActive(false);
			CachedScrollRect.onValueChanged.AddListener(OnScrollPosChanged);
		}

		/// <summary>
		/// Stores the clone's scale, size and offsets before reparenting and puts them back
		/// afterwards. The cell is appended to the end of the pool, so callers must create cells in
		/// increasing index order.
		/// </summary>
		TableViewCell<T> CreateCellForIndex(int index)
		{
			var go = (GameObject)Instantiate(cellBase);
			go.SetActive(true);
			var cell = go.GetComponent<TableViewCell<T>>();

			var localScale = cell.transform.localScale;
			var rt = cell.CachedRectTransform.sizeDelta;
			var minRT = cell.CachedRectTransform.offsetMin;
			var maxRT = cell.CachedRectTransform.offsetMax;

			cell.transform.SetParent(cellBase.transform.parent, false);

			cell.transform.localScale = localScale;
			cell.CachedRectTransform.sizeDelta = rt;
			cell.CachedRectTransform.offsetMin = minRT;
			cell.CachedRectTransform.offsetMax = maxRT;

			UpdateCellForIndex(cell, index);

			cells.AddLast(cell);

			return cell;
		}
		/// <summary>
		/// An index outside 0..Count-1 deactivates the cell instead of removing it, so the pool
		/// size is kept. Height and Width are set only for valid indices, so a hidden cell keeps
		/// its old size, and neighbours are still placed from its edges.
		/// </summary>
		void UpdateCellForIndex(TableViewCell<T> cell, int index)
		{
			cell.DataIndex = index;
			if (cell.DataIndex >= 0 && cell.DataIndex <= tableData.Count - 1) {
				cell.gameObject.SetActive(true);
				cell.UpdateContent(tableData[cell.DataIndex]);
				cell.Height = CellHeightAtIndex(cell.DataIndex);
				cell.Width = CellWidthAtIndex(cell.DataIndex);
			} else {
				cell.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Works in content coordinates with y growing upward: visibleRect.y is the top edge and
		/// visibleRect.y - height is the bottom edge. Example: content anchored y 300 and padding
		/// top 20 give top = -280.
		/// </summary>
		void UpdateVisibleRect()
		{
			visibleRect.x = -CachedScrollRect.content.anchoredPosition.x - visibleRectPadding.left;
			visibleRect.y = -CachedScrollRect.content.anchoredPosition.y + visibleRectPadding.top;
			visibleRect.width = CachedRectTransform.rect.width + visibleRectPadding.left + visibleRectPadding.right;
			visibleRect.height = CachedRectTransform.rect.height + visibleRectPadding.top + visibleRectPadding.bottom;
		}

		/// <summary>
		/// With fixPos true, inertia is stopped and the content goes back to its start before the
		/// cells are rebuilt.
		/// </summary>
		protected void UpdateContents(bool fixPos = true)
		{
			if (isGrid) {
				UpdateGridContents(fixPos);
			} else if (isVertical) {
				UpdateVerticalContents(fixPos);
			} else {
				UpdateHorizontalContents(fixPos);
			}
		}
		protected void UpdateVerticalContents(bool fixPos)
		{
			if (fixPos) {
				CachedScrollRect.StopMovement();
				CachedScrollRect.content.anchoredPosition = new Vector2 (CachedScrollRect.content.anchoredPosition.x, 0f);
			}

			// Content size is set before the visible rect is measured, so the rect reflects the
			// new content.
			UpdateContentSize();
			UpdateVisibleRect();

			// With no cells yet, walks down from -padding.top by height plus spacing, creates only
			// the first cell whose top or bottom edge is in view, and lets the fill step add the
			// rest.
			if (cells.Count < 1) {
				var top = new Vector2(0f, -padding.top);

				for (int i = 0; i < tableData.Count; i++) {
					var height = CellHeightAtIndex(i);
					var bottom = top + new Vector2(0f, -height);

					// ビジブルの範囲に入っている場合(上か下かどっちか)
					if ((top.y <= visibleRect.y && top.y >= visibleRect.y - visibleRect.height)
					    || (bottom.y <= visibleRect.y && bottom.y >= visibleRect.y - visibleRect.height)) {
						var cell = CreateCellForIndex(i);
						cell.Top = top;
						break;
					}

					top = bottom + new Vector2(0f, -spacingHeight);
				}

				FillVisibleRectWithVerticalCells();
			} else {
				// Grows the pool first, in case the data or viewport has grown, then rebinds every
				// existing cell.
				FillVisibleRectWithVerticalCells();

				var node = cells.First;
				// fixPos restarts the list at index 0 at the top; otherwise the first cell keeps
				// its index, and rebinding refreshes its content and size.
				if (fixPos) {
					UpdateCellForIndex(node.Value, 0);
					node.Value.Top = new Vector2(0f, -padding.top);
				} else {
					UpdateCellForIndex(node.Value, cells.First.Value.DataIndex);
				}

				node = node.Next;
				// Each following cell takes the previous index + 1 and sits one spacing below the
				// previous cell, so the pool stays a contiguous run.
				while (node != null) {
					UpdateCellForIndex(node.Value, node.Previous.Value.DataIndex + 1);
					node.Value.Top = node.Previous.Value.Bottom + new Vector2(0f, -spacingHeight);
					node = node.Next;
				}

				if (tableData.Count > 0) {
					// Scrolls back to the first cell's item and reuses the cells that now fall
					// below the view; the index is clamped because the first cell may hold -1 and
					// be hidden.
					if (!fixPos) {
						int dataIndex = cells.First.Value.DataIndex;
						if (dataIndex < 0) dataIndex = 0;
						SetScrollPos(tableData [dataIndex], false);
						UpdateVisibleRect ();
						ReuseVerticalCells(-1);
					}
				}
			}
		}

		/// <summary>
		/// Appends cells below the last one until the next top would fall below the visible bottom
		/// or the data runs out. It does nothing on an empty pool, because creating the first cell
		/// is the caller's job.
		/// </summary>
		void FillVisibleRectWithVerticalCells()
		{
			if (cells.Count < 1) return;

			var cell = cells.Last.Value;
			int dataIndex = cell.DataIndex + 1;
			var top = cell.Bottom + new Vector2(0f, -spacingHeight);

			while (dataIndex < tableData.Count && top.y >= visibleRect.y - visibleRect.height) {
				var nextCell = CreateCellForIndex(dataIndex);
				nextCell.Top = top;
				cell = nextCell;
				dataIndex = cell.DataIndex + 1;
				top = cell.Bottom + new Vector2(0f, -spacingHeight);
			}
		}

		/// <summary>
		/// Mirrors the vertical path along x, which grows to the right from padding.left; the
		/// visible span is visibleRect.x to x + width.
		/// </summary>
		void UpdateHorizontalContents(bool fixPos)
		{
			if (fixPos) {
				CachedScrollRect.StopMovement();
				CachedScrollRect.content.anchoredPosition = new Vector2 (0f, CachedScrollRect.content.anchoredPosition.y);
			}

			UpdateContentSize();
			UpdateVisibleRect();

			if (cells.Count < 1) {
				var left = new Vector2(padding.left, 0f);

				for (int i = 0; i < tableData.Count; i++) {
					var width = CellWidthAtIndex(i);
					var right = left + new Vector2(width, 0f);

					// ビジブルの範囲に入っている場合(右か左かどっちか)
					if ((left.x >= visibleRect.x && left.x <= visibleRect.x + visibleRect.width)
					    || (right.x >= visibleRect.x && right.x <= visibleRect.x + visibleRect.width)) {
						var cell = CreateCellForIndex(i);
						cell.Left = left;
						break;
					}

					left = right + new Vector2(spacingWidth, 0f);
				}

				FillVisibleRectWithHorizontalCells();
			} else {
				// Grows the pool, then re-lays every cell left to right from the first cell, each
				// at the previous Right plus spacingWidth.
				FillVisibleRectWithHorizontalCells();

				var node = cells.First;
				if (fixPos) {
					UpdateCellForIndex(node.Value, 0);
					node.Value.Left = new Vector2(padding.left, 0f);
				} else {
					UpdateCellForIndex(node.Value, cells.First.Value.DataIndex);
				}

				node = node.Next;
				while (node != null) {
					UpdateCellForIndex(node.Value, node.Previous.Value.DataIndex + 1);
					node.Value.Left = node.Previous.Value.Right + new Vector2(spacingWidth, 0f);
					node = node.Next;
				}

				if (tableData.Count > 0) {
					if (!fixPos) {
						int dataIndex = cells.First.Value.DataIndex;
						if (dataIndex < 0) dataIndex = 0;
						SetScrollPos(tableData [dataIndex], false);
						UpdateVisibleRect ();
						ReuseHorizontalCells(-1);
					}
				}
			}
		}

		/// <summary>
		/// Appends cells to the right of the last one until the next left edge passes the visible
		/// right edge or the data ends.
		/// </summary>
		void FillVisibleRectWithHorizontalCells()
		{
			if (cells.Count < 1) return;

			var cell = cells.Last.Value;
			int dataIndex = cell.DataIndex + 1;
			var left = cell.Right + new Vector2(spacingWidth, 0f);

			while (dataIndex < tableData.Count && left.x <= visibleRect.x + visibleRect.width) {
				var nextCell = CreateCellForIndex(dataIndex);
				nextCell.Left = left;
				cell = nextCell;
				dataIndex = cell.DataIndex + 1;
				left = cell.Right + new Vector2(spacingWidth, 0f);
			}
		}

		protected void UpdateGridContents(bool fixPos)
		{
			if (fixPos) {
				CachedScrollRect.StopMovement();
				CachedScrollRect.content.anchoredPosition = new Vector2 (CachedScrollRect.content.anchoredPosition.x, 0f);
			}

			UpdateContentSize();
			UpdateVisibleRect();

			// Scans rows downward and creates only the first cell of the first row with an edge in
			// view, at data index i * constraintCount (gridCount stays 0) and x padding.left.
			if (cells.Count < 1) {
				var top = new Vector2(padding.left, -padding.top);

				int gridCount = 0;

				for (int i = 0; i < tableData.Count; i++) {
					var height = CellHeightAtIndex(i);
					var bottom = top + new Vector2(0f, -height);

					// ビジブルの範囲に入っている場合(上か下かどっちか)
					if ((top.y <= visibleRect.y && top.y >= visibleRect.y - visibleRect.height)
						|| (bottom.y <= visibleRect.y && bottom.y >= visibleRect.y - visibleRect.height)) {
						var cell = CreateCellForIndex(i * constraintCount + gridCount);
						cell.Top = new Vector2(padding.left, top.y);
						cell.Left = new Vector2(padding.left, top.y);

						break;
					}

					top = bottom + new Vector2(0f, -spacingHeight);
				}
				// firstCount 1 because the first slot of that row is already filled, so only
				// constraintCount - 1 more cells are added to it.
				FillVisibleRectWithGridCells(1);
			} else {
				FillVisibleRectWithGridCells();

				var node = cells.First;
				if (fixPos) {
					UpdateCellForIndex(node.Value, 0);
					node.Value.Top  = new Vector2(padding.left, -padding.top);
					node.Value.Left = new Vector2(padding.left, -padding.top);
				} else {
					UpdateCellForIndex(node.Value, cells.First.Value.DataIndex);
				}

				node = node.Next;
				// i is the 1-based position of node in the pool. With constraintCount 5, positions
				// 6, 11, … start a new row at padding.left below the previous cell; the others sit
				// right of the previous cell on its top line.
				int i = 2;
				while (node != null) {

					UpdateCellForIndex(node.Value, node.Previous.Value.DataIndex + 1);
					if((i - 1)%constraintCount == 0){
						node.Value.Top   = new Vector2(padding.left, node.Previous.Value.Bottom.y - spacingHeight);
						node.Value.Left  = new Vector2(padding.left, node.Previous.Value.Bottom.y - spacingHeight);
					}else{
						node.Value.Top   = new Vector2(node.Previous.Value.Right.x + spacingWidth, node.Previous.Value.Top.y);
						node.Value.Left  = new Vector2(node.Previous.Value.Right.x + spacingWidth, node.Previous.Value.Top.y);
					}
					node = node.Next;
					i++;
				}

				if (tableData.Count > 0) {
					if (!fixPos) {
						int dataIndex = cells.First.Value.DataIndex;
						if (dataIndex < 0) dataIndex = 0;
						SetScrollPos(tableData [dataIndex], false);
						UpdateVisibleRect ();
						ReuseGridCells(-1);
					}
				}


			}
		}

		/// <summary>
		/// Fills whole rows: the inner loop places constraintCount cells, starting at firstCount
		/// only for the first row, without checking Count. Indices past the end therefore give
		/// hidden cells. Each new row is one CellHeightAtIndex(0) + spacingHeight lower and starts
		/// at padding.left.
		/// </summary>
		void FillVisibleRectWithGridCells(int firstCount = 0)
		{
			if (cells.Count < 1) return;

			var cell = cells.Last.Value;
			int dataIndex = cell.DataIndex + 1;
			var top = cell.Top.y;
			var left = new Vector2(cell.Right.x, top) + new Vector2(spacingWidth, 0f);

			while (dataIndex < tableData.Count && top >= visibleRect.y - visibleRect.height) {
				for(int i = firstCount; i < constraintCount ; i++){
					firstCount = 0;
					var nextCell = CreateCellForIndex(dataIndex);
					nextCell.Left = left;
					cell = nextCell;
					dataIndex = cell.DataIndex + 1;
					left = new Vector2(cell.Right.x, top) + new Vector2(spacingWidth, 0f);
				}

				//新しい段の処理
				top = top - (CellHeightAtIndex(0) + spacingHeight);
				left = new Vector2(padding.left, top);

			}
		}

		public void OnScrollPosChanged(Vector2 scrollPos)
		{
			if (isGrid) {
				OnGridScrollPosChanged(scrollPos);
			} else if (isVertical) {
				OnVerticalScrollPosChanged(scrollPos);
			} else {
				OnHorizontalScrollPosChanged(scrollPos);
			}
		}
		/// <summary>
		/// ScrollRect's normalized y is 1 at the top and 0 at the bottom. A smaller y means the
		/// view moved toward the end of the list, so cells that left the top are recycled to the
		/// bottom.
		/// </summary>
		public void OnVerticalScrollPosChanged(Vector2 scrollPos)
		{
			UpdateVisibleRect();

			if (scrollPos.y < prevScrollPos.y) {
				ReuseVerticalCells(1);
			} else if (scrollPos.y > prevScrollPos.y) {
				ReuseVerticalCells(-1);
			}

			prevScrollPos = scrollPos;
		}
		/// <summary>
		/// For a positive direction, cells whose bottom is above the visible top are moved after
		/// the last cell with index + 1, then any gap is filled. For a negative direction, cells
		/// whose top is below the visible bottom move before the first cell with index - 1. An
		/// index of -1 or past the end simply hides the cell.
		/// </summary>
		void ReuseVerticalCells(int scrollDirection)
		{
			if (cells.Count < 1) return;

			if (scrollDirection > 0) { // up
				var first = cells.First.Value;
				while (first.Bottom.y > visibleRect.y) {
					var last = cells.Last.Value;
					UpdateCellForIndex(first, last.DataIndex + 1);
					first.Top = last.Bottom + new Vector2(0f, -spacingHeight);
					cells.AddLast(first);
					cells.RemoveFirst();
					first = cells.First.Value;
				}
				FillVisibleRectWithVerticalCells();
			} else if (scrollDirection < 0) { // down
				var last = cells.Last.Value;
				while (last.Top.y < visibleRect.y - visibleRect.height) {
					var first = cells.First.Value;
					UpdateCellForIndex(last, first.DataIndex - 1);
					last.Bottom = first.Top + new Vector2(0f, spacingHeight);
					cells.AddFirst(last);
					cells.RemoveLast();
					last = cells.Last.Value;
				}
			}

		}

		/// <summary>
		/// Normalized x grows from left to right, so a larger x recycles cells that left the left
		/// edge to the right end.
		/// </summary>
		public void OnHorizontalScrollPosChanged(Vector2 scrollPos)
		{
			UpdateVisibleRect();

			if (scrollPos.x < prevScrollPos.x) {
				ReuseHorizontalCells(-1);
			} else if (scrollPos.x > prevScrollPos.x) {
				ReuseHorizontalCells(1);
			}

			prevScrollPos = scrollPos;
		}
		void ReuseHorizontalCells(int scrollDirection)
		{
			if (cells.Count < 1) return;

			if (scrollDirection > 0) {
				var first = cells.First.Value;
				while (first.Right.x < visibleRect.x) {
					var last = cells.Last.Value;
					UpdateCellForIndex(first, last.DataIndex + 1);
					first.Left = last.Right + new Vector2(spacingWidth, 0f);
					cells.AddLast(first);
					cells.RemoveFirst();
					first = cells.First.Value;
				}
				FillVisibleRectWithHorizontalCells();
			} else if (scrollDirection < 0) {
				var last = cells.Last.Value;
				while (last.Left.x > visibleRect.x + visibleRect.width) {
					var first = cells.First.Value;
					UpdateCellForIndex(last, first.DataIndex - 1);
					last.Right = first.Left + new Vector2(-spacingWidth, 0f);
					cells.AddFirst(last);
					cells.RemoveLast();
					last = cells.Last.Value;
				}
			}
		}

		public void OnGridScrollPosChanged(Vector2 scrollPos)
		{
			UpdateVisibleRect();

			if (scrollPos.y < prevScrollPos.y) {
				ReuseGridCells(1);
			} else if (scrollPos.y > prevScrollPos.y) {
				ReuseGridCells(-1);
			}

			prevScrollPos = scrollPos;
		}

		/// <summary>
		/// Moves a whole row of constraintCount cells per pass and repeats until the first (or
		/// last) cell is back in range.
		/// </summary>
		void ReuseGridCells(int scrollDirection)
		{
			bool exitFlg = false;

			if (cells.Count < 1) return;

			if (scrollDirection > 0) { // up
				do{
					var first = cells.First.Value;
					if (first.Bottom.y > visibleRect.y) {
						for(int i = 0; i < constraintCount; i++){
							var last = cells.Last.Value;
							UpdateCellForIndex(first, last.DataIndex + 1);

							Vector2 newLeft =  new Vector2(last.Right.x + spacingWidth, last.Top.y);
							// A cell that would reach visibleRect.width wraps to padding.left on a
							// new row below the current last cell.
							if((last.Right.x + spacingWidth + CellWidthAtIndex(0)) >= visibleRect.width){
								newLeft = new Vector2(padding.left, last.Bottom.y - spacingHeight);
							}
							first.Top  = newLeft;
							first.Left = newLeft;
							cells.AddLast(first);
							cells.RemoveFirst();
							first = cells.First.Value;
						}
					}else{
						exitFlg = true;
					}
				}while(exitFlg == false);
			} else if (scrollDirection < 0) { // down
				do{
					var last = cells.Last.Value;
					if (last.Top.y <=  visibleRect.y - visibleRect.height) {
						for(int i = 0; i < constraintCount; i++){
							var first = cells.First.Value;
							UpdateCellForIndex(last, first.DataIndex - 1);

							Vector2 newLeft =  new Vector2(first.Left.x - CellWidthAtIndex(0) - spacingWidth, first.Top.y);
							//戻す場所がマイナスの時、新しい段の右端に格納
							if(first.Left.x - spacingWidth - CellWidthAtIndex(0) < 0){
								newLeft = new Vector2(padding.left + (CellWidthAtIndex(0) + spacingWidth) * (constraintCount - 1), first.Top.y + CellHeightAtIndex(0) + spacingHeight);
							}
							last.Top  = newLeft;
							last.Left = newLeft;

							cells.AddFirst(last);
							cells.RemoveLast();
							last = cells.Last.Value;
						}
					}else{
						exitFlg = true;
					}
				}while(exitFlg == false);
			}
		}

		/// <summary>
		/// Uses the item's first IndexOf match and the size of index 0 as a uniform size. A grid
		/// uses whole rows: index 12 with 5 columns gives row 2. The horizontal offset is negated
		/// because content moves left, and the normalized position is clamped back into 0..1.
		/// Internal callers pass updateCell false because they have just rebound the cells.
		/// </summary>
		protected void SetScrollPos(T item, bool updateCell = true)
		{
			if (updateCell) UpdateCells();

			if (isGrid) {
				var y = (tableData.IndexOf(item) / constraintCount) * (CellHeightAtIndex(0) + spacingHeight);
				CachedScrollRect.content.anchoredPosition = new Vector2(CachedScrollRect.content.anchoredPosition.x, y);
				CachedScrollRect.normalizedPosition = new Vector2(
					CachedScrollRect.normalizedPosition.x,
					Mathf.Clamp01(CachedScrollRect.normalizedPosition.y)
				);
			} else if (isVertical) {
				var y = tableData.IndexOf(item) * (CellHeightAtIndex(0) + spacingHeight);
				CachedScrollRect.content.anchoredPosition = new Vector2(CachedScrollRect.content.anchoredPosition.x, y);
				CachedScrollRect.normalizedPosition = new Vector2(
					CachedScrollRect.normalizedPosition.x,
					Mathf.Clamp01(CachedScrollRect.normalizedPosition.y)
				);
			} else {
				var x = (padding.left + tableData.IndexOf(item) * (CellWidthAtIndex(0) + spacingWidth)) * -1;
				CachedScrollRect.content.anchoredPosition = new Vector2(x, CachedScrollRect.content.anchoredPosition.y);
				CachedScrollRect.normalizedPosition = new Vector2(
					Mathf.Clamp01(CachedScrollRect.normalizedPosition.x),
					CachedScrollRect.normalizedPosition.y
				);
			}
		}
	
		/// <summary>
		/// Refreshes content and size of each pooled cell at its current index without moving any
		/// cell, then recomputes the content size.
		/// </summary>
		protected void UpdateCells()
		{
			foreach (var cell in cells) {
				UpdateCellForIndex(cell, cell.DataIndex);
			}
			UpdateContentSize();
		}
		
	}
}
