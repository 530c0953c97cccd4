using System;
using MyCar.Languages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyCar.Helpers
{
    /// <summary>
    /// XAML lookup of an AppResources string in the app's chosen culture.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return "";
            return AppResources.ResourceManager.GetString(Text, AppResources.Culture);
        }
    }
}
