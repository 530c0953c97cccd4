/*
 * Registers a new account from the email, phone and password fields, checking them locally before
 * calling RegisterService. Problems are reported through the bound Message string rather than
 * dialogs. After a successful registration it logs in with the same credentials, keeps the token
 * and credentials in Settings and resets navigation to the main page.
 */
using System;
using System.Text.RegularExpressions;
using Acr.UserDialogs;
using MyCar.Helpers;
using MyCar.Languages;
using MyCar.Services;
using Plugin.Connectivity;
using Prism.Commands;
using Prism.Navigation;

namespace MyCar.ViewModels
{
    public class RegisterPageViewModel : ViewModelBase
    {
        #region --- Private Props ---
        string _email;
        string _phoneNumber;
        string _password;
        string _confirmPassword;
        string _message;
        #endregion

        #region --- Public Props ---
        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        /// <value>The email.</value>
        public string Email
        {
            get { return _email; }
            set { SetProperty(ref _email, value); }
        }

        /// <summary>
        /// Gets or sets the phone number.
        /// </summary>
        /// <value>The phone number.</value>
        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set { SetProperty(ref _phoneNumber, value); }
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        /// <summary>
        /// Gets or sets the confirm password.
        /// </summary>
        /// <value>The confirm password.</value>
        public string ConfirmPassword
        {
            get { return _confirmPassword; }
            set { SetProperty(ref _confirmPassword, value); }
        }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }
        #endregion

        #region --- Services ---
        /// <summary>
        /// Service used by Register for the sign-up request.
        /// </summary>
        RegisterService _apiServ = new RegisterService();

        /// <summary>
        /// Initializes a new instance of the <see cref="T:MyCar.ViewModels.RegisterPageViewModel"/> class.
        /// </summary>
        /// <param name="navigationService">Navigation service.</param>
        public RegisterPageViewModel(INavigationService navigationService)
           : base(navigationService)
        {
            Title = "Register Page";
        }
        #endregion

        /// <summary>
        /// Gets the register command.
        /// </summary>
        /// <value>The register command.</value>
        public DelegateCommand RegisterCommand { get { return new DelegateCommand(Register); } }

        /// <summary>
        /// Register a person
        /// </summary>
        public async void Register()
        {
            // Message is cleared first so an error from an earlier attempt does not remain on
            // screen.
            Message = "";
            if (CrossConnectivity.Current.IsConnected)
            {
                // PhoneNumber is optional. Only the email and both password fields must be
                // non-empty.
                if (string.IsNullOrEmpty(Email) || string.IsNullOrEmpty(Password) || string.IsNullOrEmpty(ConfirmPassword))
                {
                    Message = AppResources.Error2;
                    return;
                }
                else
                {
                    // Accepts a local part of letters, digits and common symbols, then @ and one
                    // or more dot-separated domain labels. Each label begins and ends with a
                    // letter or digit and is at most 63 characters long (1 + up to 61 + 1).
                    Regex regex = new Regex(@"^[a-zA-Z0-9.!#$%&'*+/=?^_`{|}~-]+@[a-zA-Z0-9](?:[a-zA-Z0-9-]{0,61}[a-zA-Z0-9])?(?:\.[a-zA-Z0-9](?:[a-zA-Z0-9-]{0,61}[a-zA-Z0-9])?)*$");
                    Match match = regex.Match(Email);
                    if (match.Success)
                    {
                        // Length is checked before the confirmation, so a five-character password
                        // such as abc12 gets Error6 even when both fields match.
                        if (Password.Length < 6)
                        {
                            Message = AppResources.Error6;
                            return;
                        }
                        // Ordinal, case-sensitive comparison of the two password fields.
                        if (Password == ConfirmPassword)
                        {
                            // The loading overlay covers only the register call and is hidden
                            // before the result is inspected.
                            UserDialogs.Instance.ShowLoading(AppResources.Loading, MaskType.Gradient);

                            bool res = await _apiServ.RegisterAsync(Email, PhoneNumber, Password, ConfirmPassword);

                            UserDialogs.Instance.HideLoading();

                            if (res)
                            {
                                
                                    LoginService _apiLogServ = new LoginService();

                                    // A second request logs in right away with the newly
                                    // registered credentials. The returned token, the credentials
                                    // and today's date in month/day/year form are stored in
                                    // Settings.
                                    Settings.AccessToken = await _apiLogServ.LoginAsync(Email, Password);
                                    Settings.Email = Email;
                                    Settings.Password = Password;
                                    Settings.LastCheckAuth = DateTime.Now.ToString("MM/dd/yyyy");


                                // The leading slash makes this an absolute Prism path, which
                                // replaces the navigation stack so the user cannot go back to the
                                // register page.
                                await NavigationService.NavigateAsync("/MasterPage/NavigationPage/Main");
                            }
                            else
                            {
                                Message = AppResources.Error5;
                            }
                        }
                        else
                        {
                            Message = AppResources.Error3;
                            return;
                        }
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        Message = AppResources.Error4;
                        return;
                    }


                }
            }
            else
            {
                Message = AppResources.NoConnection;
            }

        }
    }
}
