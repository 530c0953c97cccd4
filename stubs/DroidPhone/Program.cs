// Plays the phone for 001: the app's preferences and files go to $MYCAR_PHONE_DATA, or ./.phone-data.
using System;
using System.IO;

namespace DroidPhone
{
	static class Program
	{
		static void Main()
		{
			var data = Environment.GetEnvironmentVariable("MYCAR_PHONE_DATA") ?? Path.Combine(Environment.CurrentDirectory, ".phone-data");
			Android.Phone.Phone.Run(typeof(MyCar.Droid.MainActivity).Assembly, data, Console.In, Console.Out);
		}
	}
}
