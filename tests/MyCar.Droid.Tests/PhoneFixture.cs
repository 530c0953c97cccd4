using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;
using Xunit.Sdk;

// The Android stand-in and the fleet service are process-wide: one phone at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: MyCar.Droid.Tests.RemovePhoneFolders]

namespace MyCar.Droid.Tests
{
	// When a test ends, the data folders of its phones are removed.
	sealed class RemovePhoneFoldersAttribute : BeforeAfterTestAttribute
	{
		public override void After(MethodInfo methodUnderTest)
		{
			foreach (var dir in TestPhone.Folders)
				if (Directory.Exists(dir)) Directory.Delete(dir, true);
			TestPhone.Folders.Clear();
		}
	}

	// One phone as a new process would run it: the app, the Android stand-in and the fleet service are loaded anew,
	// so no static state of an earlier phone is left over. Its data folder can be handed on to start it again.
	sealed class TestPhone
	{
		readonly object phone;
		readonly MethodInfo doCommand, screen;
		public readonly string DataDir;
		internal static readonly HashSet<string> Folders = new HashSet<string>();

		public TestPhone(string dataDir = null)
		{
			DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "mycar-droid-" + Guid.NewGuid().ToString("N"));
			Folders.Add(DataDir);
			var dir = AppContext.BaseDirectory;
			var context = new AssemblyLoadContext(null);
			context.Resolving += (c, name) => File.Exists(Path.Combine(dir, name.Name + ".dll")) ? c.LoadFromAssemblyPath(Path.Combine(dir, name.Name + ".dll")) : null;
			// loaded by path, or the default context shares the fleet service (it is on the test's own path) among phones
			context.LoadFromAssemblyPath(Path.Combine(dir, "Autolog.dll"));
			var app = context.LoadFromAssemblyPath(Path.Combine(dir, "MyCar.Droid.dll"));
			var type = context.LoadFromAssemblyPath(Path.Combine(dir, "Mono.Android.dll")).GetType("Android.Phone.Phone");
			phone = type.GetMethod("Start").Invoke(null, new object[] { app, DataDir });
			doCommand = type.GetMethod("Do");
			screen = type.GetMethod("Screen");
		}

		public string Do(string command) => (string)doCommand.Invoke(phone, new object[] { command });
		public string Screen() => (string)screen.Invoke(phone, null);

		// A phone logged in with the given account (the business one by default).
		public static TestPhone LoggedIn(string id = "transbud", string login = "jan.kowalski", string pass = "Trans#2024")
		{
			var phone = new TestPhone();
			phone.Do("type editId " + id);
			phone.Do("type editLogin " + login);
			phone.Do("type editPassword " + pass);
			phone.Do("tap btnLogin");
			return phone;
		}
	}
}
