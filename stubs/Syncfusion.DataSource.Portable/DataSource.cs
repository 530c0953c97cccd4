// Stands in for Syncfusion.DataSource.Portable: the DataSource with its sort descriptors, as the list views declare them.
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Syncfusion.DataSource
{
    public enum LiveUpdateMode
    {
        Default,
        AllowDataShaping,
        AllowSummaryUpdate
    }

    public class SortDescriptor
    {
        public string PropertyName { get; set; }
        public ListSortDirection Direction { get; set; }
    }

    public class DataSource
    {
        public LiveUpdateMode LiveDataUpdateMode { get; set; }
        public ObservableCollection<SortDescriptor> SortDescriptors { get; } = new ObservableCollection<SortDescriptor>();
    }
}
