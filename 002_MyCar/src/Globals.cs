/*
 * Holds service URLs and two loose input checks that take any object and test it after converting
 * it to a string.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace MyCar
{
    public static class Globals
    {
        public static string BASE_URL = "http://newservice.example";
        public static string LOGO_URL = "http://newservice.example/logo/";
        public static string GOOGLE_USERINFO_URL = "https://www.googleapis.com/oauth2/v1/userinfo";

        public static  bool IsNumeric(object Expression)
        {
            // Variable to collect the Return value of the TryParse method.
            bool isNum;

            // Define variable to collect out parameter of the TryParse method. If the conversion fails, the out parameter is zero.
            double retNum;
 // NumberStyles.Any with invariant info accepts signs, a period decimal point, comma thousands
 // separators, exponents and surrounding whitespace, so "1,000.5" counts as numeric.
 System.Globalization.NumberStyles NumberStyle = System.Globalization.NumberStyles.Any;
System.Globalization.NumberFormatInfo Number1000 = System.Globalization.NumberFormatInfo.InvariantInfo;

            // The TryParse method converts a string in a specified style and culture-specific format to its double-precision floating point number equivalent.
            // The TryParse method does not generate an exception if the conversion fails. If the conversion passes, True is returned. If it does not, False is returned.
            isNum = Double.TryParse(Convert.ToString(Expression), NumberStyle, Number1000, out retNum);
            return isNum;
        }

        public static bool IsYear(object Expression)
        {
            DateTime checkDate;
            // Prefixes "1/1/" and parses with the current culture, so "2020" becomes "1/1/2020"
            // and passes.
            return DateTime.TryParse(string.Format("1/1/{0}", Convert.ToString(Expression)), out checkDate);

        }
    }
}
