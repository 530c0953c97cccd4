// Stands in for Syncfusion.SfListView.XForms: SfListView showing its items through the template in its data source's order; ItemTapped.
using System;
using System.Collections;
using Syncfusion.Licensing;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    /// <summary>
    /// Here the arguments carry only the tapped item's data. The real arguments also give the
    /// item's position and type.
    /// </summary>
    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object itemData) => ItemData = itemData;
        public object ItemData { get; }
    }

    public class SfListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView),
            propertyChanged: (bindable, oldValue, newValue) => ((SfListView)bindable).DataSource.Source = (IEnumerable)newValue);
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView));
        public static readonly BindableProperty ItemSizeProperty = BindableProperty.Create(nameof(ItemSize), typeof(double), typeof(SfListView), 40d);
        public static readonly BindableProperty SelectionBackgroundColorProperty = BindableProperty.Create(nameof(SelectionBackgroundColor), typeof(Color), typeof(SfListView), Color.Default);
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(nameof(DataSource), typeof(Syncfusion.DataSource.DataSource), typeof(SfListView),
            propertyChanged: (bindable, oldValue, newValue) => ((Syncfusion.DataSource.DataSource)newValue).Source = ((SfListView)bindable).ItemsSource);

        public SfListView()
        {
            SyncfusionLicenseProvider.ValidateLicense();
            DataSource = new Syncfusion.DataSource.DataSource();
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public double ItemSize { get => (double)GetValue(ItemSizeProperty); set => SetValue(ItemSizeProperty, value); }
        public Color SelectionBackgroundColor { get => (Color)GetValue(SelectionBackgroundColorProperty); set => SetValue(SelectionBackgroundColorProperty, value); }
        public Syncfusion.DataSource.DataSource DataSource { get => (Syncfusion.DataSource.DataSource)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        // What the platform renderer calls when a row is touched; false when no one listens.
        public bool RaiseItemTapped(object itemData)
        {
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(itemData));
            return ItemTapped != null;
        }
    }
}

namespace Syncfusion.ListView.XForms.Control.Helpers
{
    static class ListViewHelper
    {
    }
}
