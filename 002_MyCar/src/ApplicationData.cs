/*
 * Holds app-wide observable state in one lazily created instance: the car list, the selected car,
 * that car's gas, oil, maintenance and repeat entries, and type lists for binding. Every setter
 * goes through SetProperty, so bound views are notified only when a value actually changes.
 * Switching SelectedCar from one car to another starts GetData, which fetches the last month of
 * records and replaces the per-car collections wholesale. isLoaded stays false while that fetch
 * runs and turns true afterwards, whether it succeeded or failed.
 */
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MyCar.Models;
using Acr.UserDialogs;
using MyCar.Languages;
using MyCar.Services;
using Microsoft.AppCenter.Crashes;
using System.Globalization;

namespace MyCar
{
    public sealed class ApplicationData : BindableBase
    {
        private static ApplicationData _instance;
        ObservableCollection<CarModel> _carList;
        ObservableCollection<GasModel> _gasList;
        ObservableCollection<OilModel> _oilList;
        ObservableCollection<MaintenanceModel> _MaintenanceList;
        ObservableCollection<RepeatModel> _RepeatList;

        CarModel _selectedCar;
        List<string> _carBrands;
        List<TypeModel> _gasTypes;

        List<TypeModel> _repeatType;
        bool _isLoaded;

        DateTime _fromDate;
        ApplicationData()
        {

        }
        /// <summary>
        /// Created on first access; the private constructor makes this the only way to obtain an
        /// instance.
        /// </summary>
        public static ApplicationData Instance => _instance ?? (_instance = new ApplicationData());
        /// <summary>
        /// async void, so callers cannot await it; completion shows only through isLoaded and the
        /// hidden loading dialog.
        /// </summary>
        private async void GetData()
        {
            try
            {
                Instance.isLoaded = false;
                UserDialogs.Instance.ShowLoading(AppResources.Loading, MaskType.Gradient);
                GasService _Service = new GasService();
                OilService _OilService = new OilService();
                CarService _CarService = new CarService();
                MaintenanceService _MaintenanceService = new MaintenanceService();
                RepeatService _RepeatService = new RepeatService();

                RootModel rootModel;
                // Invariant culture keeps MM/dd/yyyy independent of device locale; AddMonths
                // clamps, so a run on the 31st after a 30-day month starts from the 30th.
                string FromDate = DateTime.Now.AddMonths(-1).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture); ;
                string ToDate = DateTime.Now.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                // GetData is started only from the SelectedCar setter, after the new car has been
                // stored.
                string CarID = Instance.SelectedCar.ID;
                Instance.GasTypes = await _Service.GetGasTypeAsync(CarID);
                rootModel = await _CarService.GetAllAsync(CarID, "0", FromDate, ToDate);
                Instance.GasList = rootModel.Gasls;
                Instance.MaintenanceList = rootModel.Maintenancelst;
                Instance.OilList = rootModel.Oillst;
                Instance.RepeatList = rootModel.Repeatlst;
                Instance.RepreatType = await _RepeatService.GetRepeatTypeAsync();
                Instance.isLoaded = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                // Any failure empties the per-car lists so bindings show no entries from the
                // previous car, and isLoaded still becomes true.
                Instance.GasTypes = new List<TypeModel>();
                Instance.GasList = new ObservableCollection<GasModel>();
                Instance.MaintenanceList = new ObservableCollection<MaintenanceModel>();
                Instance.OilList = new ObservableCollection<OilModel>();
                Instance.RepeatList = new ObservableCollection<RepeatModel>();
                Instance.isLoaded = true;
            }
            // Reached on both paths, so the loading overlay is always hidden.
            UserDialogs.Instance.HideLoading();
        }

        public ObservableCollection<CarModel> CarList
        {
            get { return _carList; }
            set { SetProperty(ref _carList, value); }
        }

        public ObservableCollection<GasModel> GasList
        {
            get { return _gasList; }
            set { SetProperty(ref _gasList, value); }
        }

        public ObservableCollection<OilModel> OilList
        {
            get { return _oilList; }
            set { SetProperty(ref _oilList, value); }
        }

        public ObservableCollection<MaintenanceModel> MaintenanceList
        {
            get { return _MaintenanceList; }
            set { SetProperty(ref _MaintenanceList, value); }
        }

        public ObservableCollection<RepeatModel> RepeatList
        {
            get { return _RepeatList; }
            set { SetProperty(ref _RepeatList, value); }
        }
        public CarModel SelectedCar
        {
            get => _selectedCar;
            set
            {
                // The first assignment from null only stores the car without loading; later
                // changes load only when the car differs, and setting null after a car also starts
                // GetData, whose ID read then fails into its catch that empties the lists.
                if (_selectedCar == null)
                    SetProperty(ref _selectedCar, value);
                else if (_selectedCar != value)
                {
                    SetProperty(ref _selectedCar, value);
                    GetData();

                }
            }
        }

        public List<string> CarBrands
        {
            get { return _carBrands; }
            set { SetProperty(ref _carBrands, value); }
        }

        public List<TypeModel> GasTypes
        {
            get { return _gasTypes; }
            set { SetProperty(ref _gasTypes, value); }
        }

        public List<TypeModel> RepreatType
        {
            get { return _repeatType; }
            set { SetProperty(ref _repeatType, value); }
        }

        public bool isLoaded
        {
            get { return _isLoaded; }
            set { SetProperty(ref _isLoaded, value); }
        }

        public DateTime FromDate
        {
            get { return _fromDate; }
            set { SetProperty(ref _fromDate, value); }
        }
    }
}
