using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace MyCar.Droid
{
    /// <summary>
    /// The tiles of a PagedDragDropGrid, laid out page by page in the adapter's rows and columns;
    /// each page is one screen wide. A long press picks a tile up, and releasing it over another
    /// tile of the same page (or a long press on that tile) swaps the two through the adapter,
    /// which keeps the new order.
    /// </summary>
    public class DragDropGrid : ViewGroup, View.IOnLongClickListener
    {
        public const int TOP = 1;
        public const int BOTTOM = 2;

        private PagedDragDropGridAdapter adapter;
        private PagedContainer container;
        private View.IOnClickListener onClickListener;
        /// <summary>
        /// Page and index in the page of every child, in child order.
        /// </summary>
        private List<(int Page, int Index)> positions = new List<(int Page, int Index)>();
        private int dragged = -1;

        public DragDropGrid(Context context) : base(context)
        {
        }

        public void setAdapter(PagedDragDropGridAdapter adapter)
        {
            this.adapter = adapter;
            reloadViews();
        }

        public void setContainer(PagedContainer container)
        {
            this.container = container;
        }

        public void setOnClickListener(View.IOnClickListener l)
        {
            onClickListener = l;
            for (int i = 0; i < ChildCount; i++)
            {
                GetChildAt(i).SetOnClickListener(l);
            }
        }

        public void reloadViews()
        {
            RemoveAllViews();
            positions.Clear();
            dragged = -1;
            if (adapter == null)
                return;

            for (int page = 0; page < adapter.pageCount(); page++)
            {
                for (int index = 0; index < adapter.itemCountInPage(page); index++)
                {
                    View v = adapter.view(page, index);
                    v.SetOnLongClickListener(this);
                    if (onClickListener != null)
                        v.SetOnClickListener(onClickListener);
                    positions.Add((page, index));
                    AddView(v);
                }
            }
        }

        public void removeItem(int page, int index)
        {
            adapter.deleteItem(page, index);
            reloadViews();
        }

        public int getRowHeightSize()
        {
            return adapter != null && MeasuredHeight > 0 ? MeasuredHeight / adapter.rowCount() : 0;
        }

        /// <summary>
        /// Picks the tile up. A long press on another tile while one is held drops the held tile
        /// there, the same as releasing it over that tile.
        /// </summary>
        public bool OnLongClick(View v)
        {
            int index = IndexOfChild(v);
            if (index < 0)
                return false;
            if (dragged >= 0 && dragged != index)
            {
                Drop(index);
                return true;
            }
            dragged = index;
            container?.disableScroll();
            v.Alpha = 0.5f;
            return true;
        }

        /// <summary>
        /// While a tile is held the grid takes the touches, so the release lands here.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return dragged >= 0;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (dragged < 0)
                return base.OnTouchEvent(e);

            if (e.Action == MotionEventActions.Up)
            {
                Drop(ChildAt(e.GetX(), e.GetY()));
            }
            else if (e.Action == MotionEventActions.Cancel)
            {
                Drop(-1);
            }
            return true;
        }

        /// <summary>
        /// Swaps the held tile with the target tile of the same page; any other target just puts
        /// the tile back.
        /// </summary>
        private void Drop(int target)
        {
            var from = positions[dragged];
            if (target >= 0 && target != dragged && positions[target].Page == from.Page)
            {
                adapter.swapItems(from.Page, from.Index, positions[target].Index);
            }
            container?.enableScroll();
            reloadViews();
        }

        private int PageWidth(int measuredWidth)
        {
            return DisplayDimens.ScreenWidth > 0 ? DisplayDimens.ScreenWidth : measuredWidth;
        }

        /// <summary>
        /// Index of the child whose cell holds the point, or -1.
        /// </summary>
        private int ChildAt(float x, float y)
        {
            int pageWidth = PageWidth(Width);
            int cellWidth = pageWidth / adapter.columnCount();
            int cellHeight = Height / adapter.rowCount();
            if (cellWidth <= 0 || cellHeight <= 0 || x < 0 || y < 0)
                return -1;
            int page = (int)x / pageWidth;
            int index = ((int)y / cellHeight) * adapter.columnCount() + ((int)x % pageWidth) / cellWidth;
            return positions.IndexOf((page, index));
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int pages = adapter != null ? System.Math.Max(1, adapter.pageCount()) : 1;
            int pageWidth = PageWidth(MeasureSpec.GetSize(widthMeasureSpec));
            int columns = adapter != null ? adapter.columnCount() : 1;
            int rows = adapter != null ? adapter.rowCount() : 1;
            int height = MeasureSpec.GetSize(heightMeasureSpec);
            if (height <= 0)
                height = rows * pageWidth / columns;

            int cellWidth = pageWidth / columns;
            int cellHeight = height / rows;
            for (int i = 0; i < ChildCount; i++)
            {
                GetChildAt(i).Measure(MeasureSpec.MakeMeasureSpec(cellWidth, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(cellHeight, MeasureSpecMode.Exactly));
            }
            SetMeasuredDimension(pageWidth * pages, height);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            if (adapter == null)
                return;
            int pageWidth = PageWidth(r - l);
            int cellWidth = pageWidth / adapter.columnCount();
            int cellHeight = (b - t) / adapter.rowCount();
            for (int i = 0; i < ChildCount; i++)
            {
                var (page, index) = positions[i];
                int left = page * pageWidth + index % adapter.columnCount() * cellWidth;
                int top = index / adapter.columnCount() * cellHeight;
                GetChildAt(i).Layout(left, top, left + cellWidth, top + cellHeight);
            }
        }
    }

    /// <summary>
    /// The tiles of one page of the grid, in display order.
    /// </summary>
    public class Page
    {
        private List<Item> items = new List<Item>();

        public void addItem(Item item)
        {
            items.Add(item);
        }

        public List<Item> GetItems()
        {
            return items;
        }

        public void swapItems(int itemIndexA, int itemIndexB)
        {
            Item a = items[itemIndexA];
            items[itemIndexA] = items[itemIndexB];
            items[itemIndexB] = a;
        }

        public void deleteItem(int itemIndex)
        {
            items.RemoveAt(itemIndex);
        }

        public void Clear()
        {
            items.Clear();
        }
    }
}
