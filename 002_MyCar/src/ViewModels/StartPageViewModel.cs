/*
 * Runs the start screen's sign-in choices: the login and register pages, and Facebook and Google
 * sign-in. Both social paths end the same way. The user is registered from the provider's data and
 * logged in by email. On success, the token, the email, a constant password value and today's date
 * are saved in Settings, and the app navigates to the main page by an absolute path. Facebook goes
 * through the injected IFacebookManager with OnLoginComplete as its callback. Google goes through
 * a Xamarin.Auth OAuth2Authenticator whose Completed and Error events call OnAuthCompleted2 and
 * OnAuthError2.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Linq;
using MyCar.Languages;
using Acr.UserDialogs;
using MyCar.Helpers;
using MyCar.Services;
using Plugin.Connectivity;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using MyCar.Models;

namespace MyCar.ViewModels
{
    public class StartPageViewModel : ViewModelBase
    {
        readonly IFacebookManager _facebookManager;
        public StartPageViewModel(INavigationService navigationService, IFacebookManager facebookManager)
            :base(navigationService)
        {
            _facebookManager = facebookManager;
            FacebookLoginCommand = new DelegateCommand(FacebookLogin);
            FacebookLogoutCommand = new DelegateCommand(FacebookLogout);
        }
        #region Facebook
        FacebookUser _facebookUser;
        public DelegateCommand FacebookLoginCommand { get; set; }

        public DelegateCommand FacebookLogoutCommand { get; set; }


        /// <summary>
        /// Like the other command getters here, this creates a new command on every read.
        /// </summary>
        public DelegateCommand RegisterCommand
        {
            get
            {
                return new DelegateCommand(Register);
            }
        }
        public DelegateCommand SignInCommand
        {
            get
            {
                return new DelegateCommand(SignIn);
            }
        }
        private async void SignIn()
        {
            // The path is relative, so LoginPage opens inside a NavigationPage from the current
            // page instead of replacing the stack.
            await NavigationService.NavigateAsync(new Uri("NavigationPage/LoginPage", UriKind.Relative));
        }
        private async void Register()
        {
            await NavigationService.NavigateAsync(new Uri("NavigationPage/RegisterPage", UriKind.Relative));
        }
        /// <summary>
        /// _apiServ is shared by both social paths: for the email login, and for the Google profile
        /// lookup.
        /// </summary>
        LoginService _apiServ = new LoginService();
        public FacebookUser FacebookUser
        {
            get { return _facebookUser; }
            set { SetProperty(ref _facebookUser, value); }
        }

        private void FacebookLogout()
        {
        }

        private void FacebookLogin()
        {
            // Connectivity is checked first; without a connection only an alert is shown and no
            // login starts.
            if (CrossConnectivity.Current.IsConnected)
            {
                _facebookManager.Login(OnLoginComplete);
            }
            else
                UserDialogs.Instance.Alert(AppResources.NoConnection);
        }

        /// <summary>
        /// The Facebook manager calls this with either a user or, when the user is null, a message
        /// that is shown as it is.
        /// </summary>
        async void OnLoginComplete(FacebookUser facebookUser, string message)
        {
            if (facebookUser != null)
            {
                FacebookUser = facebookUser;
                RegisterService _apiServ1 = new RegisterService();
                // Nothing is shown if registration returns false; the login runs only after
                // registration succeeds.
                if (await _apiServ1.RegisterByTokenAsync(facebookUser))
                {
                    string Msg = await _apiServ.LoginFacebookAsync(facebookUser.Email);
                    // The string "invalid_grant" from the login call means refusal; any other
                    // value is stored as the access token.
                    if (Msg == "invalid_grant")
                    {
                        UserDialogs.Instance.Alert(AppResources.Error1);
                    }
                    else
                    {
                        Settings.AccessToken = Msg;
                        Settings.Email = facebookUser.Email;
                        Settings.Password = "<SOCIAL_LOGIN_PASSWORD>";
                        // LastCheckAuth is formatted with the current culture, so its separators
                        // follow the phone's date separator.
                        Settings.LastCheckAuth = DateTime.Now.ToString("MM/dd/yyyy");
                        // The leading slash makes this an absolute navigation, which replaces the
                        // whole stack so that going back cannot return to the start page.
                        await NavigationService.NavigateAsync("/MasterPage/NavigationPage/Main");
                    }
                }
            }
            else
            {
                UserDialogs.Instance.Alert(message);
            }
            
        }
        #endregion
        #region Google
        public DelegateCommand LoginGoogleCommand
        {
            get
            {
                return new DelegateCommand(LoginGoogle);
            }
        }
        private void LoginGoogle()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // For Google login, configure the OAuth2 client
                OAuth2Authenticator authenticator = new OAuth2Authenticator("<GOOGLE_CLIENT_ID>",
                    string.Empty, "email",
                    new Uri("https://accounts.google.com/o/oauth2/v2/auth"), // this is for Google
                    new Uri("com.example.mycar:/oauth2redirect"),
                    new Uri("https://www.googleapis.com/oauth2/v4/token"),
                    null, true);

                // The final constructor argument true asks for the native browser UI, and
                // AllowCancel lets the user leave it.
                authenticator.AllowCancel = true;

                // Register for the AuthenticatorCompleted event 
                authenticator.Completed += OnAuthCompleted2;
                authenticator.Error += OnAuthError2;

                // The authenticator is kept in AuthenticationState.Authenticator, so it stays
                // reachable after this method returns while the browser UI is open.
                AuthenticationState.Authenticator = authenticator;

                // Present the OAuth UI
                OAuthLoginPresenter presenter = new OAuthLoginPresenter();
                presenter.Login(authenticator);
            }
            else
                UserDialogs.Instance.Alert(AppResources.NoConnection);
        }

        async void OnAuthCompleted2(object sender, AuthenticatorCompletedEventArgs e)
        {
            // The loading dialog goes up first and comes down at the end on every path that does
            // not throw, including an unauthenticated result.
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            var authenticator = sender as OAuth2Authenticator;
            if (authenticator != null)
            {
                // Both handlers are detached first, so this authenticator no longer holds this
                // view model through its events.
                authenticator.Completed -= OnAuthCompleted2;
                authenticator.Error -= OnAuthError2;
            }

            if (e.IsAuthenticated)
            {
                // If the user is authenticated, request their basic user data from Google
                string Token = e.Account.Properties["access_token"];
                // The Google access token is exchanged for the profile, whose Email drives the
                // same register-then-login steps as the Facebook path.
                FacebookModel fb = await _apiServ.GetEmailGoogleAsync(Token);
                RegisterService _apiServ1 = new RegisterService();
                if (await _apiServ1.RegisterByTokenAsync(fb))
                {
                    string Msg = await _apiServ.LoginFacebookAsync(fb.Email);
                    if (Msg == "invalid_grant")
                    {
                        UserDialogs.Instance.Alert(AppResources.Error1);
                    }
                    else
                    {
                        Settings.AccessToken = Msg;
                        Settings.Email = fb.Email;
                        Settings.Password = "<SOCIAL_LOGIN_PASSWORD>";
                        Settings.LastCheckAuth = DateTime.Now.ToString("MM/dd/yyyy");
                        await NavigationService.NavigateAsync("/MasterPage/NavigationPage/Main");
                    }
                }
            }
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// On error the handlers are only detached; no message is shown, and no loading dialog was
        /// opened.
        /// </summary>
        void OnAuthError2(object sender, AuthenticatorErrorEventArgs e)
        {
            OAuth2Authenticator authenticator = sender as OAuth2Authenticator;
            if (authenticator != null)
            {
                authenticator.Completed -= OnAuthCompleted2;
                authenticator.Error -= OnAuthError2;
            }

        }
        #endregion
    }
}
