/*
 * Checks a typed odometer reading against the selected car's maintenance data and shows the
 * results in place. ExecuteCalculateCommand validates the reading, calls
 * MaintenanceService.CheckOdometer with the car's ID, stores the actual and expected lists, and
 * turns on the section for each non-empty list. Unlike the popup version, it shows an alert when
 * both lists are empty instead of closing.
 */
using Acr.UserDialogs;
using MyCar.Languages;
using MyCar.Models;
using MyCar.Services;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;

namespace MyCar.ViewModels
{
    public class CheckOdometerViewModel : ViewModelBase
    {
        #region Variables
        private string _OdometerCar;
        private DelegateCommand _CalculateCommand;
        List<MaintenanceModel> _ActualLst;
        List<MaintenanceModel> _ExpectedLst;
        bool _ExVisible;
        bool _AcVisible;
         
        #endregion


        #region Properties
        public string OdometerCar
        {
            get
            {
                return _OdometerCar;
            }

            set
            {
                SetProperty(ref _OdometerCar, value);
             }
        }
        #endregion
        #region Constructor
        public CheckOdometerViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            // Both sections start hidden until a query returns items.
            Title = AppResources.Chkodometer;
            AcVisible = false;
            ExVisible = false;
        }
        #endregion
        #region Command
        public DelegateCommand CalculateCommand
        {
            get
            {
                return _CalculateCommand ?? (_CalculateCommand = new DelegateCommand(ExecuteCalculateCommand));
            }
        }
        public List<MaintenanceModel> ActualLst
        {
            get { return _ActualLst; }
            set {SetProperty(ref _ActualLst, value); }
        }
        public List<MaintenanceModel> ExpectedLst
        {
            get { return _ExpectedLst; }
            set
            {
                SetProperty(ref _ExpectedLst, value);
            }
        }
        public bool ExVisible
        {
            get { return _ExVisible; }
            set
            {
                SetProperty(ref _ExVisible, value);
            }
        }
        public bool AcVisible
        {
            get { return _AcVisible; }
            set
            {
                SetProperty(ref _AcVisible, value);
            }
        }

        #endregion

        /// <summary>
        /// A non-numeric reading only shows the generic alert and leaves earlier results as they
        /// were.
        /// </summary>
        private async void ExecuteCalculateCommand()
        {

            if (Globals.IsNumeric(OdometerCar))
            {
                MaintenanceService _apiServ = new MaintenanceService();
                OdometerModel resultLst = await _apiServ.CheckOdometer(ApplicationData.Instance.SelectedCar.ID, OdometerCar);
                ActualLst = resultLst.Actual;
                ExpectedLst = resultLst.Expected;
                // The alert for two empty lists does not stop the method; the checks below then
                // find nothing to show.
                if (ActualLst.Count == 0 && ExpectedLst.Count == 0)
                {
                    await UserDialogs.Instance.AlertAsync(AppResources.NoResult, AppResources.Alert);
                }

                // This method only ever sets a flag to true. A section shown by an earlier query
                // stays visible after a later query returns an empty list for it.
                if (ActualLst.Count > 0)
                {
                    AcVisible = true;
                }

                if (ExpectedLst.Count > 0)
                {
                    ExVisible = true;
                }

            }
            else
            {
                await UserDialogs.Instance.AlertAsync(AppResources.AlertMsg, AppResources.Alert);

            }
        }
    }
}
