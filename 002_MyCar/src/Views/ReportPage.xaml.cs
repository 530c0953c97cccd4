/*
 * Adjusts the Chart legend per platform. On macOS and UWP, overflowing legend items wrap. On
 * Android and iOS, the legend docks at the bottom in portrait and to the right in landscape,
 * rechecked on every size change.
 */
using Syncfusion.SfChart.XForms;
using Xamarin.Forms.Xaml;

namespace MyCar.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportPage 
    {
        public ReportPage()
        {
            InitializeComponent();
            if (Xamarin.Forms.Device.RuntimePlatform == "macOS" ||
                Xamarin.Forms.Device.RuntimePlatform == "UWP")
            {
                Chart.Legend.OverflowMode = ChartLegendOverflowMode.Wrap;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (Xamarin.Forms.Device.RuntimePlatform == "Android" ||
                Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                // Zero sizes are skipped. A square size counts as landscape, since portrait
                // requires height to exceed width.
                if (height > 0 && width > 0)
                {
                    //check for portrait mode
                    if (height > width)
                    {
                        Chart.Legend.DockPosition = LegendPlacement.Bottom;
                    }
                    else
                    {
                        Chart.Legend.DockPosition = LegendPlacement.Right;
                    }
                }
            }
        }
    }
}
