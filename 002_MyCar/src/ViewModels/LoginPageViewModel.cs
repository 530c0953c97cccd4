/*
 * Signs the user in only when the device is online and both fields are filled. LoginService
 * returns a token, and on success the token and credentials are stored in Settings before
 * navigating to the main page as a new root. Message reports every outcome to the view.
 * OnNavigatedTo triggers the same login automatically when Email and Password parameters arrive.
 */
using Prism.Commands;
using Prism.Navigation;
using System;
using Acr.UserDialogs;
using MyCar.Services;
using Plugin.Connectivity;
using MyCar.Languages;
using MyCar.Helpers;

namespace MyCar.ViewModels
{
    public class LoginPageViewModel : ViewModelBase
    {
        private string _username;
        private string _password;
        private string _message;
        LoginService _apiServ = new LoginService();
        public string Username
        {
            get { return _username; }
            set { SetProperty(ref _username, value, "Username"); }
        }

        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value, "Password"); }
        }

        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value, "Message"); }
        }

        /// <summary>
        /// Builds a new command object on every read.
        /// </summary>
        public DelegateCommand LoginCommand
        {
            get
            {
                return new DelegateCommand(Login);
            }
        }

        public async void Login()
        {
            // The message is cleared first, so it never shows a stale result.
            Message = "";
            if(CrossConnectivity.Current.IsConnected)
            {
                if(string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password))
                {
                    Message = AppResources.Error2;
                    return;
                }
                else
                { 
                    // The loading indicator appears only after the offline and empty-field checks
                    // pass. It is hidden after both the success and the failure branch.
                    UserDialogs.Instance.ShowLoading(AppResources.Loading, MaskType.Clear);

                    var token = await _apiServ.LoginAsync(Username, Password);
                    // "invalid_grant" is the only failure value checked. Any other string returned
                    // is stored as the access token.
                    if (token == "invalid_grant")
                    {
                        Message = AppResources.Error1;
                    }
                    else
                    {
                        Settings.AccessToken = token;
                        Settings.Email = Username;
                        Settings.Password = Password;
                        // The "/" in this custom format is the current culture's date separator,
                        // not always a literal slash.
                        Settings.LastCheckAuth = DateTime.Now.ToString("MM/dd/yyyy");
                        Message = "Login Success";
                        // The leading "/" makes this an absolute navigation, which replaces the
                        // whole page stack.
                        await NavigationService.NavigateAsync("/MasterPage/NavigationPage/Main");
                    }

                    UserDialogs.Instance.HideLoading();
                }
            }
            else
            {
                Message = AppResources.NoConnection;
            }
        }

        public LoginPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            Title = "Login Page";
        }

        public override void OnNavigatedTo(NavigationParameters parameters)
        {
            // Both keys must be present. A null value stays null, which the empty check in Login
            // then reports. Login is async void and runs without being awaited.
            if(parameters.ContainsKey("Email") && parameters.ContainsKey("Password"))
            {
                Username = parameters["Email"]?.ToString();
                Password = parameters["Password"]?.ToString();
                Login();
            }
        }

        public override void OnNavigatingTo(NavigationParameters parameters)
        {
            
        }
    }
}
