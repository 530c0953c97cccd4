/*
 * Backs a popup that shows maintenance results for the selected car at an odometer reading passed
 * in as the "val" navigation parameter. On arrival it asks MaintenanceService.CheckOdometer for
 * that car's ID and reading, and gets back an actual list and an expected list. The page stays
 * hidden until a list comes back non-empty. With no parameter, or with two empty lists, the popup
 * stack is cleared instead. OkCommand closes the popup the same way.
 */
using MyCar.Languages;
using MyCar.Models;
using MyCar.Services;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace MyCar.ViewModels
{
    public class CheckOdometerPageViewModel : ViewModelBase
    {
        #region Variables
        List<MaintenanceModel> _ActualLst;
        List<MaintenanceModel> _ExpectedLst;
        bool _ExVisible;
        bool _AcVisible;
        bool _PageVisible;

        private DelegateCommand _okCommand;
        #endregion

        #region Properties
        public List<MaintenanceModel> ActualLst
        {
            get { return _ActualLst; }
            set { SetProperty(ref _ActualLst, value); }
        }
        public List<MaintenanceModel> ExpectedLst
        {
            get { return _ExpectedLst; }
            set { SetProperty(ref _ExpectedLst, value); }
        }
        public bool ExVisible
        {
            get { return _ExVisible; }
            set { SetProperty(ref _ExVisible, value); }
        }
        public bool AcVisible
        {
            get { return _AcVisible; }
            set { SetProperty(ref _AcVisible, value); }
        }
        public bool PageVisible
        {
            get { return _PageVisible; }
            set { SetProperty(ref _PageVisible, value); }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// All flags start false, so nothing is shown while the request is in flight.
        /// </summary>
        public CheckOdometerPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            PageVisible = false;
            ExVisible = false;
            AcVisible = false;
        }
        #endregion

        #region Override
        public async override void OnNavigatedTo(NavigationParameters parameters)
        {
            if (parameters.ContainsKey("val"))
            {
                MaintenanceService _apiServ = new MaintenanceService();
                // Reads ApplicationData.Instance.SelectedCar, so a car must be selected before
                // this popup is opened.
                OdometerModel resultLst = await _apiServ.CheckOdometer(ApplicationData.Instance.SelectedCar.ID, parameters["val"].ToString());
                ActualLst = resultLst.Actual;
                ExpectedLst = resultLst.Expected;
                if (ActualLst.Count == 0 && ExpectedLst.Count == 0)
                {
                    await NavigationService.ClearPopupStackAsync();
                }
                else
                {
                    // Each non-empty list shows the page and its own section. For example, two
                    // actual items and no expected ones set PageVisible and AcVisible but leave
                    // ExVisible false.
                    if (ActualLst.Count > 0)
                    {
                        PageVisible = true;
                        AcVisible = true;
                    }
                    if (ExpectedLst.Count > 0)
                    {
                        PageVisible = true;
                        ExVisible = true;
                    }
                }

            }
            else
            {
                await NavigationService.ClearPopupStackAsync();
            }

        }

        #endregion
        #region Command comments
        public DelegateCommand OkCommand
        {
            get
            {
                return _okCommand ?? (_okCommand = new DelegateCommand(ExecuteOkCommand));
            }
        }
        #endregion
        #region Methods

        public async void ExecuteOkCommand()
        {
            await NavigationService.ClearPopupStackAsync();
        }
        #endregion
    }
}
