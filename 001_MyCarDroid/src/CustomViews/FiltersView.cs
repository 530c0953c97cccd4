/*
 * Displays a row of toggleable filter items, one nested FilterView per IFilter, each given an
 * equal share of the layout's width. SetFilters reconciles the children with a list: surplus
 * trailing views are removed, existing ones are rebound in place, and missing ones are created and
 * added through AddView. Tapping an item flips its filter's IsActive and restyles it, and the
 * parent, which also subscribes to that tap, raises FiltersChanged. RefreshFilters redraws every
 * item from its filter's current values.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MyCar.Droid.CustomViews
{
    public class FiltersView : LinearLayout
    {
        public event EventHandler FiltersChanged;
        protected FiltersView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public FiltersView(Context context) : base(context)
        {
        }

        public FiltersView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public FiltersView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public FiltersView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }
        public override void AddView(View child)
        {
            // Children of any other type are not added, so every child can be cast to FilterView.
            if (child is FilterView)
            {
                // Zero width with weight 1 splits the width evenly, e.g. three items in a 300px
                // row get 100px each.
                var lp = new LayoutParams(0, LayoutParams.MatchParent);
                lp.Weight = 1;
                lp.Gravity = GravityFlags.CenterVertical;
                child.LayoutParameters = lp;
                // The id is the child's index at insertion time: the first item gets 0, the second
                // 1.
                child.Id = ChildCount;
                child.Click += Child_Click;
                base.AddView(child);
            }
        }

        private void Child_Click(object sender, EventArgs e)
        {
            FiltersChanged?.Invoke(this, EventArgs.Empty);
        }

        public void SetFilters(IList<IFilter> filters)
        {
            // Trims from the end down to filters.Count, e.g. 5 children and 3 filters removes
            // indexes 4 then 3, so the loop below only reuses or appends.
            if (filters.Count < ChildCount)
            {
                for (int i = ChildCount - 1; i > (filters.Count - 1); i--)
                {
                    RemoveViewAt(i);
                }
            }
            for (int i = 0; i < filters.Count; i++)
            {
                // GetChildAt returns null past the last child, which signals that a new item is
                // needed; appending in index order keeps positions aligned with the list.
                var viewFilter = (FilterView)GetChildAt(i);
                if (viewFilter == null)
                {
                    viewFilter = new FilterView(Context, filters[i]);
                    AddView(viewFilter);
                }
                else
                {
                    viewFilter.SetFilter(filters[i]);
                }
            }
        }

        public void RefreshFilters()
        {
            for (int i = 0; i < ChildCount; i++)
            {
                var view = GetChildAt(i) as FilterView;
                view.RefreshFilter();
            }
        }

        class FilterView : LinearLayout
        {
            IFilter Filter;
            TextView TxtTitle;
            TextView TxtCount;
            ImageView Icon;
            Android.Graphics.Color InactiveColor;
            Android.Graphics.Color ActiveTextColor;
            /// <summary>
            /// In edit mode the lookups, styling and click wiring are skipped, so the view fields
            /// stay null there.
            /// </summary>
            public FilterView(Context context, IFilter filter) : base(context)
            {
                Filter = filter;
                Inflate(Context, Resource.Layout.FilterItem, this);
                if (!IsInEditMode)
                {
                    TxtTitle = FindViewById<TextView>(Resource.Id.text);
                    TxtCount = FindViewById<TextView>(Resource.Id.count);
                    Icon = FindViewById<ImageView>(Resource.Id.icon);
                    Icon.SetImageResource(Filter.ActiveImageResourceId);
                    InactiveColor = new Android.Graphics.Color(AndroidX.Core.Content.ContextCompat.GetColor(context, Resource.Color.colorInactiveCar));
                    // Keeps the layout's original title color so it can be restored when the
                    // filter becomes active again.
                    ActiveTextColor = new Android.Graphics.Color(TxtTitle.CurrentTextColor);
                    Click += FilterView_Click;
                    RefreshFilter();
                }
            }

            private void FilterView_Click(object sender, EventArgs e)
            {
                // Changes the IFilter object itself, so the new state is visible to whoever holds
                // the same filter instance.
                Filter.IsActive = !Filter.IsActive;
                RefreshFilter();
            }

            public void SetFilter(IFilter filter)
            {
                Filter = filter;
                Icon.SetImageResource(Filter.ActiveImageResourceId);
                RefreshFilter();
            }

            public void RefreshFilter()
            {
                TxtTitle.Text = Filter.Text;
                // The count is shown in parentheses, e.g. 7 displays "(7)".
                TxtCount.Text = $"({Filter.Count})";
                // Active clears the icon tint and restores the title color; inactive tints both
                // the icon and the title with the inactive color.
                if (Filter.IsActive)
                {
                    Icon.ClearColorFilter();
                    TxtTitle.SetTextColor(ActiveTextColor);
                }
                else
                {
                    Icon.SetColorFilter(InactiveColor);
                    TxtTitle.SetTextColor(InactiveColor);
                }
            }
        }
    }
}
