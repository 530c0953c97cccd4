// Plays the Android head of 002: points the app at the API stand-in and the phone's data folder, then starts App.
using System;
using System.IO;
using System.Reflection;
using MyCar;
using MyCar.Helpers;
using Plugin.Connectivity;
using Prism;
using Prism.Ioc;

namespace FormsPhone
{
	public partial class Phone
	{
		void Launch(string dataDir, string address)
		{
			Globals.BASE_URL = address.TrimEnd('/');
			Globals.LOGO_URL = address + "logo/";
			Globals.GOOGLE_USERINFO_URL = address + "oauth2/v1/userinfo";
			// A start is a new process on a phone: what the app keeps in statics is read anew from the phone's data folder.
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataDir);
			Settings.FilePath = Path.Combine(dataDir, "MyCar.settings.json");
			typeof(Settings).GetField("values", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			typeof(App).GetField("database", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			typeof(ApplicationData).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			typeof(ConnectivityImplementation).GetField("ConnectivityChanged", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(CrossConnectivity.Current, null);
			OnUi(() => new App(new Initializer(this)));
		}

		class Initializer : IPlatformInitializer
		{
			readonly Phone phone;
			public Initializer(Phone phone) => this.phone = phone;
			public void RegisterTypes(IContainerRegistry containerRegistry) => containerRegistry.RegisterInstance<IFacebookManager>(new FacebookManager(phone));
		}
	}
}
