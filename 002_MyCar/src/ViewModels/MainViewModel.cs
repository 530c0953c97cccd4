/*
 * Drives the home screen: it watches connectivity, exposes commands that open the other pages, and
 * raises reminder messages. On construction it shows "NotConnectedPopup" if the device is offline.
 * It then subscribes to connectivity changes so the popup appears on every disconnect and is
 * cleared on reconnect. Each menu-style command navigates to one fixed page name.
 * ShowNotifications reads repeat reminders from the local database, opens "MessagesPage" for those
 * that are due, and stamps each shown item's LastNotify so it is not repeated before its interval
 * passes.
 */
using MyCar.Helpers;
using MyCar.Languages;
using MyCar.Models;
using Plugin.Connectivity;
using Prism.Commands;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;

namespace MyCar.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        #region Constructor
        public MainViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            Title = AppResources.AppName;
            // CheckWifiOnStart is async void and not awaited, so the constructor returns before
            // any popup navigation finishes.
            CheckWifiOnStart();
            CheckWifiOnCon();
        }
        /// <summary>
        /// Runs one check only; when the device is connected it does nothing.
        /// </summary>
        public async void CheckWifiOnStart()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                await NavigationService.NavigateAsync("NotConnectedPopup");
            }
        }
        public void CheckWifiOnCon()
        {
            // Reconnecting clears the whole popup stack, which removes the no-connection popup
            // along with any other popup. Each disconnect event navigates to the popup again.
            CrossConnectivity.Current.ConnectivityChanged += async (sender, args) =>
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    await NavigationService.ClearPopupStackAsync();
                }
                else
                {
                    await NavigationService.NavigateAsync("NotConnectedPopup");

                }
            };
        }
        #endregion
        #region Commands
        /// <summary>
        /// A new DelegateCommand is built on every read of this property, unlike the commands
        /// below, which are cached in a backing field.
        /// </summary>
        public Prism.Commands.DelegateCommand SelectCarCommand => new Prism.Commands.DelegateCommand(SelectCar);
        public async void SelectCar()
        {
            await NavigationService.NavigateAsync("SelectCarPage");
        }
        private DelegateCommand _FuelCommand;
        /// <summary>
        /// Created on first read and stored in _FuelCommand, so later reads return the same
        /// instance; the other commands follow the same pattern.
        /// </summary>
        public DelegateCommand FuelCommand => _FuelCommand ?? (_FuelCommand = new DelegateCommand(ExecuteFuelCommand));

        private async void ExecuteFuelCommand()
        {
            await NavigationService.NavigateAsync("GasPage");
        }

        private DelegateCommand _AlarmCommand;
        public DelegateCommand AlarmCommand => _AlarmCommand ?? (_AlarmCommand = new DelegateCommand(ExecuteAlarmCommand));

        private async void ExecuteAlarmCommand()
        {
            await NavigationService.NavigateAsync("RepeatPage");
        }
        private DelegateCommand _OilCommand;
        public DelegateCommand OilCommand => _OilCommand ?? (_OilCommand = new DelegateCommand(ExecuteOilCommand));

        private async void ExecuteOilCommand()
        {
            await NavigationService.NavigateAsync("OilPage");
        }
        private DelegateCommand _ReportsCommand;
        public DelegateCommand ReportsCommand => _ReportsCommand ?? (_ReportsCommand = new DelegateCommand(ExecuteReportsCommand));

        private async void ExecuteReportsCommand()
        {
            await NavigationService.NavigateAsync("ReportPage");
        }
        private DelegateCommand _CarCommand;
        public DelegateCommand CarCommand => _CarCommand ?? (_CarCommand = new DelegateCommand(ExecuteCarCommand));

        private async void ExecuteCarCommand()
        {
            await NavigationService.NavigateAsync("CarPage");
        }
        private DelegateCommand _OdometerCommand;
        public DelegateCommand OdometerCommand => _OdometerCommand ?? (_OdometerCommand = new DelegateCommand(ExecuteOdometerCommand));

        private async void ExecuteOdometerCommand()
        {
            await NavigationService.NavigateAsync("CheckOdometer");
        }
        private DelegateCommand _ExchangeCommand;
        public DelegateCommand ExchangeCommand => _ExchangeCommand ?? (_ExchangeCommand = new DelegateCommand(ExecuteExchangeCommand));

        private async void ExecuteExchangeCommand()
        {
            await NavigationService.NavigateAsync("CalcPage");
        }

        private DelegateCommand _LicenceCommand;
        public DelegateCommand LicenceCommand => _LicenceCommand ?? (_LicenceCommand = new DelegateCommand(ExecuteLicenceCommand));

        private async void ExecuteLicenceCommand()
        {
            await NavigationService.NavigateAsync("CheckLicense");
        }
        private DelegateCommand _MaintenanceCommand;
        public DelegateCommand MaintenanceCommand => _MaintenanceCommand ?? (_MaintenanceCommand = new DelegateCommand(ExecuteMaintenanceCommand));

        private async void ExecuteMaintenanceCommand()
        {
            await NavigationService.NavigateAsync("MaintenancePage");
        }
        #endregion

        #region Public
        /// <summary>
        /// Walks every stored RepeatItem. Type codes "1", "2", "3" and "4" need gaps of at least 1,
        /// 7, 30 and 365 days since LastNotify. Items with any other Type are neither shown nor
        /// updated. Navigations are awaited one after another, so several due items open several
        /// MessagesPage instances in turn.
        /// </summary>
        public async Task ShowNotifications()
        {
            var items = await App.Database.GetItemsAsync();
            //Show Notification
            foreach (RepeatItem item in items)
            {
                // MessagesPageViewModel fills its text only when both "message" and "name" are
                // present.
                NavigationParameters pars = new NavigationParameters();
                pars.Add("message", item.Note);
                pars.Add("name", item.Name);
                if (item.Type == "1")
                {
                    // DateTime.MinValue marks an item that has never been shown, so it is shown at
                    // once without a gap check.
                    if (item.LastNotify == DateTime.MinValue)
                        await NavigationService.NavigateAsync("MessagesPage", pars);
                    else
                    {
                        // For example, a LastNotify 30 hours ago gives TotalDays 1.25, which is at
                        // least 1, so the message shows. At 20 hours, TotalDays is about 0.83, so
                        // the loop continues and LastNotify stays unchanged.
                        TimeSpan span = DateTime.Now.Subtract(item.LastNotify);
                        if (span.TotalDays >= 1)
                        {
                            await NavigationService.NavigateAsync("MessagesPage", pars);
                        }
                        else
                            continue;
                    }
                    // The stamp is written only after the message is shown, so the next interval
                    // is measured from now.
                    item.LastNotify = DateTime.Now;
                    await App.Database.UpdateItemAsync(item);

                }
                else
                if (item.Type == "2")
                {
                    if (item.LastNotify == DateTime.MinValue)
                        await NavigationService.NavigateAsync("MessagesPage", pars);

                    else
                    {
                        TimeSpan span = DateTime.Now.Subtract(item.LastNotify);
                        // Weekly type: at 6.5 days since the last message the item is skipped. At
                        // 7 or more days it is shown.
                        if (span.TotalDays >= 7)
                        {
                            await NavigationService.NavigateAsync("MessagesPage", pars);
                        }
                        else
                            continue;
                    }
                    item.LastNotify = DateTime.Now;
                    await App.Database.UpdateItemAsync(item);

                }
                else
                if (item.Type == "3")
                {
                    if (item.LastNotify == DateTime.MinValue)
                        await NavigationService.NavigateAsync("MessagesPage", pars);
                    else
                    {
                        TimeSpan span = DateTime.Now.Subtract(item.LastNotify);
                        // Monthly type, counted as a flat 30 days rather than calendar months.
                        if (span.TotalDays >= 30)
                        {
                            await NavigationService.NavigateAsync("MessagesPage", pars);
                        }
                        else
                            continue;
                    }
                    item.LastNotify = DateTime.Now;
                    await App.Database.UpdateItemAsync(item);

                }
                else
                if (item.Type == "4")
                {
                    if (item.LastNotify == DateTime.MinValue)
                        await NavigationService.NavigateAsync("MessagesPage", pars);
                    else
                    {
                        TimeSpan span = DateTime.Now.Subtract(item.LastNotify);
                        // Yearly type, counted as a flat 365 days.
                        if (span.TotalDays >= 365)
                        {
                            await NavigationService.NavigateAsync("MessagesPage", pars);
                        }
                        else
                            continue;
                    }
                    item.LastNotify = DateTime.Now;
                    await App.Database.UpdateItemAsync(item);

                }

            }
        }

        #endregion

    }
}
