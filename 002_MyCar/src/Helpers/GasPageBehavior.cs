using Xamarin.Forms;

namespace MyCar.Helpers
{
	/// <summary>
	/// Declared on GasPage; the page's loading is done by the page and its view model, so it adds
	/// nothing of its own.
	/// </summary>
	public class GasPageBehavior : Behavior<ContentPage>
	{
	}
}
