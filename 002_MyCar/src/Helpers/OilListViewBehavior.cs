/*
 * Open makes the tapped oil record the selection of the list's own OilViewModel and turns on edit
 * mode and delete. It then pushes an OilDataForm bound to that same view model, titled with the
 * selected car's name.
 */
using MyCar.Languages;
using MyCar.ViewModels;
using MyCar.Views;

namespace MyCar.Helpers
{
	/// <summary>
	/// Opens the tapped record for editing in OilDataForm.
	/// </summary>
	public class OilListViewBehavior : RecordListViewBehavior
	{
		protected override void Open(object item)
		{
			var viewModel = listView.BindingContext as OilViewModel;
			viewModel.SelectedItem = item as Models.OilModel;
			viewModel.IsVisibleDelete = true;
			viewModel.IsEditOrAdd = true;
			listView.Navigation.PushAsync(new OilDataForm() { BindingContext = viewModel, Title = AppResources.Oil + " - " + ApplicationData.Instance.SelectedCar.Name });
		}
	}
}
