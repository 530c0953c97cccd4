using System;
using MyCar.Models;

namespace MyCar.Helpers
{
    /// <summary>
    /// Facebook sign-in, supplied by the platform. The callback gets the user, or null and the
    /// reason it failed.
    /// </summary>
    public interface IFacebookManager
    {
        void Login(Action<FacebookUser, string> onLoginComplete);
    }
}
