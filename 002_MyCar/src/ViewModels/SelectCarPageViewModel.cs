/*
 * Lets the user pick the active car from the shared list in ApplicationData. Choosing an item
 * stores it as the shared selection and closes the popup stack with "isChanged" set to "1". The
 * back command closes the popup stack with no parameters.
 */
using System;
using Prism.Mvvm;
using Prism.Commands;
using Prism.Navigation;
using MyCar.Languages;
using MyCar.Models;
using MyCar.Helpers;
using MyCar.Services;
using System.Collections.ObjectModel;

namespace MyCar.ViewModels
{
    public class SelectCarPageViewModel : ViewModelBase
    {
        private CarService _apiServ = new CarService();

        public SelectCarPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            // CarList is the same collection instance as ApplicationData's, not a copy.
            CarList = ApplicationData.Instance.CarList;
            // This sets the field rather than the property, so showing the current car does not
            // run the setter's store-and-close steps.
            _selectedItem = ApplicationData.Instance.SelectedCar;
            NavigateBackCommand = new DelegateCommand(OnNavigateBackCommandExecuted);
        }
        ObservableCollection<CarModel> _carList;
        public ObservableCollection<CarModel> CarList
        {
            get { return _carList; }
            set { SetProperty(ref _carList, value); }
        }
        CarModel _selectedItem;

        public CarModel SelectedItem
        {
            get { return _selectedItem; }
            set {
                SetProperty(ref _selectedItem, value);
                ApplicationData.Instance.SelectedCar = _selectedItem;
                NavigationService.ClearPopupStackAsync("isChanged", "1", true);
            }
        }
        public DelegateCommand NavigateBackCommand { get; }

        private async void OnNavigateBackCommandExecuted()
        {
            await NavigationService.ClearPopupStackAsync(null, true);
        }
    }
}
