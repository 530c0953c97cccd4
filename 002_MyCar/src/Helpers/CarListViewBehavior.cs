/*
 * Attached to an SfListView, a tap on a car row selects that car in the shared CarViewModel, sets
 * its edit flags, and pushes a CarDataForm page for it. The list stored on attach is reused by the
 * tap handler and when detaching.
 */
using MyCar.ViewModels;
using MyCar.Views;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace MyCar.Helpers
{
	public class CarListViewBehavior : Behavior<SfListView>
	{
		SfListView listView;

		protected override void OnAttachedTo(SfListView bindable)
		{
			listView = bindable;
			listView.ItemTapped += OnItemTapped;
			base.OnAttachedTo(bindable);
		}

		void OnItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
		{
			(listView.BindingContext as CarViewModel).SelectedItem = e.ItemData as Models.CarModel;
			(listView.BindingContext as CarViewModel).IsVisible = true;
			(listView.BindingContext as CarViewModel).IsEditOrAdd = true;
			// The pushed form shares the list's view model, so it edits the SelectedItem assigned
			// just above.
			listView.Navigation.PushAsync(new CarDataForm() { BindingContext = listView.BindingContext, Title = Languages.AppResources.Cars });
		}

		protected override void OnDetachingFrom(BindableObject bindable)
		{
			// Unhooking the tap handler and clearing IsEditOrAdd leaves the view model out of edit
			// mode once the list no longer uses this behavior.
			listView.ItemTapped -= OnItemTapped;
			(listView.BindingContext as CarViewModel).IsEditOrAdd = false;
			base.OnDetachingFrom(bindable);
		}
	}
}
