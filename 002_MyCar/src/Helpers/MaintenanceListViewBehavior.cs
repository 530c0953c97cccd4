/*
 * Open makes the tapped maintenance record the selection of the list's own
 * MaintenancePageViewModel and turns on edit mode and delete. It then pushes a MaintenanceDataForm
 * bound to that same view model and titled with the selected car's name.
 */
using MyCar.Languages;
using MyCar.ViewModels;
using MyCar.Views;

namespace MyCar.Helpers
{
	/// <summary>
	/// Opens the tapped record for editing in MaintenanceDataForm.
	/// </summary>
	public class MaintenanceListViewBehavior : RecordListViewBehavior
	{
		protected override void Open(object item)
		{
			var viewModel = listView.BindingContext as MaintenancePageViewModel;
			viewModel.SelectedItem = item as Models.MaintenanceModel;
			viewModel.IsVisibleDelete = true;
			viewModel.IsEditOrAdd = true;
			listView.Navigation.PushAsync(new MaintenanceDataForm() { BindingContext = viewModel, Title = AppResources.Maintenance + " - " + ApplicationData.Instance.SelectedCar.Name });
		}
	}
}
