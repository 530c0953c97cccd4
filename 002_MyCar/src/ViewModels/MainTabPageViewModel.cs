using Plugin.Connectivity;
using Prism.Navigation;
using Prism.Plugin.Popups;
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MyCar.Helpers;
using MyCar.Services;
using MyCar.Models;

namespace MyCar.ViewModels
{
    /// <summary>
    /// Keeps the main tab page in step with connectivity. It opens NotConnectedPopup when starting
    /// offline or when the connection drops, and clears popups when the connection returns.
    /// ShowNotifications walks the reminder items in App.Database. Each item whose interval has
    /// elapsed since LastNotify opens MessagesPage with its note and name, sets isBusy, and gets
    /// LastNotify stamped and saved. isBusy can also be set through the IsBusy navigation
    /// parameter.
    /// </summary>
    public class MainTabPageViewModel : ViewModelBase
    {
        private bool _isBusy;
        /// <summary>
        /// The lowercase name is also the property name raised in change notifications, so bindings
        /// must use "isBusy".
        /// </summary>
        public bool isBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value, "isBusy"); }
        }

        public MainTabPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            Title = "Syarti سيارتي";
            // CheckWifiOnStart is async void and not awaited, so isBusy is set before any popup
            // finishes opening.
            CheckWifiOnStart();
            CheckWifiOnCon();
            isBusy = false;
        }

        public async void CheckWifiOnStart()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                 await NavigationService.NavigateAsync("NotConnectedPopup");
            }
        }

        public void CheckWifiOnCon()
        {
            // A handler is attached each time this view model is constructed, and nothing here
            // detaches it.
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

        public override void OnNavigatedTo(NavigationParameters parameters)
        {
            if (parameters.ContainsKey("IsBusy"))
            {
                // Convert.ToBoolean accepts a bool or the strings "True" and "False" in any case.
                // Any other string throws FormatException.
                isBusy = Convert.ToBoolean(parameters["IsBusy"]);
            }
        }

        public async Task ShowNotifications()
        {
                var myItems = await App.Database.GetItemsAsync();

                foreach(RepeatItem item in myItems)
                {
                    NavigationParameters parameters = new NavigationParameters();

                    parameters.Add("message", item.Note);
                    parameters.Add("name", item.Name);

                    // A LastNotify of DateTime.MinValue means the item was never shown, so it is
                    // shown at once. Types other than "1" to "4" are skipped.
                    if (item.Type == "1") //Every Day
                    {
                        if (item.LastNotify == DateTime.MinValue)
                        {
                            // Each navigation is awaited before the stamp is written, so due items
                            // open MessagesPage one after another, and LastNotify records the time
                            // after navigation.
                            await NavigationService.NavigateAsync("MessagesPage", parameters);
                            isBusy = true;
                            item.LastNotify = DateTime.Now;
                            await App.Database.UpdateItemAsync(item);
                        }
                        else
                        {
                            TimeSpan difference = DateTime.Now.Subtract(item.LastNotify);
                            if (difference.TotalDays >= 1)
                            {
                                await NavigationService.NavigateAsync("MessagesPage", parameters);
                                isBusy = true;
                                item.LastNotify = DateTime.Now;
                                await App.Database.UpdateItemAsync(item);
                            }
                        }
                    }
                    else if (item.Type == "2") //Every Week
                    {
                        if (item.LastNotify == DateTime.MinValue)
                        {
                            await NavigationService.NavigateAsync("MessagesPage", parameters);
                            isBusy = true;
                            item.LastNotify = DateTime.Now;
                            await App.Database.UpdateItemAsync(item);
                        }
                        else
                        {
                            TimeSpan difference = DateTime.Now.Subtract(item.LastNotify);
                            // A weekly item shown 6.5 days ago has TotalDays 6.5 and is skipped.
                            // At 7.0 days it is shown again.
                            if (difference.TotalDays >= 7)
                            {
                                await NavigationService.NavigateAsync("MessagesPage", parameters);
                                isBusy = true;
                                item.LastNotify = DateTime.Now;
                                await App.Database.UpdateItemAsync(item);
                            }
                        }
                    }
                    else if (item.Type == "3") //Every Month
                    {
                        if (item.LastNotify == DateTime.MinValue)
                        {
                            await NavigationService.NavigateAsync("MessagesPage", parameters);
                            isBusy = true;
                            item.LastNotify = DateTime.Now;
                            await App.Database.UpdateItemAsync(item);
                        }
                        else
                        {
                            TimeSpan difference = DateTime.Now.Subtract(item.LastNotify);
                            // The month is a fixed 30 days, so the schedule drifts away from
                            // calendar months.
                            if (difference.TotalDays >= 30)
                            {
                                await NavigationService.NavigateAsync("MessagesPage", parameters);
                                isBusy = true;
                                item.LastNotify = DateTime.Now;
                                await App.Database.UpdateItemAsync(item);
                            }
                        }
                    }
                    else if (item.Type == "4") //Every Year
                    {
                        if (item.LastNotify == DateTime.MinValue)
                        {
                            await NavigationService.NavigateAsync("MessagesPage", parameters);
                            isBusy = true;
                            item.LastNotify = DateTime.Now;
                            await App.Database.UpdateItemAsync(item);
                        }
                        else
                        {
                            TimeSpan difference = DateTime.Now.Subtract(item.LastNotify);
                            // The year is a fixed 365 days, so leap years are not taken into
                            // account.
                            if (difference.TotalDays >= 365)
                            {
                                await NavigationService.NavigateAsync("MessagesPage", parameters);
                                isBusy = true;
                                item.LastNotify = DateTime.Now;
                                await App.Database.UpdateItemAsync(item);
                            }
                        }
                    }
                }
        }
    }
}
