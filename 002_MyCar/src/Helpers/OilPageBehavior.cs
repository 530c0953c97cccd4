using Xamarin.Forms;

namespace MyCar.Helpers
{
	/// <summary>
	/// Declared on OilPage; the page's loading is done by the page and its view model, so it adds
	/// nothing of its own.
	/// </summary>
	public class OilPageBehavior : Behavior<ContentPage>
	{
	}
}
