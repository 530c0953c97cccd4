/*
 * Data form layout manager subclass that adds nothing to its base.
 */
using Syncfusion.XForms.DataForm;

namespace MyCar.Helpers
{
    public class DataFormLayoutManagerExt : DataFormLayoutManager
    {
        public DataFormLayoutManagerExt(SfDataForm dataForm) : base(dataForm)
        {
        }
    }
}
