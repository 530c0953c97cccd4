/*
 * Supplies the data forms' pickers with lists chosen by the source name the form passes in.
 * Brands, gas types and repeat types come from ApplicationData, and colors are a fixed English
 * list. Gas and repeat types are projected to their Str texts as new lists on each call, and any
 * other name gets null.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Syncfusion.XForms.DataForm;

namespace MyCar.Helpers
{
    /// <summary>
    /// Lists for the data forms' pickers and drop-downs, by property name.
    /// </summary>
    public class SourceProviderExt : SourceProvider
    {
        public override IList GetSource(string sourceName)
        {
            if (sourceName == "Brand")
                return ApplicationData.Instance.CarBrands;
            if (sourceName == "Color")
                return new List<string> { "Black", "White", "Silver", "Gray", "Red", "Blue", "Green", "Brown", "Yellow" };
            if (sourceName == "GasTypeStr")
                return ApplicationData.Instance.GasTypes.Select(t => t.Str).ToList();
            if (sourceName == "RepeatTypeStr")
                return ApplicationData.Instance.RepreatType.Select(t => t.Str).ToList();
            return null;
        }
    }
}
