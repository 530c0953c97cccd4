/*
 * Open makes the tapped gas record the selection of the list's own GasViewModel and turns on edit
 * mode and delete. It sets IsVisible only when the record's GasType is "9", then pushes a
 * GasDataForm bound to that same view model.
 */
using MyCar.Languages;
using MyCar.ViewModels;
using MyCar.Views;

namespace MyCar.Helpers
{
	/// <summary>
	/// Opens the tapped record for editing in GasDataForm.
	/// </summary>
	public class GasListViewBehavior : RecordListViewBehavior
	{
		protected override void Open(object item)
		{
			var viewModel = listView.BindingContext as GasViewModel;
			viewModel.SelectedItem = item as Models.GasModel;
			viewModel.IsVisible = viewModel.SelectedItem.GasType == "9";
			viewModel.IsVisibleDelete = true;
			viewModel.IsEditOrAdd = true;
			listView.Navigation.PushAsync(new GasDataForm() { BindingContext = viewModel, Title = AppResources.Gas + " - " + ApplicationData.Instance.SelectedCar.Name });
		}
	}
}
