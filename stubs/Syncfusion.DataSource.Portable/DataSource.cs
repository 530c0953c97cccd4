// Stands in for Syncfusion.DataSource.Portable: the DataSource with its sort descriptors, as the list views declare them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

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
        public IEnumerable Source { get; set; }

        // The source's items in the order of the sort descriptors (the first one leads), as they are now.
        public IList<object> DisplayItems
        {
            get
            {
                var items = (Source ?? new object[0]).Cast<object>();
                foreach (var sort in SortDescriptors.Reverse())
                {
                    Func<object, object> key = o => o.GetType().GetProperty(sort.PropertyName)?.GetValue(o);
                    items = sort.Direction == ListSortDirection.Descending ? items.OrderByDescending(key) : items.OrderBy(key);
                }
                return items.ToList();
            }
        }
    }
}
