/*
 * Open makes the tapped repeat record the selection of the list's own RepeatPageViewModel and
 * turns on edit mode and delete. It then pushes a RepeatDataForm bound to that same view model,
 * titled with the selected car's name.
 */
using MyCar.Languages;
using MyCar.ViewModels;
using MyCar.Views;

namespace MyCar.Helpers
{
	/// <summary>
	/// Opens the tapped record for editing in RepeatDataForm.
	/// </summary>
	public class RepeatListViewBehavior : RecordListViewBehavior
	{
		protected override void Open(object item)
		{
			var viewModel = listView.BindingContext as RepeatPageViewModel;
			viewModel.SelectedItem = item as Models.RepeatModel;
			viewModel.IsVisibleDelete = true;
			viewModel.IsEditOrAdd = true;
			listView.Navigation.PushAsync(new RepeatDataForm() { BindingContext = viewModel, Title = AppResources.Repeat + " - " + ApplicationData.Instance.SelectedCar.Name });
		}
	}
}
