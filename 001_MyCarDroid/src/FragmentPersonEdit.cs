/*
 * Android fragment that adds, edits or deletes a person and can grant, change or revoke that
 * person's app user account. Saving runs as a chain of async cache calls. SaveClick sends the
 * person if a name or phone field changed. ModPersonComplete then uploads the photo through
 * AddPhoto when needed, and the chain ends in CheckUser, which adds, modifies or deletes the user
 * account before navigating back. Each callback switches to the UI thread, hides the busy
 * indicator and offers a retry of its step on timeout or error. OnCreateView must run before
 * OnResume and the callbacks, because it creates Person when none was passed and wires every view
 * the other methods use.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AppsLibrary;
using AppsLibrary.Cache;
using Autolog.Requests;
using DataObjects;
using Java.IO;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TTools.Transmisja;

namespace MyCar.Droid
{
	/// <summary>
	/// Holds the edited Person, its optional account (PUser) and the pending photo. The constructor
	/// used decides whether OnCreateView opens in add or edit mode.
	/// </summary>
	public class FragmentPersonEdit : BaseFragment
	{
		public override string Name { get; set; } = "Edycja danych osoby";
		/// <summary>
		/// Set to AddPerson for new people and switched to ModPerson once the add succeeds, so a
		/// later save modifies the record instead of adding it twice.
		/// </summary>
		private ActionType Action;
		/// <summary>
		/// Index i matches row i of ListviewPrivilages. Built in OnCreateView from every
		/// EPermissions value except zero.
		/// </summary>
		private List<EPermissions> AllPermissions;
		private ImageView Avatar;
		private TextView BtnSave, BtnCancel;
		TextView CbPrivilages;
		View DeleteAvatar;
		View BtnChangePassword;
		Dialog dialog;
		EditText EditLogin, EditPassword, EditName, EditLName, EditPhone;
		PrivilagesListView ListviewPrivilages;
		Person Person;
		/// <summary>
		/// Null means no photo, either never chosen or deleted by the user.
		/// </summary>
		Bitmap Photo;
		/// <summary>
		/// True when AddPhoto must run during the save chain to upload or clear the photo.
		/// </summary>
		bool PhotoChanged;
		/// <summary>
		/// Backing field of IsChecked. GetUserComplete writes it directly to change the flag
		/// without touching the label or layout.
		/// </summary>
		bool Privilages;
		LinearLayout PrivilagesLayout;
		User PUser;
		/// <summary>
		/// Copied into the person sent by SaveClick, and into Person after a successful add.
		/// </summary>
		long RFID;
		/// <summary>
		/// Kept as a field so a retry of ChangePassword resends the same login and passwords.
		/// </summary>
		PasswordChangeRequest Req = new PasswordChangeRequest();

		public FragmentPersonEdit() { }

		public FragmentPersonEdit(Person person)
		{
			Person = person;
			RFID = person.RFID;
		}

		/// <summary>
		/// Person stays null here, so OnCreateView builds a new Person in add mode and the RFID is
		/// applied on save.
		/// </summary>
		public FragmentPersonEdit(long rfid)
		{
			RFID = rfid;
		}

		/// <summary>
		/// The setter relabels the access toggle and shows or hides the permission list. It needs
		/// the views created in OnCreateView.
		/// </summary>
		public bool IsChecked
		{
			get
			{
				return Privilages;
			}
			set
			{
				Privilages = value;
				CbPrivilages.Text = (IsChecked ? "Odbierz " : "Udostępnij ") + "tej osobie dostęp do aplikacji";
				PrivilagesLayout.Visibility = IsChecked ? ViewStates.Visible : ViewStates.Gone;
			}
		}

		/// <summary>
		/// Encodes Photo as a quality-100 JPEG, or sends null to clear the server photo. It needs
		/// Person.IdPerson, so it only runs after the person exists on the server.
		/// </summary>
		void AddPhoto()
		{
			(Activity as MainActivity).ShowIndicator();

			var request = new SetPersonPhotoRequest();
			if (Photo == null)
			{
				request.Photo = null;
			}
			else
			{
				using (MemoryStream ms = new MemoryStream())
				{
					Photo.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);
					request.Photo = ms.ToArray();
				}
			}

			// The checksum is computed over whatever Photo holds, including null.
			request.PhotoSC = Tools.CalcSC(request.Photo);
			request.IdPerson = Person.IdPerson;
			CacheMgr.AddPersonsPhotoAsync(request, AddPhotoComplete);
		}

		/// <summary>
		/// On success it records whether a photo now exists and goes on to the account step in
		/// CheckUser.
		/// </summary>
		void AddPhotoComplete(AppsLibrary.Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				(Activity as MainActivity).HideIndicator();

				var cr = request as CacheRequest;

				if (request.RequestResult == ReqResult.Error_Timeout)
				{
					MainActivity.Log("Timeout");
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), AddPhoto);
					return;
				}

				if (request.ResultCode == ResultCodes.Success)
				{
					Person.HavePhoto = Photo != null;
					CheckUser();
				}
				else
				{
					MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), AddPhoto);
				}
			});
		}

		/// <summary>
		/// Rejects an empty login or password, or a password shorter than 4 characters; for
		/// example, "abc" is refused before any request is sent.
		/// </summary>
		void AddUser()
		{
			if (EditLogin.Text == "" || EditPassword.Text == "")
			{
				MessageCenter.ShowMessage(Activity, "Podaj login oraz hasło");
				return;
			}

			if (EditPassword.Text.Length < 4)
			{
				MessageCenter.ShowMessage(Activity, "Hasło musi mieć conajmniej 4 znaki");
				return;
			}

			var request = new AddUserRequest();
			request.IdWorker = Person.IdPerson;
			request.Login = EditLogin.Text;
			request.Password = EditPassword.Text;
			// Bitmask built from the currently ticked permission rows.
			request.Privilages = GetSelectedPrivilages();
			CacheMgr.AddUserAsync(request, AddUserComplete);
			(Activity as MainActivity).ShowIndicator();
		}

		/// <summary>
		/// A retry calls AddUser again, which re-reads and re-validates the fields.
		/// </summary>
		void AddUserComplete(AppsLibrary.Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				(Activity as MainActivity).HideIndicator();

				var cr = request as CacheRequest;

				if (request.RequestResult == ReqResult.Error_Timeout)
				{
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), AddUser);
					return;
				}

				if (cr.ResultCode == ResultCodes.Success)
				{
					Activity.OnBackPressed();
				}
				else
				{
					MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), AddUser);
				}
			});
		}

		/// <summary>
		/// The item order fixes args.Which: 0 opens the camera and 1 opens the gallery.
		/// </summary>
		void Avatar_Click(object sender, EventArgs e)
		{
			AlertDialog.Builder dialog = new AlertDialog.Builder(Activity);
			string[] items = new string[2] { GetString(Resource.String.Take_a_picture), GetString(Resource.String.Get_picture_from_gallery) };
			dialog.SetItems(items, (object s, DialogClickEventArgs args) =>
			{
				switch (args.Which)
				{
					case 0:
						TakeAPicture();
						break;
					case 1:
						GetPictureFromGallery();
						break;
				}
			});
			dialog.Create();
			dialog.Show();
		}

		void BtnDeletePhoto_TouchUpInside(object sender, EventArgs e)
		{
			Photo = null;
			PhotoChanged = true;
			Avatar.SetImageBitmap(Photo);
			DeleteAvatar.Visibility = ViewStates.Visible;
		}

		/// <summary>
		/// In add mode it only leaves the screen. In edit mode it deletes the person, but refuses
		/// while an account is loaded, so access must be revoked first. The result goes to
		/// ModPersonComplete, which recognises the delete by its RequestType.
		/// </summary>
		void CancelClick()
		{
			if (Action == ActionType.AddPerson)
				Activity.OnBackPressed();
			else
			{
				if (PUser != null)
				{
					MessageCenter.ShowMessage(Activity, "Aby usunąć osobę muszisz najpierw odebrać jej dostęp do aplikacji.");
					return;
				}
				(Activity as MainActivity).ShowIndicator();
				CacheMgr.DeldPersonsAsync(Person.IdPerson, ModPersonComplete);
			}
		}

		/// <summary>
		/// Sends Req, which the change-password dialog has already filled.
		/// </summary>
		void ChangePassword()
		{
			(Activity as MainActivity).ShowIndicator();
			CacheMgr.PasswordChangeAsync(Req, ChangePasswordComplete);
		}

		/// <summary>
		/// On success it closes the dialog stored by ShowChangePassDialog.
		/// </summary>
		void ChangePasswordComplete(Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				(Activity as MainActivity).HideIndicator();
				var cr = request as CacheRequest;

				if (request.RequestResult == ReqResult.Error_Timeout)
				{
					MainActivity.Log("Timeout");
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), ChangePassword);
				}
				else if (request.ResultCode == ResultCodes.Success)
				{
					MessageCenter.ShowMessage(Activity, "Hasło pomyślnie zmienione");
					dialog.Dismiss();
				}
				else
				{
					MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), ChangePassword);
				}
				(Activity as MainActivity).HideIndicator();
			});
		}

		/// <summary>
		/// Last step of the save chain. With access on, it modifies an existing account if the
		/// permissions differ, goes back if they match, and creates an account if none exists. With
		/// access off, it deletes an existing account, or simply goes back if there is none.
		/// </summary>
		void CheckUser()
		{
			if (IsChecked)
			{
				if (PUser != null)
				{
					if (PUser.Permissions != GetSelectedPrivilages())
						ModUser();
					else
						Activity.OnBackPressed();
				}
				else
					AddUser();
			}
			else
			{
				if (PUser != null)
					DelUser();
				else
					Activity.OnBackPressed();
			}
		}

		/// <summary>
		/// Makes sure the public Pictures subfolder that TakeAPicture writes into exists. Mkdirs
		/// runs only when the folder is missing.
		/// </summary>
		void CreateDirectoryForPictures()
		{
			App._dir = new Java.IO.File(
				Android.OS.Environment.GetExternalStoragePublicDirectory(
					Android.OS.Environment.DirectoryPictures), "CameraAppDemo");
			if (!App._dir.Exists())
			{
				App._dir.Mkdirs();
			}
		}

		/// <summary>
		/// Uses Person.IdUser, which GetUserComplete sets. Also reached from the confirmation shown
		/// when the access toggle is switched off.
		/// </summary>
		void DelUser()
		{
			var request = new DelUserRequest();
			request.IdUser = Person.IdUser;
			request.IdPerson = Person.IdPerson;
			CacheMgr.DelUserAsync(request, DelUserComplete);
			(Activity as MainActivity).ShowIndicator();
		}

		void DelUserComplete(AppsLibrary.Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				(Activity as MainActivity).HideIndicator();

				var cr = request as CacheRequest;

				if (request.RequestResult == ReqResult.Error_Timeout)
				{
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), DelUser);
					return;
				}

				if (cr.ResultCode == ResultCodes.Success)
				{
					Activity.OnBackPressed();
				}
				else
				{
					MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), DelUser);
				}
			});
		}

		private string GetPathToImage(Android.Net.Uri uri)
		{
			string path = null;

			return path;
		}

		/// <summary>
		/// Jeżeli trzeba obrócić zdjecie to zwraca obrócony bitmap
		/// </summary>
		private Bitmap imageOreintationValidator(Bitmap bitmap, string path)
		{
			try
			{
				ExifInterface ei = new ExifInterface(path);
				int orientation = ei.GetAttributeInt(ExifInterface.TagOrientation, 1);

				switch (orientation)
				{
					case 6:
						bitmap = rotateImage(bitmap, 90);
						break;
					case 3:
						bitmap = rotateImage(bitmap, 180);
						break;
					case 8:
						bitmap = rotateImage(bitmap, 270);
						break;
				}
			}
			catch (Java.IO.IOException e)
			{
				e.PrintStackTrace();
			}

			return bitmap;
		}

		/// <summary>
		/// Request code 1 routes the picked image to the gallery branch of OnActivityResult.
		/// </summary>
		private void GetPictureFromGallery()
		{
			Intent intent = new Intent();
			intent.SetType("image/*");
			intent.SetAction(Intent.ActionGetContent);
			StartActivityForResult(Intent.CreateChooser(intent, "Select Picture"), 1);
		}

		/// <summary>
		/// ORs the flags of the ticked rows. For example, ticking rows 0 and 2 gives
		/// AllPermissions[0] | AllPermissions[2], and ticking none gives 0. This relies on the row
		/// order matching AllPermissions.
		/// </summary>
		EPermissions GetSelectedPrivilages()
		{
			EPermissions permissions = 0;
			for (int i = 0; i < ListviewPrivilages.Count; i++)
			{
				if (ListviewPrivilages.CheckedItemPositions.Get(i))
				{
					permissions |= AllPermissions[i];
				}
			}
			return permissions;
		}

		/// <summary>
		/// Called from OnResume only for an existing person whose account has not been loaded yet.
		/// </summary>
		void GetUser()
		{
			var request = new GetUserRequest();
			request.IdPerson = Person.IdPerson;
			CacheMgr.GetUserAsync(request, GetUserComplete);
			(Activity as MainActivity).ShowIndicator();
		}

		/// <summary>
		/// Three outcomes. If there is no account, the access toggle and password field are shown
		/// and IdUser is set to -1. On success with either of two listed logins, the toggle is
		/// hidden and access stays off. Any other account is stored in PUser: the toggle is ticked,
		/// the login is locked, the password field is replaced by the change-password button, and
		/// its permission rows are ticked.
		/// </summary>
		void GetUserComplete(AppsLibrary.Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				(Activity as MainActivity).HideIndicator();

				var cr = request as CacheRequest;

				if (request.RequestResult == ReqResult.Error_Timeout)
				{
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), GetUser);
					return;
				}

				if (cr.ResultCode == ResultCodes.Error_UserNotExists)
				{
					CbPrivilages.Visibility = ViewStates.Visible;
					EditPassword.Visibility = ViewStates.Visible;
					BtnChangePassword.Visibility = ViewStates.Gone;
					Person.IdUser = -1;
				}
				else if (cr.ResultCode == ResultCodes.Success)
				{
					var result = cr.RequestReply as GetUserReply;
					// For these two logins PUser stays null, so CheckUser never modifies or
					// deletes their account from this screen.
					if (result.User.Login == "autologadmin" || result.User.Login == "serwisadmin")
					{
						CbPrivilages.Visibility = ViewStates.Gone;
						Privilages = false;
					}
					else
					{
						CbPrivilages.Visibility = ViewStates.Visible;
						PUser = result.User;
						Person.IdUser = PUser.IdUser;
						IsChecked = true;
						EditLogin.Enabled = false;
						EditPassword.Visibility = ViewStates.Gone;
						BtnChangePassword.Visibility = ViewStates.Visible;
						// An empty password clears the field, because the existing password is
						// never shown.
						SetUserPermissions(PUser.Permissions, PUser.Login, "");
					}
				}
				else
				{
					MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), GetUser);
				}
			});
		}

		bool IsThereAnAppToTakePictures()
		{
			Intent intent = new Intent(MediaStore.ActionImageCapture);
			var availableActivities = Activity.PackageManager.QueryIntentActivities(intent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly);
			return availableActivities != null && availableActivities.Count > 0;
		}

		/// <summary>
		/// Shared callback for adding, modifying and deleting a person, told apart by
		/// cr.RequestType. A failed delete retries CancelClick, and any other failure retries
		/// SaveClick.
		/// </summary>
		void ModPersonComplete(AppsLibrary.Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				(Activity as MainActivity).HideIndicator();
				var cr = request as CacheRequest;

				if (request.RequestResult == ReqResult.Error_Timeout)
				{
					MainActivity.Log("Timeout");
					if (cr.RequestType == CacheRequest.CacheRequestType.DelPerson)
						MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), CancelClick);
					else
						MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), SaveClick);
				}
				else if (request.ResultCode == ResultCodes.Success)
				{
					if (cr.RequestType == CacheRequest.CacheRequestType.DelPerson)
					{
						(Activity as MainActivity).ReplaceFragment(new FragmentPersonList(), false, true);
					}
					else if (cr.RequestType == CacheRequest.CacheRequestType.AddPersons)
					{
						// The reply carries the new id. The edits are copied into Person here
						// because SaveClick sent a clone. The switch to ModPerson makes a retried
						// save modify instead of adding again.
						Person.IdPerson = (int)cr.RequestReply;
						Person.Name = EditName.Text;
						Person.LastName = EditLName.Text;
						Person.MobilePhone = EditPhone.Text;
						Person.RFID = RFID;
						Action = ActionType.ModPerson;
						BtnSave.SetText(Resource.String.button_save);
						BtnCancel.SetText(Resource.String.button_cancel);
						// A new person has no stored photo, so any chosen Photo is uploaded
						// whatever PhotoChanged says.
						if (Photo != null)
							AddPhoto();
						else
							CheckUser();
					}
					else
					{
						// After a modify, the photo is uploaded only if the user changed or
						// deleted it.
						Person.Name = EditName.Text;
						Person.LastName = EditLName.Text;
						Person.MobilePhone = EditPhone.Text;
						if (PhotoChanged)
							AddPhoto();
						else
							CheckUser();
					}
				}
				else
				{
					if (cr.RequestType == CacheRequest.CacheRequestType.DelPerson)
						MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), CancelClick);
					else
						MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), SaveClick);
				}
			});
		}

		/// <summary>
		/// Updates only the permissions of the existing account identified by Person.IdUser.
		/// </summary>
		void ModUser()
		{
			var request = new ModUserRequest();
			request.IdUser = Person.IdUser;
			request.Password = "";
			request.Privilages = GetSelectedPrivilages();
			CacheMgr.ModUserAsync(request, ModUserComplete);
			(Activity as MainActivity).ShowIndicator();
		}

		void ModUserComplete(AppsLibrary.Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				(Activity as MainActivity).HideIndicator();
				var cr = request as CacheRequest;

				if (request.RequestResult == ReqResult.Error_Timeout)
				{
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), ModUser);
					return;
				}

				if (cr.ResultCode == ResultCodes.Success)
				{
					// Reloads Person from the cache so later screens see the updated record.
					Person = CacheMgr.GetPerson(Person.IdPerson);
					Activity.OnBackPressed();
				}
				else
				{
					MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), ModUser);
				}
			});
		}

		/// <summary>
		/// Request code 1 is a gallery pick and 0 is a camera shot written to App._file. Both
		/// branches set PhotoChanged so the save chain uploads the result.
		/// </summary>
		public override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			if (resultCode == Result.Ok &&
				requestCode == 1)
			{
				// Loads the picked image at full size, then has BitmapHelpers crop it to 400.
				// Photo keeps its previous value if cropping returns null.
				var myBmp = Android.Provider.MediaStore.Images.Media.GetBitmap(Activity.ContentResolver, data.Data);

				var bitmap = BitmapHelpers.GetCroppedBitmap(myBmp, null, 400, false);
				if (bitmap != null)
				{
					Avatar.SetImageBitmap(bitmap);
					Photo = bitmap;
				}
				PhotoChanged = true;
				DeleteAvatar.Visibility = ViewStates.Visible;
				return;
			}

			if (resultCode == Result.Ok &&
				requestCode == 0)
			{
				// Make it available in the gallery
				Intent mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
				// The camera saved into App._file, and the broadcast asks the media scanner to
				// index that file.
				Android.Net.Uri contentUri = Android.Net.Uri.FromFile(App._file);



				mediaScanIntent.SetData(contentUri);
				Activity.SendBroadcast(mediaScanIntent);

				// Display in ImageView. We will resize the bitmap to fit the display.
				// Loading the full sized image will consume to much memory
				// and cause the application to crash.

				int height = Resources.DisplayMetrics.HeightPixels;
				int width = Avatar.Height;

				// Decodes the file downscaled to 200x200, then corrects the rotation using the
				// same file's EXIF data. The result can be null.
				App.bitmap = imageOreintationValidator(BitmapHelpers.LoadAndResizeBitmap(App._file.Path, 200, 200), App._file.Path);

				DeleteAvatar.Visibility = App.bitmap != null ? ViewStates.Visible : ViewStates.Invisible;
				if (App.bitmap != null)
				{
					Avatar.SetImageBitmap(App.bitmap);
					Photo = App.bitmap;
					// Clears the static field after handing the bitmap to Photo, so the static
					// field no longer holds it.
					App.bitmap = null;
				}

				PhotoChanged = true;
				DeleteAvatar.Visibility = ViewStates.Visible;
				GC.Collect();
			}
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		/// <summary>
		/// Rotates the whole bitmap about its origin with filtering. Returns null if memory runs
		/// out, which callers must allow for.
		/// </summary>
		private Bitmap rotateImage(Bitmap source, float angle)
		{
			Bitmap retVal = null;
			Matrix matrix = new Matrix();
			matrix.PostRotate(angle);

			try
			{
				retVal = Bitmap.CreateBitmap(source, 0, 0, source.Width, source.Height, matrix, true);
			}
			catch (Java.Lang.OutOfMemoryError e)
			{
				e.PrintStackTrace();
			}
			return retVal;
		}

		/// <summary>
		/// If the name, last name or phone differs from Person, it sends an edited clone, and
		/// Person is updated only after the server succeeds in ModPersonComplete. Otherwise it
		/// skips straight to the photo upload, or to CheckUser if the photo is unchanged.
		/// </summary>
		void SaveClick()
		{
			if (Person.Name != EditName.Text ||
				Person.LastName != EditLName.Text ||
				Person.MobilePhone != EditPhone.Text)
			{
				var person = Person.Clone();
				person.Name = EditName.Text;
				person.LastName = EditLName.Text;
				person.MobilePhone = EditPhone.Text;
				person.RFID = RFID;

				(Activity as MainActivity).ShowIndicator();

				if (Action == ActionType.AddPerson)
					CacheMgr.AddPersonsAsync(person, ModPersonComplete);
				else
					CacheMgr.ModPersonsAsync(person, ModPersonComplete);
			}
			else
			{
				if (PhotoChanged)
					AddPhoto();
				else
					CheckUser();
			}
		}

		/// <summary>
		/// Only ticks the rows whose flag is present in the mask and never unticks any. It then
		/// fills the login and password fields.
		/// </summary>
		void SetUserPermissions(EPermissions privilages, string login, string password)
		{
			for (int i = 0; i < AllPermissions.Count; i++)
			{
				if (privilages.HasFlag(AllPermissions[i]))
				{
					ListviewPrivilages.SetItemChecked(i, true);
				}
			}
			EditLogin.Text = login;
			EditPassword.Text = password;
		}

		/// <summary>
		/// The dialog is kept in a field so ChangePasswordComplete can dismiss it. It uses
		/// PUser.Login, and the button that opens it is shown only after GetUserComplete has loaded
		/// an account. Touching outside the dialog does not close it.
		/// </summary>
		void ShowChangePassDialog()
		{
			dialog = new Dialog(Activity);
			dialog.SetContentView(Resource.Layout.DialogChangePass);
			dialog.SetTitle("Zmiana hasła");
			dialog.SetCanceledOnTouchOutside(false);
			Button btnSave = (Button)dialog.FindViewById(Resource.Id.buttonSave);
			Button btnCancel = (Button)dialog.FindViewById(Resource.Id.buttonCancel);

			EditText oldPass = (EditText)dialog.FindViewById(Resource.Id.old_pass_field);
			EditText newPass = (EditText)dialog.FindViewById(Resource.Id.new_pass_field);



			btnSave.Click += (sender, e) =>
			{
				if (!oldPass.Text.Equals("") && !newPass.Text.Equals(""))
				{
					Req.OldPsswd = oldPass.Text;
					Req.NewPsswd = newPass.Text;
					Req.Login = PUser.Login;
					ChangePassword();
				}
				else
				{
					MessageCenter.ShowMessage(Activity, Activity.GetString(Resource.String.dialog_failed_credentials));
				}
			};

			btnCancel.Click += (sender, e) =>
			{
				dialog.Dismiss();
			};

			dialog.Show();
		}

		/// <summary>
		/// Each shot gets a unique file name from a new Guid inside App._dir. The file is kept in
		/// the static App so OnActivityResult can read it under request code 0.
		/// </summary>
		void TakeAPicture()
		{
			Intent intent = new Intent(MediaStore.ActionImageCapture);

			App._file = new Java.IO.File(App._dir, String.Format("myPhoto_{0}.jpg", Guid.NewGuid()));

			intent.PutExtra(MediaStore.ExtraOutput, Android.Net.Uri.FromFile(App._file));
			StartActivityForResult(intent, 0);
		}

		/// <summary>
		/// Inflates and wires the views, builds the permission list, then picks the mode. With no
		/// Person, a new one is owned by the logged user's org unit and the screen is in add mode.
		/// A Person with no id but an RFID above zero is also added. Any other Person is edited,
		/// with its photo shown.
		/// </summary>
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.PersonEdit, container, false);

			HeaderView header = (HeaderView)view.FindViewById(Resource.Id.header);

			EditLogin = view.FindViewById<EditText>(Resource.Id.editLogin);

			view.FindViewById(Resource.Id.BtnChangePassword).Click += (sender, e) =>
			{
				ShowChangePassDialog();
			};
			EditPassword = view.FindViewById<EditText>(Resource.Id.editPassword);
			BtnChangePassword = view.FindViewById(Resource.Id.BtnChangePassword);

			CbPrivilages = view.FindViewById<TextView>(Resource.Id.checkBox_privilages);
			CbPrivilages.Click += (sender, e) =>
			{
				if (IsChecked && PUser != null)
					MessageCenter.ShowConfirmationMessage(Activity, "Czy na pewno chesz odebrać temu użytkownikowi dostęp do aplikacji?", DelUser);
				else
					IsChecked = !IsChecked;
			};

			PrivilagesLayout = view.FindViewById<LinearLayout>(Resource.Id.privilagesLayout);

			ListviewPrivilages = new PrivilagesListView(Activity);
			ListviewPrivilages.ChoiceMode = ChoiceMode.Multiple;
			PrivilagesLayout.AddView(ListviewPrivilages);

			// The labels are translated one to one, so row i of the adapter still matches
			// AllPermissions[i].
			AllPermissions = Enum.GetValues(typeof(EPermissions)).Cast<EPermissions>().ToList();
			// The zero value gets no row and so can never be ticked.
			AllPermissions.Remove(0);
			var values = AllPermissions.Select(s => s.ToString()).ToList();
			for (int i = 0; i < values.Count; i++)
			{
				values[i] = values[i].Translate(Activity);
			}
			ArrayAdapter<string> listViewAdapter = new ArrayAdapter<string>(Activity, Resource.Layout.PrivilageListItem, Resource.Id.privilageText, values.ToArray());
			ListviewPrivilages.Adapter = listViewAdapter;


			EditName = view.FindViewById<EditText>(Resource.Id.editTextName);
			EditLName = view.FindViewById<EditText>(Resource.Id.editTextLName);
			EditPhone = view.FindViewById<EditText>(Resource.Id.editTextPhone);


			CreateDirectoryForPictures();

			Avatar = view.FindViewById<ImageView>(Resource.Id.profileImage);
			Avatar.Click += Avatar_Click;

			DeleteAvatar = view.FindViewById(Resource.Id.frameDeleteAvatar);
			DeleteAvatar.Click += (sender, e) =>
			{
				MessageCenter.ShowConfirmationMessage(Activity, "Czy na pewno chesz usunąć zdjecie?", () =>
				{
					Photo = null;
					Avatar.SetImageBitmap(null);
					// PhotoChanged is set only for an existing person, since a new one has no
					// stored photo to clear.
					if (Person.IdPerson > 0)
						PhotoChanged = true;
					DeleteAvatar.Visibility = ViewStates.Invisible;
				});
			};

			BtnSave = view.FindViewById<TextView>(Resource.Id.buttonSave);
			BtnCancel = view.FindViewById<TextView>(Resource.Id.buttonCancel);

			BtnSave.Click += (sender, e) =>
			{
				SaveClick();
			};

			BtnCancel.Click += (sender, e) =>
			{
				// An existing person is deleted only after confirmation, while a new one just
				// leaves the screen.
				if (Person.IdPerson > 0)
					MessageCenter.ShowConfirmationMessage(Activity, "Czy na pewno chesz usunąć osobę?", () => { CancelClick(); });
				else
					CancelClick();
			};


			if (Person == null)
			{
				Person = new Person();
				Person.IdOwner = CacheMgr.GetIdOrgUnitLoggedUser();
				header.SetText(Resource.String.person_headline_add);
				BtnSave.SetText(Resource.String.button_add);
				BtnCancel.SetText(Resource.String.button_delete);
				Action = ActionType.AddPerson;
				DeleteAvatar.Visibility = ViewStates.Invisible;
			}
			else
			{
				if (Person.IdPerson <= 0 && Person.RFID > 0)
				{
					Person.IdOwner = CacheMgr.GetIdOrgUnitLoggedUser();
					DeleteAvatar.Visibility = ViewStates.Invisible;
					header.SetText(Resource.String.person_headline_add);
					BtnSave.SetText(Resource.String.button_add);
					BtnCancel.SetText(Resource.String.button_delete);
					Action = ActionType.AddPerson;
				}
				else
				{
					EditName.Text = Person.Name;
					EditLName.Text = Person.LastName;
					EditPhone.Text = Person.MobilePhone;
					Avatar.SetImageBitmap(Person.GetPhoto(Activity));
					DeleteAvatar.Visibility = Person.HavePhoto ? ViewStates.Visible : ViewStates.Invisible;
					Action = ActionType.ModPerson;
				}
			}

			// Runs in every mode and overwrites the fields with Person's current values.
			EditName.Text = Person.Name;
			EditLName.Text = Person.LastName;
			EditPhone.Text = Person.MobilePhone;




			return view;
		}

		/// <summary>
		/// The access toggle is hidden and access turned off when editing yourself, when the logged
		/// user lacks paCreatingUsers, or when IsProVersion is set. An existing person without a
		/// loaded account triggers GetUser. A new person shows the toggle but not the
		/// change-password button.
		/// </summary>
		public override void OnResume()
		{
			base.OnResume();

			if (CacheMgr.IdLoggedUser == Person.IdPerson || !CacheMgr.UserPermissions.HasFlag(EPermissions.paCreatingUsers) || CacheMgr.IsProVersion)
			{
				CbPrivilages.Visibility = ViewStates.Gone;
				IsChecked = false;
			}
			else if (Person.IdPerson > 0)
			{
				if (PUser == null)
					GetUser();
			}
			else
			{
				CbPrivilages.Visibility = ViewStates.Visible;
				BtnChangePassword.Visibility = ViewStates.Gone;
			}
		}
		public enum ActionType
		{
			AddPerson,
			ModPerson
		}

		/// <summary>
		/// Its OnMeasure asks for as much height as its content needs.
		/// </summary>
		public class PrivilagesListView : ListView
		{
			public PrivilagesListView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
			{
			}

			public PrivilagesListView(Context context) : base(context)
			{
			}

			public PrivilagesListView(Context context, Android.Util.IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
			{
			}

			protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
			{
				// MeasureSpec keeps the mode in the top two bits, so the largest size that fits is
				// int.MaxValue >> 2. With AtMost, every row is measured and laid out in full.
				int expandSpec = MeasureSpec.MakeMeasureSpec(int.MaxValue >> 2, MeasureSpecMode.AtMost);
				base.OnMeasure(widthMeasureSpec, expandSpec);
			}
		}
		/// <summary>
		/// Static holder shared by TakeAPicture, CreateDirectoryForPictures and OnActivityResult
		/// across calls and fragment instances.
		/// </summary>
		public static class App
		{
			public static Java.IO.File _dir;
			public static Java.IO.File _file;
			public static Bitmap bitmap;
		}
	}
}
