// Plays the phone for 002 on the console: one command a line on standard input, the screen after each.
using System;
using System.IO;

namespace FormsPhone
{
	static class Program
	{
		static void Main(string[] args)
		{
			using var phone = Phone.Start(Environment.GetEnvironmentVariable("MYCAR_PHONE_DATA") ?? Path.Combine(Environment.CurrentDirectory, ".phone-data"));
			Console.Write(phone.Screen());
			for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
				Console.Write("> " + line + "\n" + phone.Do(line));
		}
	}
}
