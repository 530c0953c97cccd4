// Stands in for Xamarin.Auth 1.6 OAuth2 sign-in: a plain sign-in sheet over the app asks for the account's e-mail,
// and the access token it hands back is "google:<e-mail>", which the user-info service of the API stand-in answers.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Xamarin.Auth
{
    public delegate System.Threading.Tasks.Task<string> GetUsernameAsyncFunc(IDictionary<string, string> accountProperties);

    public class Account
    {
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account) => Account = account;
        public Account Account { get; }
        public bool IsAuthenticated => Account != null;
    }

    public class AuthenticatorErrorEventArgs : EventArgs
    {
        public AuthenticatorErrorEventArgs(string message) => Message = message;
        public string Message { get; }
    }

    public class OAuth2Authenticator
    {
        /// <summary>
        /// Every argument is dropped here, while the real Xamarin.Auth authenticator keeps the
        /// client id, scope and URLs and builds its authorization request from them.
        /// </summary>
        public OAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl, Uri accessTokenUrl,
            GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false)
        {
        }

        public bool AllowCancel { get; set; }
        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
        /// <summary>
        /// No code here raises Error, whereas the real authenticator raises it when the sign-in or
        /// the token exchange fails.
        /// </summary>
        public event EventHandler<AuthenticatorErrorEventArgs> Error;

        internal void OnCompleted(Account account) => Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
    }
}

namespace Xamarin.Auth.Presenters
{
    public class OAuthLoginPresenter
    {
        public void Login(OAuth2Authenticator authenticator)
        {
            var email = new Entry { StyleId = "googleEmail", Placeholder = "E-mail", Keyboard = Keyboard.Email };
            var sheet = new ContentPage { Title = "Google" };
            var navigation = Application.Current.MainPage.Navigation;
            Action<string> close = async address =>
            {
                await navigation.PopModalAsync();
                var account = address == null ? null : new Account();
                account?.Properties.Add("access_token", "google:" + address);
                authenticator.OnCompleted(account);
            };
            sheet.Content = new StackLayout
            {
                Children =
                {
                    new Label { Text = "Sign in with Google" },
                    email,
                    new Button { StyleId = "googleNext", Text = "Next", Command = new Command(() => { if (!string.IsNullOrWhiteSpace(email.Text)) close(email.Text.Trim()); }) },
                    new Button { StyleId = "googleCancel", Text = "Cancel", IsVisible = authenticator.AllowCancel, Command = new Command(() => close(null)) },
                }
            };
            navigation.PushModalAsync(sheet);
        }
    }
}
