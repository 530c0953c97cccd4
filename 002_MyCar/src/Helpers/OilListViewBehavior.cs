using MyCar.Languages;
using MyCar.ViewModels;
using MyCar.Views;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace MyCar.Helpers
{
	/// <summary>
	/// Opens the tapped record for editing in OilDataForm.
	/// </summary>
	public class OilListViewBehavior : Behavior<SfListView>
	{
		SfListView listView;

		protected override void OnAttachedTo(SfListView bindable)
		{
			listView = bindable;
			listView.ItemTapped += OnItemTapped;
			base.OnAttachedTo(bindable);
		}

		/// <summary>
		/// The form shares the list's OilViewModel, so the record and the delete button set here are what
		/// the form shows.
		/// </summary>
		void OnItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
		{
			var viewModel = listView.BindingContext as OilViewModel;
			viewModel.SelectedItem = e.ItemData as Models.OilModel;
			viewModel.IsVisibleDelete = true;
			viewModel.IsEditOrAdd = true;
			listView.Navigation.PushAsync(new OilDataForm() { BindingContext = viewModel, Title = AppResources.Oil + " - " + ApplicationData.Instance.SelectedCar.Name });
		}

		protected override void OnDetachingFrom(BindableObject bindable)
		{
			listView.ItemTapped -= OnItemTapped;
			(listView.BindingContext as OilViewModel).IsEditOrAdd = false;
			base.OnDetachingFrom(bindable);
		}
	}
}
