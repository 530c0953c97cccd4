/*
 * Builds an expense report for the selected car as three chart series, one each for gas, oil and
 * maintenance costs, over a date range the user picks. ExecuteSubmitCommand first checks that
 * FromDate is not after ToDate, then sets the title and runs GetData on the main thread. GetData
 * fetches the three lists and creates zero-valued points. It labels them by day when both dates
 * fall in the same month, and by month/year otherwise, then hands them to FillData. FillData adds
 * each record to the point whose label matches its date, and FillTotal then sums each series,
 * finds the peak value and sets the axis step.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using MyCar.Languages;
using MyCar.Helpers;
using MyCar.Models;
using MyCar.Services;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;

namespace MyCar.ViewModels
{
    public class ReportPageViewModel : ViewModelBase
    {
        
        public ReportPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            // The series start empty and both dates start at the current moment. Expanded starts
            // true and stays that way until FillData builds a report and sets it to false.
            Title = AppResources.Reports;
            LineData1 = new ObservableCollection<ChartDataModel>();
            LineData2 = new ObservableCollection<ChartDataModel>();
            LineData3 = new ObservableCollection<ChartDataModel>();
            TotalGas = 0;
            TotalOil = 0;
            TotalMaintenance = 0;
            MaxAmount = 0;
            Interval = 0;
            FromDate = DateTime.Now;
            ToDate = DateTime.Now;
            Expanded = true;
        }

        /// <summary>
        /// _lineDate1 backs LineData1, the gas series; LineData2 and LineData3 hold oil and
        /// maintenance in the same way. GetData replaces all three with new collections, and each
        /// setter raises a change so the chart binds to the new ones.
        /// </summary>
        ObservableCollection<ChartDataModel> _lineDate1;

        public ObservableCollection<ChartDataModel> LineData1
        {
            get { return _lineDate1; }
            set { SetProperty(ref _lineDate1, value); }
        }
        ObservableCollection<ChartDataModel> _lineDate2;

        public ObservableCollection<ChartDataModel> LineData2
        {
            get { return _lineDate2; }
            set { SetProperty(ref _lineDate2, value); }
        }

        ObservableCollection<ChartDataModel> _lineDate3;

        public ObservableCollection<ChartDataModel> LineData3
        {
            get { return _lineDate3; }
            set { SetProperty(ref _lineDate3, value); }
        }
        int _maxVal;

        /// <summary>
        /// FillTotal sets MaxAmount to the largest single point across all three series, converted
        /// to an int by Convert.ToInt32, and sets Interval from it.
        /// </summary>
        public int MaxAmount
        {
            get { return _maxVal; }
            set { SetProperty(ref _maxVal, value); }
        }

        int _interval;

        public int Interval
        {
            get { return _interval; }
            set { SetProperty(ref _interval, value); }
        }

        double _totalGas;

        public double TotalGas
        {
            get { return _totalGas; }
            set { SetProperty(ref _totalGas, value); }
        }

        double _totalOil;

        public double TotalOil
        {
            get { return _totalOil; }
            set { SetProperty(ref _totalOil, value); }
        }

        double _totalMaintenance;

        public double TotalMaintenance
        {
            get { return _totalMaintenance; }
            set { SetProperty(ref _totalMaintenance, value); }
        }

        double _total;

        /// <summary>
        /// Set only by FillTotal, as the sum of the three series totals.
        /// </summary>
        public double Total
        {
            get { return _total; }
            set { SetProperty(ref _total, value); }
        }

        DateTime _fromDate;

        public DateTime FromDate
        {
            get { return _fromDate; }
            set { SetProperty(ref _fromDate, value); }
        }

        DateTime _toDate;

        public DateTime ToDate
        {
            get { return _toDate; }
            set { SetProperty(ref _toDate, value); }
        }

        bool _Expanded;
        public bool Expanded
        {
            get { return _Expanded; }
            set { SetProperty(ref _Expanded, value); }
        }

        /// <summary>
        /// Each read of this property creates a new command, which navigates relative to the
        /// current page to SelectCarPage.
        /// </summary>
        public DelegateCommand SelectCarCommand
        {
            get
            {
                return new DelegateCommand(SelectCar);
            }
        }

        public async void SelectCar()
        {
            await NavigationService.NavigateAsync("SelectCarPage");
        }

        public void FillTotal()
        {
            // The totals and the peak are reset first, so building a second report does not add
            // onto the first.
            TotalGas = 0;
            TotalOil = 0;
            TotalMaintenance = 0;
            MaxAmount = 0;
            foreach (var item in LineData1)
            {
                // The point is compared against the already converted peak, and Convert.ToInt32
                // rounds to the nearest value instead of truncating. For example, a point of 40.6
                // beats a peak of 40 and stores 41.
                if (item.Value > MaxAmount)
                    MaxAmount = Convert.ToInt32(item.Value);
                TotalGas += item.Value;
            }
            foreach (var item in LineData2)
            {
                if (item.Value > MaxAmount)
                    MaxAmount = Convert.ToInt32(item.Value);
                TotalOil += item.Value;
            }
            foreach (var item in LineData3)
            {
                if (item.Value > MaxAmount)
                    MaxAmount = Convert.ToInt32(item.Value);
                TotalMaintenance += item.Value;
            }
            // The loading dialog is dismissed here as well as in ExecuteSubmitCommand's finally
            // block.
            UserDialogs.Instance.HideLoading();
            Total = TotalGas + TotalOil + TotalMaintenance;
            // Integer division gives eight steps, for example a MaxAmount of 100 gives an Interval
            // of 12; a MaxAmount below 8 gives an Interval of 1.
            Interval = Math.Max(1, MaxAmount / 8);
        }
        /// <summary>
        /// isMonth chooses the label to look for: month/year when true, the bare day number
        /// otherwise. The labels must be built in exactly the same format as in GetData, without
        /// leading zeros, or no point matches. Records whose label has no point are skipped.
        /// </summary>
        public void FillData(bool isMonth ,ObservableCollection<GasModel> GasList,
            ObservableCollection<OilModel> OilList,
            ObservableCollection<MaintenanceModel> MaintenanceList)
        {
            if (isMonth)
            {
                foreach (var item in GasList)
                {
                    DateTime dt = Convert.ToDateTime(item.Date);
                    // Months are labelled month/year, so the same month of different years stays apart.
                    var result = LineData1.Where(x => x.Name == dt.Month + "/" + dt.Year).FirstOrDefault();
                    if (result != null)
                        result.Value += Convert.ToDouble(item.Amount);
                }
                foreach (var item in OilList)
                {
                    DateTime dt = Convert.ToDateTime(item.Date);
                    var result = LineData2.Where(x => x.Name == dt.Month + "/" + dt.Year).FirstOrDefault();
                    if (result != null)
                        result.Value += Convert.ToDouble(item.Amount);
                }
                foreach (var item in MaintenanceList)
                {
                    DateTime dt = Convert.ToDateTime(item.Date);
                    var result = LineData3.Where(x => x.Name == dt.Month + "/" + dt.Year).FirstOrDefault();
                    if (result != null)
                        result.Value += Convert.ToDouble(item.Cost);
                }
            }
            else
            {
                foreach (var item in GasList)
                {
                    DateTime dt = Convert.ToDateTime(item.Date);
                    // Only the day number is compared, so a record dated the 5th adds to point "5"
                    // whatever its month. This path therefore suits a range inside one month,
                    // which is when GetData chooses it.
                    var result = LineData1.Where(x => x.Name == dt.Day.ToString()).FirstOrDefault();
                    if (result != null)
                        result.Value += Convert.ToDouble(item.Amount);
                }
                foreach (var item in OilList)
                {
                    DateTime dt = Convert.ToDateTime(item.Date);
                    var result = LineData2.Where(x => x.Name == dt.Day.ToString()).FirstOrDefault();
                    if (result != null)
                        result.Value += Convert.ToDouble(item.Amount);
                }
                foreach (var item in MaintenanceList)
                {
                    DateTime dt = Convert.ToDateTime(item.Date);
                    var result = LineData3.Where(x => x.Name == dt.Day.ToString()).FirstOrDefault();
                    if (result != null)
                        result.Value += Convert.ToDouble(item.Cost);
                }
            }
            // Totals are computed only after every series is filled, because FillTotal reads the
            // finished values.
            FillTotal();
            Expanded = false;
        }
        /// <summary>
        /// Dates arrive as "MM/dd/yyyy" strings, written and parsed back in the invariant culture
        /// whatever the phone's culture is.
        /// </summary>
        public async Task GetData(string FromDate, string ToDate)
        {
            try
            {
                // The new collections drop the previous report's points, and the setters make the
                // chart bind to the new ones.
                LineData1 = new ObservableCollection<ChartDataModel>();
                LineData2 = new ObservableCollection<ChartDataModel>();
                LineData3 = new ObservableCollection<ChartDataModel>();

                GasService _apiServ1 = new GasService();
                OilService _apiServ2 = new OilService();
                MaintenanceService _apiServ3 = new MaintenanceService();
                // The three lists are fetched one after another for CarID, which needs a selected
                // car, using the same date strings.
                var GasList = await _apiServ1.GetGasAsync(CarID, "0", FromDate, ToDate);
                var OilList = await _apiServ2.GetOilAsync(CarID, "0", FromDate, ToDate);
                var MaintenanceList = await _apiServ3.GetMaintenanceAsync(CarID, "0", FromDate, ToDate);
                // The strings are parsed back with the invariant culture, matching how
                // ExecuteSubmitCommand wrote them.
                DateTime sDate = Convert.ToDateTime(FromDate, System.Globalization.CultureInfo.InvariantCulture);
                DateTime eDate = Convert.ToDateTime(ToDate, System.Globalization.CultureInfo.InvariantCulture);

                // Counts calendar months between the dates as year*12+month indexes. For example,
                // November of one year to February of the next gives (y+1)*12+2 - (y*12+11) = 3,
                // and any two dates in the same month give 0.
                int MonthDif = (eDate.Year * 12 + eDate.Month) - (sDate.Year * 12 + sDate.Month);
                if (MonthDif == 0)
                {
                    // In the same month there is one point per day from the start day to the end
                    // day inclusive, so the 5th to the 9th gives points "5" to "9".
                    for (var i = sDate.Day; i <= eDate.Day; i++)
                    {
                        LineData1.Add(new ChartDataModel(i.ToString(), 0));
                        LineData2.Add(new ChartDataModel(i.ToString(), 0));
                        LineData3.Add(new ChartDataModel(i.ToString(), 0));
                    }
                    FillData(false , GasList, OilList, MaintenanceList);
                }
                else
                {
                    // One point per calendar month of the range, across year ends too.
                    for (var i = new DateTime(sDate.Year, sDate.Month, 1); i <= eDate; i = i.AddMonths(1))
                    {
                        // Starting at the first of the start month also brings in the end month.
                        // Mid-November to early February gives 11/y, 12/y, 1/y+1 and 2/y+1,
                        // because the first of February is still before the end date.
                        LineData1.Add(new ChartDataModel(i.Month + "/" + i.Year, 0));
                        LineData2.Add(new ChartDataModel(i.Month + "/" + i.Year, 0));
                        LineData3.Add(new ChartDataModel(i.Month + "/" + i.Year, 0));
                    }
                    FillData(true, GasList, OilList, MaintenanceList);
                }
            }
            catch (Exception ex)
            {
                // Any failure in fetching, parsing or filling is reported to App Center and not
                // rethrown. The series keep whatever had been built when it happened.
                Crashes.TrackError(ex);
            }
            
        }
        

        #region SubmitCommand
        DelegateCommand _SubmitCommand;

        public DelegateCommand SubmitCommand =>
            _SubmitCommand ?? (_SubmitCommand = new DelegateCommand(ExecuteSubmitCommand));

        private void ExecuteSubmitCommand()
        {
            // The comparison uses the full DateTime values, time of day included.
            if (FromDate > ToDate)
            {
                UserDialogs.Instance.Alert(AppResources.InvalidDate, AppResources.InvalidDateTitle);
                return;
            }
            // This format call uses the current culture, so the '/' separators follow the phone's
            // date separator, unlike the invariant strings passed to GetData.
            Title = AppResources.Reports + ": " + FromDate.ToString("MM/dd/yyyy") + " - " + ToDate.ToString("MM/dd/yyyy");
            // The load is awaited on the main thread without blocking it, and the loading dialog is
            // hidden once it ends.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Both dates go out as invariant MM/dd/yyyy strings, which GetData parses back
                    // and also passes to the services.
                    await GetData(FromDate.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture), ToDate.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture));
                }
                finally
                {
                    UserDialogs.Instance.HideLoading();
                }
            });
        }
        #endregion
        public override void OnNavigatingTo(NavigationParameters parameters)
        {
            if (parameters.ContainsKey("FromDate") && parameters.ContainsKey("ToDate"))
            {
                var arg1 = (string)parameters["FromDate"];
                var arg2 = (string)parameters["ToDate"];
            }
        }
    }
}
