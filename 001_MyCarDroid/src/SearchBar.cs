/*
 * A dark list header with a search button, title, search field and add button in one row. Its
 * three public events attach handlers directly to the child views, so subscribers receive the
 * child as sender along with the native event arguments. The search button already carries an
 * internal click handler that focuses the field, and LeftBtnClick handlers run in addition to it.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace MyCar.Droid
{
    /// <summary>
    /// List header with a title, a search field and an optional "add" button. The search button on
    /// the left moves the focus to the field; TextChanged is the field's own event.
    /// </summary>
    public class SearchBar : LinearLayout
    {
        ImageView BtnSearch;
        TextView LblTitle;
        EditText EditSearch;
        ImageView BtnAdd;

        public event EventHandler LeftBtnClick { add { BtnSearch.Click += value; } remove { BtnSearch.Click -= value; } }
        public event EventHandler RightBtnClick { add { BtnAdd.Click += value; } remove { BtnAdd.Click -= value; } }
        public event EventHandler<TextChangedEventArgs> TextChanged { add { EditSearch.TextChanged += value; } remove { EditSearch.TextChanged -= value; } }

        public string Title
        {
            get { return LblTitle.Text; }
            set { LblTitle.Text = value; }
        }

        /// <summary>
        /// Read straight from the field on each access, so it reflects the current text.
        /// </summary>
        public string SearchText => EditSearch.Text;

        /// <summary>
        /// The add button starts hidden.
        /// </summary>
        public bool BtnAddVisible
        {
            // Only Visible counts as shown. Gone, as set here, also frees the row space for the
            // search field.
            get { return BtnAdd.Visibility == ViewStates.Visible; }
            set { BtnAdd.Visibility = value ? ViewStates.Visible : ViewStates.Gone; }
        }

        /// <summary>
        /// Only the attribute constructor exists, so the bar can be created only with the attribute
        /// set that inflation supplies.
        /// </summary>
        public SearchBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            init();
        }

        private void init()
        {
            Orientation = Orientation.Horizontal;
            SetBackgroundColor(Color.Rgb(38, 50, 56));
            int pad = AppExtensions.DpToPx(Context, 8);
            SetPadding(pad, pad, pad, pad);

            BtnSearch = new ImageView(Context);
            BtnSearch.Id = Resource.Id.search_bar_search_btn;
            BtnSearch.SetImageResource(Resource.Drawable.ic_search_white_24dp);
            BtnSearch.Click += (sender, e) => { EditSearch.RequestFocus(); };
            AddView(BtnSearch);

            LblTitle = new TextView(Context);
            LblTitle.TextSize = 18;
            LblTitle.SetTextColor(Color.White);
            LblTitle.SetPadding(pad, 0, pad, 0);
            AddView(LblTitle);

            EditSearch = new EditText(Context);
            EditSearch.Id = Resource.Id.search_bar_text;
            EditSearch.Hint = "Szukaj";
            EditSearch.SetTextColor(Color.White);
            // Width 0 with weight 1 gives the field whatever space the buttons and title leave.
            EditSearch.LayoutParameters = new LinearLayout.LayoutParams(0, LayoutParams.WrapContent) { Weight = 1 };
            AddView(EditSearch);

            BtnAdd = new ImageView(Context);
            BtnAdd.Id = Resource.Id.search_bar_add_btn;
            BtnAdd.SetImageResource(Resource.Drawable.ic_add_box_white_24dp);
            BtnAdd.Visibility = ViewStates.Gone;
            AddView(BtnAdd);
        }
    }
}
