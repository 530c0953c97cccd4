/*
 * Static screen-based sizes for layouts, maps, lists and graphs. SetDimensions computes them once
 * from the pixel width, height and density, and ignores later calls. The dp and pixel conversions
 * read the stored Density, so SetDimensions must run before they are used.
 */
using Android.Util;

namespace MyCar.Droid
{
    public class DisplayDimens
    {
        public static int ScreenWidth;
        public static int ScreenHeight;

        public static int TopActionbarHeight;
        public static int BottomActionbarHeight;
        public static int StatusbarHeight;
        public static int FragmentHeight;
        public static float Density;

        public static int MapWidth;
        public static int MapHeight;

        public static int SmallMapWidth;
        public static int SmallMapHeight;

        public static int LimitGraphPoint;

        public static int ListviewItemHeight;
        public static int ListviewItemImageH;
        public static int ListviewItemImageW;

        public static int Stroke;
        public static int TextSize;

        /// <summary>
        /// These initializers run while ScreenWidth is still 0, so they start at 0 and only get
        /// real values in SetDimensions.
        /// </summary>
        public static int LimitsGraphLine = ScreenWidth / 160;
        public static int LimitsGraphLimitLine = ScreenWidth / 480;

        public static int ParameterGraphLine = ScreenWidth / 240;
        public static int ParameterGraphPoint = ScreenWidth / 240;
        public static int Graphtext = ScreenWidth / 28;
        public static int AvatarSize;

        public static int FrameMargin;

        private static bool Initialized = false;

        public static void SetDimensions(int width, int height, float density, DisplayMetrics displayMetrics)
        {
            // The first call wins, so a later rotation or size change does not update any value.
            if (Initialized) return;
            ScreenHeight = height;
            ScreenWidth = width;
            // StatusbarHeight is not assigned in this class, so it keeps whatever was set before
            // this call (0 by default). The bars take 11% and 15% of the rest: height 1920 with
            // status 0 gives 211 and 288, which leaves 1421 for the fragment.
            TopActionbarHeight = (int)((ScreenHeight-StatusbarHeight) * 0.11);
            BottomActionbarHeight = (int)((ScreenHeight - StatusbarHeight) * 0.15);
            FragmentHeight = ScreenHeight - StatusbarHeight - TopActionbarHeight - BottomActionbarHeight;
            AvatarSize = (int)(ScreenWidth*0.4);
            Density = density;
            MapWidth = (int)(ScreenWidth / 2.3);
            MapHeight = ScreenWidth / 3;

            SmallMapWidth = ScreenHeight / 7;
            SmallMapHeight = ScreenHeight / 11;

            LimitGraphPoint = ScreenWidth / 95;

            ListviewItemHeight = ScreenHeight / 7;
            ListviewItemImageH = ScreenHeight / 11;
            ListviewItemImageW = ScreenHeight / 7;
            Stroke = ScreenWidth / 70;
            TextSize = ScreenWidth / 16;

            LimitsGraphLine = ScreenWidth / 160;
            LimitsGraphLimitLine = ScreenWidth / 480;
            ParameterGraphLine = ScreenWidth / 240;
            ParameterGraphPoint = ScreenWidth / 240;
            Graphtext = ScreenWidth / 28;
            // FrameMargin is 5 dp, converted with the passed DisplayMetrics rather than the stored
            // Density.
            FrameMargin = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 5, displayMetrics);
            Initialized = true;
        }
        public static int dpToPx(int dp)
        {
            // Adds 0.5 before truncating, to round to the nearest pixel: 3 dp at density 2.5 gives
            // 8 px.
            return (int)(dp * Density + 0.5);
        }
        public static int PxToDp(int px)
        {
            // Same rounding in reverse: 8 px at density 2.5 gives 3.2, which becomes 3 dp.
            return (int)(px / Density + 0.5);
        }
    }
}
