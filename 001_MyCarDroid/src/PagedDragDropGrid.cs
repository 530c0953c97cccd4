/*
 * A horizontal scroll view that shows a DragDropGrid as pages one measured width wide and snaps to
 * whole pages. Touches go first to a GestureDetector: a fast fling turns one page, and any other
 * release snaps to the nearest page. Each page change is passed to the page-changed listener. The
 * adapter supplies the page count and reaches the grid only through setAdapter; constructors that
 * take an adapter just store it. A page restored before layout is scrolled to on the next layout
 * pass.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AppsLibrary.Fragments;

namespace MyCar.Droid
{
    public class PagedDragDropGrid : HorizontalScrollView, PagedContainer, GestureDetector.IOnGestureListener, View.IOnTouchListener
    {
        private int activePage;
        private bool activePageRestored;
        private DragDropGrid grid;
        private PagedDragDropGridAdapter adapter;
        private View.IOnClickListener listener;
        private GestureDetector gestureScanner;
        private OnPageChangedListener pageChangedListener;
        /// <summary>
        /// Horizontal fling speed, in pixels per second as GestureDetector reports it, beyond which
        /// a fling turns the page.
        /// </summary>
        private static int FLING_VELOCITY = 500;
        /// <summary>
        /// Background resource id from the layout XML, or -1 when absent. Constructors without
        /// attributes leave it at 0.
        /// </summary>
        private int xmlRes;

        public ViewGroup GetGrid()
        {
            return grid;
        }

        public PagedDragDropGrid(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            // The background must be read before initGrid, which applies it to the inner grid.
            setBackground(attrs);
            initPagedScroll();
            initGrid();
        }

        public PagedDragDropGrid(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            setBackground(attrs);
            initPagedScroll();
            initGrid();
        }

        public PagedDragDropGrid(Context context) : base(context)
        {
            initPagedScroll();
            initGrid();
        }

        public PagedDragDropGrid(Context context, IAttributeSet attrs, int defStyle, PagedDragDropGridAdapter adapter) : base(context, attrs, defStyle)
        {
            setBackground(attrs);
            this.adapter = adapter;
            initPagedScroll();
            initGrid();
        }

        public PagedDragDropGrid(Context context, IAttributeSet attrs, PagedDragDropGridAdapter adapter) : base(context, attrs)
        {
            setBackground(attrs);
            this.adapter = adapter;
            initPagedScroll();
            initGrid();
        }

        public PagedDragDropGrid(Context context, PagedDragDropGridAdapter adapter) : base(context)
        {
            this.adapter = adapter;
            initPagedScroll();
            initGrid();
        }

        private void initGrid()
        {
            grid = new DragDropGrid(Context);
            // The background goes on the inner grid, not on this scroll view.
            if (xmlRes != -1)
            {
                grid.SetBackgroundResource(xmlRes);
            }
            this.AddView(grid);
        }

        public int getRowHeightSize()
        {
            // Measures the grid with no size limits before reading its row height.
            grid.Measure(MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified), MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
            return grid.getRowHeightSize();
        }

        private void setBackground(IAttributeSet attrs)
        {

            string ns = "http://schemas.android.com/apk/res/android";
            // Reads the standard android:background attribute as a resource id, with -1 as the
            // fallback.
            xmlRes = attrs.GetAttributeResourceValue(ns, "background", -1);
        }

        public void initPagedScroll()
        {
            ScrollBarStyle = ScrollbarStyles.InsideOverlay;
            // The detector is not created in the layout editor, so gestureScanner stays null
            // there.
            if (!IsInEditMode)
            {
                gestureScanner = new GestureDetector(Context, this);
            }
            SetOnTouchListener(this);
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            bool result = gestureScanner.OnTouchEvent(e);
            // A result the detector consumed, such as a fling that turned the page, is returned as
            // is. Otherwise a release or cancel snaps to the nearest page.
            if (!result)
            {
                if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel)
                {
                    int x = ScrollX;
                    int width = v.MeasuredWidth;
                    // Rounds the scroll offset to the nearest page: width 1080 and ScrollX 600
                    // give (600 + 540) / 1080 = 1.
                    int page = (x + (width / 2)) / width;
                    scrollToPage(page);
                    // Returning true consumes the release, so the scroll view's own handling of it
                    // does not run after the snap.
                    return true;
                }
            }
            return result;
        }

        public void setOnPageChangedListener(OnPageChangedListener listener)
        {
            this.pageChangedListener = listener;
        }

        public void setAdapter(PagedDragDropGridAdapter adapter)
        {
            this.adapter = adapter;
            grid.setAdapter(adapter);
            grid.setContainer(this);
        }

        public void setClickListener(View.IOnClickListener l)
        {
            listener = l;
            grid.setOnClickListener(l);
        }

        public bool onLongClick(View v)
        {
            return grid.OnLongClick(v);
        }

        public void removeItem(int page, int index)
        {
            grid.removeItem(page, index);
        }

        public void notifyDataSetChanged()
        {
            grid.reloadViews();
        }

        public void scrollToPage(int page)
        {
            // activePage is set before the listener is told, with no bounds check here; scrollLeft
            // and scrollRight check before calling.
            activePage = page;
            int width = MeasuredWidth;
            // Page n starts at n times the measured width, so with width 1080 page 2 scrolls to x
            // 2160.
            int scrollTo = page * width;
            SmoothScrollTo(scrollTo, 0);
            if (this.pageChangedListener != null)
            {
                this.pageChangedListener.onPageChanged(this, page);
            }
        }

        public void scrollLeft()
        {
            int page = activePage - 1;
            if (this.canScrollToPreviousPage())
            {
                scrollToPage(page);
            }
        }

        public void scrollRight()
        {
            int page = activePage + 1;
            if (this.canScrollToNextPage())
            {
                scrollToPage(page);
            }
        }

        public int currentPage()
        {
            return activePage;
        }

        public void enableScroll()
        {
            // Passes false so ancestors may intercept this view's touches again; disableScroll
            // passes true to stop them.
            RequestDisallowInterceptTouchEvent(false);
        }

        public void disableScroll()
        {
            RequestDisallowInterceptTouchEvent(true);
        }

        public bool canScrollToNextPage()
        {
            int page = activePage + 1;
            // Uses the adapter's page count, so an adapter must have been set.
            return page < adapter.pageCount();
        }

        public bool canScrollToPreviousPage()
        {
            int page = activePage - 1;
            return page >= 0;
        }

        public void restoreCurrentPage(int currentPage)
        {
            // Only stores the page; the scroll waits for the next OnLayout, when the width is
            // known.
            this.activePage = currentPage;
            this.activePageRestored = true;
        }

        /// <summary>
        /// Runs on every layout pass, so a restored page is scrolled to once the width is known.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            if (this.activePageRestored)
            {
                // The flag is cleared first, so the restored page is scrolled to only once.
                this.activePageRestored = false;
                this.scrollToRestoredPage();
            }
        }

        private void scrollToRestoredPage()
        {
            this.scrollToPage(activePage);
        }

        public bool OnDown(MotionEvent arg0)
        {
            // This callback and the other non-fling ones return false or do nothing, so only
            // flings are consumed by the detector.
            return false;
        }

        public bool OnFling(MotionEvent evt1, MotionEvent evt2, float velocityX, float velocityY)
        {
            // A leftward swipe has negative velocity and moves to the next page; a rightward one
            // moves back. Slower flings fall through to the snap in OnTouch.
            if (velocityX < -FLING_VELOCITY)
            {
                scrollRight();
                return true;
            }
            else if (velocityX > FLING_VELOCITY)
            {
                scrollLeft();
                return true;
            }
            return false;
        }

        public void OnLongPress(MotionEvent arg0)
        {            
        }

        public bool OnScroll(MotionEvent arg0, MotionEvent arg1, float arg2, float arg3)
        {
            return false;
        }

        public void OnShowPress(MotionEvent arg0)
        {            
        }

        public bool OnSingleTapUp(MotionEvent arg0)
        {
            return false;
        }
    }
}
