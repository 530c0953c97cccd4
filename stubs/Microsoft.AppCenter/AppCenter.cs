// Stands in for Microsoft.AppCenter 1.x (with Analytics, Crashes, Push): nothing is sent; a tracked error goes to the log.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            Console.Error.WriteLine("[AppCenter] " + exception.GetType().Name + ": " + exception.Message);
        }
    }
}

namespace Microsoft.AppCenter.Push
{
    public class Push
    {
    }
}
