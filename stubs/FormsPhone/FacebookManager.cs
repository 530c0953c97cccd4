// Stands in for the Facebook sign-in of the Android head: a sheet on the phone's screen asks for the account's e-mail.
using System;
using MyCar.Helpers;
using MyCar.Models;
using Xamarin.Forms;

namespace FormsPhone
{
	class FacebookManager : IFacebookManager
	{
		readonly Phone phone;
		public FacebookManager(Phone phone) => this.phone = phone;

		/// <summary>
		/// Unlike Facebook's real sign-in, nothing goes over the network: the typed e-mail alone
		/// builds the user, while Cancel or a blank e-mail gives a null user and a message.
		/// </summary>
		public void Login(Action<FacebookUser, string> onLoginComplete)
		{
			var email = new Entry { StyleId = "facebookEmail", Placeholder = "E-mail", Keyboard = Keyboard.Email };
			var sheet = new ContentPage { Title = "Facebook" };
			Action<FacebookUser, string> close = (user, message) => { phone.Overlays.Remove(sheet); onLoginComplete(user, message); };
			sheet.Content = new StackLayout
			{
				Children =
				{
					new Label { Text = "Log in to Facebook" },
					email,
					new Button { StyleId = "facebookLogin", Text = "Log In", Command = new Command(() =>
					{
						if (string.IsNullOrWhiteSpace(email.Text)) close(null, "Facebook: no e-mail given");
						else close(new FacebookUser(((uint)email.Text.Trim().ToLowerInvariant().GetHashCode()).ToString(), "facebook:" + email.Text.Trim(), email.Text.Trim()), null);
					}) },
					new Button { StyleId = "facebookCancel", Text = "Cancel", Command = new Command(() => close(null, "Facebook: login cancelled")) },
				}
			};
			phone.Overlays.Add(sheet);
		}
	}
}
