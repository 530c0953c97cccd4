using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace MyCar.Droid
{
    /// <summary>
    /// Row of CustomTab views sharing the width equally. A tab's index is its position of adding,
    /// also while other tabs are hidden. The first tab added starts selected; TabChanged is raised
    /// only when another tab becomes selected, by a tap or by ChangeTab.
    /// </summary>
    public class CustomTabBar : LinearLayout
    {
        public event EventHandler TabChanged;

        public int SelectedIndex { get; private set; }

        public CustomTabBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Orientation = Orientation.Horizontal;
        }

        /// <summary>
        /// Only CustomTab children are added; any other view is ignored.
        /// </summary>
        public override void AddView(View child)
        {
            if (child is CustomTab tab)
            {
                var lp = new LayoutParams(0, LayoutParams.WrapContent);
                lp.Weight = 1;
                tab.LayoutParameters = lp;
                int index = ChildCount;
                tab.Click += (sender, e) => { ChangeTab(index); };
                tab.SetSelectedLook(index == SelectedIndex);
                base.AddView(tab);
            }
        }

        public void ChangeTab(int index)
        {
            if (index == SelectedIndex || index < 0 || index >= ChildCount)
                return;
            SelectedIndex = index;
            for (int i = 0; i < ChildCount; i++)
            {
                ((CustomTab)GetChildAt(i)).SetSelectedLook(i == index);
            }
            TabChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// One tab: an optional icon above the title. The selected tab is drawn on a light background.
    /// </summary>
    public class CustomTab : LinearLayout
    {
        ImageView Icon;
        TextView LblTitle;
        int _ImageRes;

        public string Title
        {
            get { return LblTitle.Text; }
            set { LblTitle.Text = value; }
        }

        /// <summary>
        /// 0 means no icon.
        /// </summary>
        public int ImageRes
        {
            get { return _ImageRes; }
            set
            {
                _ImageRes = value;
                Icon.Visibility = value != 0 ? ViewStates.Visible : ViewStates.Gone;
                if (value != 0)
                    Icon.SetImageResource(value);
            }
        }

        public CustomTab(Context context, GravityFlags gravity, int textSize) : base(context)
        {
            Orientation = Orientation.Vertical;
            Gravity = gravity;
            int pad = AppExtensions.DpToPx(Context, 6);
            SetPadding(pad, pad, pad, pad);

            Icon = new ImageView(Context);
            Icon.Visibility = ViewStates.Gone;
            AddView(Icon);

            LblTitle = new TextView(Context);
            LblTitle.TextSize = textSize;
            LblTitle.Gravity = gravity;
            AddView(LblTitle);
        }

        public void SetSelectedLook(bool selected)
        {
            Selected = selected;
            SetBackgroundColor(selected ? Color.Rgb(224, 224, 224) : Color.Transparent);
            LblTitle.SetTextColor(selected ? Color.Black : Color.Gray);
        }
    }
}
