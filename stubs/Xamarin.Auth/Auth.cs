// Stands in for Xamarin.Auth 1.6 OAuth2 sign-in: this device has no browser, so presenting the sign-in reports an error.
using System;
using System.Collections.Generic;
using Xamarin.Auth;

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
        public OAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl, Uri accessTokenUrl,
            GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false)
        {
            AuthorizeUrl = authorizeUrl;
        }

        public Uri AuthorizeUrl { get; }
        public bool AllowCancel { get; set; }
        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
        public event EventHandler<AuthenticatorErrorEventArgs> Error;

        internal void OnError(string message) => Error?.Invoke(this, new AuthenticatorErrorEventArgs(message));
    }
}

namespace Xamarin.Auth.Presenters
{
    public class OAuthLoginPresenter
    {
        public void Login(OAuth2Authenticator authenticator) =>
            authenticator.OnError("No browser to open " + authenticator.AuthorizeUrl);
    }
}
