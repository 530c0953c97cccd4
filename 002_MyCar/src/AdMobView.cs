/*
 * Declares a Xamarin.Forms view whose only state is a bindable ad unit ID string, which pages set
 * from XAML or bindings.
 */
using Xamarin.Forms;

namespace MyCar
{
    // https://developers.google.com/admob/android/banner
    public class AdMobView : View
    {
        /// <summary>
        /// Registered under the name AdUnitId, and reads before any set return the empty-string
        /// default.
        /// </summary>
        public static readonly BindableProperty AdUnitIdProperty = BindableProperty.Create(
            propertyName: "AdUnitId",
            returnType: typeof(string),
            declaringType: typeof(AdMobView),
            defaultValue: string.Empty);

        // This property is required to be able to set AdMobView.AdUnitId from XAML.
        // XAML can only call a property setter, it cannot call BindableObject.SetValue().
        public string AdUnitId
        {
            get { return (string)GetValue(AdUnitIdProperty); }
            set { SetValue(AdUnitIdProperty, value); }
        }
    }
}
