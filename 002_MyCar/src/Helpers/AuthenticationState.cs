namespace MyCar.Helpers
{
    using Xamarin.Auth;
    
    /// <summary>
    /// Holds the current authentication state in memory.
    /// </summary>
    public class AuthenticationState
    {
        /// <summary>
        /// The singleton OAuth2Authenticator object that was most recently
        /// used to authenticate the user.
        /// </summary>
        public static OAuth2Authenticator Authenticator;
    }
}
