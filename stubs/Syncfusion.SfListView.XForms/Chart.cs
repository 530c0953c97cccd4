// Stands in for Syncfusion.SfChart.XForms: SfChart with its legend, axes and line series, each with the points of its data.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Syncfusion.Licensing;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public enum ChartLegendOverflowMode
    {
        Scroll,
        Wrap
    }

    public enum LegendPlacement
    {
        Top,
        Bottom,
        Left,
        Right
    }

    /// <summary>
    /// This is a plain class here, so its properties can't be bound. The real ChartLegend is a
    /// bindable object.
    /// </summary>
    public class ChartLegend
    {
        public ChartLegendOverflowMode OverflowMode { get; set; }
        public LegendPlacement DockPosition { get; set; } = LegendPlacement.Top;
    }

    public class ChartAxis : BindableObject
    {
        /// <summary>
        /// In this stub the title is plain text. In the real chart an axis title is a
        /// ChartAxisTitle object whose Text holds the words.
        /// </summary>
        public string Title { get; set; }
    }

    public class CategoryAxis : ChartAxis
    {
    }

    public class NumericalAxis : ChartAxis
    {
        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double), typeof(NumericalAxis), double.NaN);
        public static readonly BindableProperty IntervalProperty = BindableProperty.Create(nameof(Interval), typeof(double), typeof(NumericalAxis), double.NaN);

        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public double Interval { get => (double)GetValue(IntervalProperty); set => SetValue(IntervalProperty, value); }
    }

    public class ChartDataPoint
    {
        public ChartDataPoint(object xValue, double yValue)
        {
            XValue = xValue;
            YValue = yValue;
        }

        public object XValue { get; set; }
        public double YValue { get; set; }
    }

    public class ChartSeries : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ChartSeries));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public string XBindingPath { get; set; }
        public string YBindingPath { get; set; }
        public string Label { get; set; }

        // The points the series plots now: x and y read from each item through the binding paths.
        public List<ChartDataPoint> Points => (ItemsSource ?? new object[0]).Cast<object>().Select(item => new ChartDataPoint(
            item.GetType().GetProperty(XBindingPath).GetValue(item), System.Convert.ToDouble(item.GetType().GetProperty(YBindingPath).GetValue(item)))).ToList();
    }

    public class LineSeries : ChartSeries
    {
    }

    public class ChartSeriesCollection : List<ChartSeries>
    {
    }

    public class SfChart : View
    {
        public SfChart() => SyncfusionLicenseProvider.ValidateLicense();

        public ChartLegend Legend { get; set; }
        public ChartAxis PrimaryAxis { get; set; }
        public ChartAxis SecondaryAxis { get; set; }
        public ChartSeriesCollection Series { get; } = new ChartSeriesCollection();

        // Axes and series are not elements, so they take the chart's binding context from it.
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var part in new List<BindableObject>(Series) { PrimaryAxis, SecondaryAxis })
                if (part != null) SetInheritedBindingContext(part, BindingContext);
        }
    }
}

namespace Syncfusion.XForms.Chart
{
    static class ChartHelper
    {
    }
}
