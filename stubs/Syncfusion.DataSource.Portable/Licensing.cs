// Stands in for Syncfusion.Licensing: no key is valid here, so every Syncfusion control shows the licence notice once, and works on.
using System;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        static bool _noticeShown;

        public const string LicenseNotice = "This application was built using a trial version of Syncfusion Essential Studio. " +
            "Please include a valid license to permanently remove this license validation message.";

        // The stand-in has no licence to check a key against, so no key registers.
        public static void RegisterLicense(string licenseKey)
        {
        }

        // Called by each control as it is created.
        public static void ValidateLicense()
        {
            if (_noticeShown) return;
            _noticeShown = true;
            Console.Error.WriteLine(LicenseNotice);
        }
    }
}
