/*
 * A title bar built in code. Both constructors run init, and the one taking attributes serves
 * inflation from layout XML. The right button's visibility depends on two flags: whether a click
 * handler has been attached, and RightBtnVisible. Every change to either flag goes through
 * UpdateRightBtn, so the rule is applied in one place.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace MyCar.Droid
{
    /// <summary>
    /// Screen title bar: the title on the left and one action button on the right (send a report,
    /// or open the map when adding an area). The button shows once a handler is attached, unless
    /// RightBtnVisible is cleared.
    /// </summary>
    public class HeaderView : LinearLayout
    {
        TextView LblTitle;
        ImageView BtnRight;
        bool _RightBtnVisible = true;
        /// <summary>
        /// Set by any subscription to RightBtnClick.
        /// </summary>
        bool HasRightBtnHandler;

        public event EventHandler RightBtnClick
        {
            // The handler goes straight onto the image view, and the flag is raised before the
            // visibility is recomputed.
            add { BtnRight.Click += value; HasRightBtnHandler = true; UpdateRightBtn(); }
            remove { BtnRight.Click -= value; }
        }

        public string Title
        {
            get { return LblTitle.Text; }
            set { LblTitle.Text = value; }
        }

        public bool RightBtnVisible
        {
            get { return _RightBtnVisible; }
            set { _RightBtnVisible = value; UpdateRightBtn(); }
        }

        public HeaderView(Context context) : base(context)
        {
            init();
        }

        public HeaderView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            init();
        }

        private void init()
        {
            Orientation = Orientation.Horizontal;
            SetBackgroundColor(Color.Rgb(38, 50, 56));
            int pad = AppExtensions.DpToPx(Context, 8);
            SetPadding(pad, pad, pad, pad);

            LblTitle = new TextView(Context);
            LblTitle.TextSize = 18;
            LblTitle.SetTextColor(Color.White);
            LblTitle.Gravity = GravityFlags.CenterVertical;
            LblTitle.LayoutParameters = new LinearLayout.LayoutParams(0, LayoutParams.WrapContent) { Weight = 1 };
            AddView(LblTitle);

            BtnRight = new ImageView(Context);
            BtnRight.Id = Resource.Id.header_right_btn;
            BtnRight.SetImageResource(Resource.Drawable.ic_send_white_24dp);
            AddView(BtnRight);
            // No handler exists yet, so the button starts gone.
            UpdateRightBtn();
        }

        private void UpdateRightBtn()
        {
            BtnRight.Visibility = _RightBtnVisible && HasRightBtnHandler ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Takes a string resource id, for callers that hold one instead of text.
        /// </summary>
        public void SetText(int resId)
        {
            LblTitle.SetText(resId);
        }
    }
}
