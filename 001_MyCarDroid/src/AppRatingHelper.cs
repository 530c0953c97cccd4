using System;

namespace MyCar.Droid
{
    /// <summary>
    /// When the rating page may be offered: not before AskFirstTimeAfterTime has passed since the
    /// first check, not before MinLoginCount logins, and again only AskAgainAfterTime after the
    /// last answer.
    /// </summary>
    public static class AppRatingHelper
    {
        public static TimeSpan AskFirstTimeAfterTime = TimeSpan.FromDays(7);
        public static TimeSpan AskAgainAfterTime = TimeSpan.FromDays(90);
        public const int MinLoginCount = 5;
    }
}
