/*
 * Runs the Android login screen. It takes a company id, login and password, picks the dispatcher
 * and web API endpoints, and starts an asynchronous login through CacheMgr. The outcome goes back
 * to the calling activity through SetResult and Finish. If the cache is not yet initialized,
 * OnCreate first sets up logs, then analytics, then the cache; this class supplies the cache's
 * image callbacks and its preference-backed parameter store. Saved credentials fill in the form
 * and start a login automatically unless the static AfterRelogin flag is set. LoginComplete runs
 * on the UI thread and handles retry, progress, success with an optional update prompt, an
 * outdated API and other errors.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Autolog.Requests;
using AppsLibrary;
using AppsLibrary.Cache;
using AppsLibrary.Communication;
using AppsLibrary.Communication.MyCarWebService;
using AppsLibrary.Communication.MyCarWebService.RequestObjects;
using AppsLibrary.Resourses;
using MyCar.Droid.Firebase;
using TTools;
using TTools.Log;
using TTools.Measurement.MyCarMeasurement;
using Application = Android.App.Application;
using Bitmap = Android.Graphics.Bitmap;
using Canvas = Android.Graphics.Canvas;
using Uri = Android.Net.Uri;
using Android.Preferences;
using Java.Util;

namespace MyCar.Droid
{
	/// <summary>
	/// Portrait orientation is set here and set again in OnCreate through RequestedOrientation.
	/// </summary>
	[Activity(Label = "MyCar.Droid", Icon = "@drawable/ic_mycar_2", ScreenOrientation = ScreenOrientation.Portrait)]
	public class LoginActivity : BaseActivity, View.IOnClickListener
	{
		/// <summary>
		/// Counts successful logins. SaveLogin increments it, and it is public so other classes can
		/// read the same key.
		/// </summary>
		public const string LoginCountPreferenceKey = "LoginCount";
		/// <summary>
		/// Key for a per-installation GUID that InitializeAnalytics creates once and reuses on
		/// every later start.
		/// </summary>
		const string AppCIDPreferenceKey = "AppCID";

		/// <summary>
		/// Values saved from the long-press address dialog. An empty value means Login falls back
		/// to its built-in defaults.
		/// </summary>
		const string DispatcherUrlPreferenceKey = "dispatcherURL";
		const string WebapiUrlPreferenceKey = "webapiURL";

		/// <summary>
		/// Static so the static log helpers can use it without an instance. It is assigned only in
		/// InitializeLogs.
		/// </summary>
		static string DirectoryPath;

		/// <summary>
		/// Id of the second log channel. The fatal delegate log and the separate fatal file log are
		/// both registered under it.
		/// </summary>
		public const int FatalLogId = 1;

		/// <summary>
		/// True when all three credentials are stored and AfterRelogin is not set. It selects the
		/// progress layout and makes OnCreate call Login.
		/// </summary>
		bool AutoLogin;
		View BtnLogin;
		EditText EditId;
		EditText EditLogin;
		EditText EditPassword;
		ImageView IDImage;
		View Indicator;
		TextView IndicatorDesc;
		/// <summary>
		/// Static, so it outlives this activity instance. CancelAutologin sets it so the next
		/// OnCreate shows the plain form instead of logging in again; a successful login clears it.
		/// </summary>
		public static bool AfterRelogin;

		string _AppVersion;

		/// <summary>
		/// The registration result comes back through OnActivityResult.
		/// </summary>
		void BtnRegisterClick()
		{
			var intent = new Intent(this, typeof(RegistarationActivity));
			StartActivityForResult(intent, RegistarationActivity.REGISTARATION_RESULT);
		}

		/// <summary>
		/// Passed as the cancel action of the try-again message. It acts only during autologin: it
		/// returns FirstUser to the caller and blocks the next autologin. During a manual login it
		/// does nothing and the form stays open.
		/// </summary>
		void CancelAutologin()
		{
            if (!AutoLogin)
				return;

            AfterRelogin = true;
            var intent = new Intent();
            SetResult(Result.FirstUser, intent);
			Finish();
		}

        /// <summary>
        /// CreateImageD callback for the cache. It decodes raw bytes and crops avatar thumbnails to
        /// AvatarSize. It returns false with size 0 when decoding gives no bitmap.
        /// </summary>
        bool CreateImage(byte[] data, CacheImages.EImageType type, out object image, out int bytesSize)
        {
			var bitmap = Android.Graphics.BitmapFactory.DecodeByteArray(data, 0, data.Length);

			if (type == CacheImages.EImageType.Avatar_Thumb)
				bitmap = BitmapHelpers.GetCroppedBitmap(bitmap, null, DisplayDimens.AvatarSize, false);

			bytesSize = bitmap?.ByteCount ?? 0;
			image = bitmap;
			return bitmap != null;
        }

        /// <summary>
        /// One handler shared by all three fields. The login button is enabled only when every
        /// field is non-empty, the same rule OnCreate applies after filling in saved values.
        /// </summary>
        void Edit_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
			if(EditId.Text.Equals("") || EditLogin.Text.Equals("") || EditPassword.Text.Equals(""))
			{
				BtnLogin.Enabled = false;
                return;
			}

			BtnLogin.Enabled = true;
        }

		/// <summary>
		/// Returns an empty string when nothing is saved. Login treats empty or whitespace as
		/// unset.
		/// </summary>
		string GetDispatcherURL()
		{
			ISharedPreferences sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(this);
			string savedDispatcherURL = sharedPreferences.GetString(DispatcherUrlPreferenceKey, "");
			return savedDispatcherURL;
		}

		string GetWebApiUrl()
		{
			ISharedPreferences sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(this);
			string savedWebapiUrl = sharedPreferences.GetString(WebapiUrlPreferenceKey, "");
			return savedWebapiUrl;
		}

		/// <summary>
		/// DLocalParamStore callback that backs CacheMgr's local parameters with default shared
		/// preferences. A Get on a missing key returns an empty string, except FirstLoginDone,
		/// which defaults to "1", matching the default LoginComplete reads. A Set commits
		/// synchronously.
		/// </summary>
		void GetLocalParams(string paramName, CacheMgr.ELocalParamOeration paramOperation, ref string value)
		{
			switch (paramOperation)
			{
				case CacheMgr.ELocalParamOeration.Get:
					value = PreferenceManager.GetDefaultSharedPreferences(this).GetString(paramName, paramName == "FirstLoginDone" ? "1" : "");
					break;

				case CacheMgr.ELocalParamOeration.Set:
					PreferenceManager.GetDefaultSharedPreferences(this).Edit().PutString(paramName, value).Commit();
					break;
            }
		}

		void GetUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			MainActivity.Log(e.ExceptionObject.ToString(), Logs.LogLevel.Error);
		}

		/// <summary>
		/// GetImageCopyD callback that makes a center crop at 1:1 scale. For example, cropping
		/// 400x300 to 200x200 gives offsets 100 and 50, so the source rect (100,50,300,250) is
		/// drawn onto (0,0,200,200).
		/// </summary>
		object HandleGetImageCopyD(object img, int newWidth, int newHeight, out int bytesSize)
		{
			var newBitmap = Bitmap.CreateBitmap(newWidth, newHeight, Bitmap.Config.Argb8888);

			var canvas = new Canvas(newBitmap);
			var oldImage = (Bitmap)img;

			int cropWidthHalf = (oldImage.Width - newWidth) / 2;
			int cropHeightHalf = (oldImage.Height - newHeight) / 2;
			var source = new Android.Graphics.Rect(cropWidthHalf, cropHeightHalf, cropWidthHalf + newWidth, cropHeightHalf + newHeight);
			var dest = new Android.Graphics.Rect(0, 0, newWidth, newHeight);
			canvas.DrawBitmap(oldImage, source, dest, null);

			GC.Collect();

			// Size is reported for the new ARGB_8888 bitmap, which uses four bytes per pixel.
			bytesSize = newBitmap.ByteCount;
			return newBitmap;
		}

		void HideIndicator()
		{
			Indicator.Visibility = ViewStates.Invisible;
		}

		/// <summary>
		/// A long press on the logo opens a dialog for overriding the dispatcher and web API
		/// addresses. OK stores the trimmed values, which take effect on the next Login; Cancel
		/// changes nothing.
		/// </summary>
		private void IDImage_LongClick(object sender, View.LongClickEventArgs e)
		{
			View layout = (View)LayoutInflater.Inflate(Resource.Layout.dialog_dispatcher_url, null);

			EditText editDispatcherUrl = (EditText)layout.FindViewById(Resource.Id.dispatcher_url_dialog_url_edit);
			editDispatcherUrl.Text = GetDispatcherURL();

			EditText editWebApiAddress = (EditText)layout.FindViewById(Resource.Id.dispatcher_url_dialog_webapi_edit);
			editWebApiAddress.Text = GetWebApiUrl();

			AlertDialog.Builder dialogBuilder = new AlertDialog.Builder(this);
			dialogBuilder.SetTitle("Konfiguracja adresów");
			dialogBuilder.SetView(layout);
			dialogBuilder.SetPositiveButton(Resource.String.BL_OK, (s, args) =>
			{
				string url = editDispatcherUrl.Text.Trim();
				SetDispatcherURL(url);

				string webapi = editWebApiAddress.Text.Trim();
				SetWebApiUrl(webapi);
			});
			dialogBuilder.SetNegativeButton(Resource.String.BL_Cancel, (s, args) =>
			{
			});
			AlertDialog dialog = dialogBuilder.Create();
			dialog.Show();
		}

		/// <summary>
		/// Registers this activity's callbacks with CacheMgr. A failed initialization is only
		/// logged, and setup continues.
		/// </summary>
		void InitializeCache()
		{
			if (!CacheMgr.Initialize(FilesDir.AbsolutePath, "/", (CacheMgr.DLocalParamStore)GetLocalParams,
				(CacheImages.GetMemoryInfoD)MemoryInfo, (CacheImages.CreateImageD)CreateImage,
				(CacheImages.LoadImageD)LoadImage, (CacheImages.SaveImageD)SaveImage,
				(CacheImages.GetImageCopyD)HandleGetImageCopyD, (CacheImages.ReleaseImageD)ReleaseImageD))
			{
				MainActivity.Log("Cache initialize fail", Logs.LogLevel.Normal);
			}

			// Map sizes come from the screen width. For a width of 1080: w is 540, h is 360 and hc
			// is 240 (360 / 1.5).
			int w = DisplayDimens.ScreenWidth / 2;
			int h = DisplayDimens.ScreenWidth / 3;
			int hc = (int)(h / 1.5);
			byte sd = 16;

			CacheMgr.SetMapsProperty(w, w, h, hc, sd);

			// Initial dispatcher only. Login sets the dispatcher again before every attempt.
			CommRequestMgr.SetDispatcherUrl("http://dispatcher.example:20001");
        }

		/// <summary>
		/// Returns false when there is no active network. A network that is still connecting counts
		/// as online.
		/// </summary>
		bool isOnline()
		{
			Android.Net.ConnectivityManager cm = (Android.Net.ConnectivityManager)GetSystemService(ConnectivityService);
			Android.Net.NetworkInfo networkInfo = cm.ActiveNetworkInfo;
			return networkInfo != null && networkInfo.IsConnectedOrConnecting;
		}

		/// <summary>
		/// LoadImageD callback. It decodes the file as ARGB_8888; a missing or undecodable file
		/// gives false and size 0.
		/// </summary>
		bool LoadImage(string path, out object image, out int bytesSize)
		{
			var ops = new Android.Graphics.BitmapFactory.Options();
			ops.InPreferredConfig = Bitmap.Config.Argb8888;

			var bitmap = Android.Graphics.BitmapFactory.DecodeFile(path, ops);
			image = bitmap;
			bytesSize = bitmap?.ByteCount ?? 0;
			return bitmap != null;
		}

		/// <summary>
		/// The steps are: check connectivity, check the fields, resolve the endpoints (saved value,
		/// else defaults), show the indicator, then start the async login with the push token. The
		/// button stays disabled until LoginComplete turns it back on. This method is also the
		/// retry action of the try-again message.
		/// </summary>
		void Login()
		{
			if (isOnline() == true)
			{
				if (EditId.Text.Equals("") || EditLogin.Text.Equals("") || EditPassword.Text.Equals(""))
				{
					MessageCenter.ShowMessage(this, Resource.String.MyCares_Message_MustTypeAllData);
					return;
				}

				var id = EditId.Text;
				var login = EditLogin.Text;
				var password = EditPassword.Text;

				//dispatcher
				string dispatcherURL = GetDispatcherURL();

				//web api address
				string webapiUrl = GetWebApiUrl();

				if (String.IsNullOrWhiteSpace(dispatcherURL))
				{
					// The id is trimmed and lower-cased first, so changes in case or surrounding
					// spaces still select the alternate default dispatcher.
					if (id.Trim().ToLower() == "taltevan")
					{
						dispatcherURL = "https://dispatcher-s1.example:20002";
					}
					else
					{
						dispatcherURL = "http://dispatcher.example:20001";
					}
				}

				if (!String.IsNullOrWhiteSpace(webapiUrl))
				{
					MyCarWebService.Instance.SetWebApiUrl(webapiUrl);
				}
				else
				{
					MyCarWebService.Instance.SetDefaultWebApiUrl();
				}

				CommRequestMgr.SetDispatcherUrl(dispatcherURL);

				ShowIndicator();

				IndicatorDesc.Text = "Trwa autoryzacja...";
				var token = MyFirebaseIIDService.GetToken();
				// LoginComplete is called several times: once per progress update and once with
				// the final result.
				CacheMgr.LoginAsync(id, login, password, token, NotificationDeviceType.Android, LoginComplete);
				BtnLogin.Enabled = false;
			}
			else
			{
				MessageCenter.ShowMessage(this, "Brak połączenia z siecią");
			}
		}

		/// <summary>
		/// Called from a background thread, so all UI work goes through RunSafeOnUiThread. Branch
		/// order matters: TryAgain is checked before progress, and progress before the result code.
		/// Progress updates return early so the indicator stays visible.
		/// </summary>
		void LoginComplete(AppsLibrary.Request request)
		{
			var cRequest = (CacheRequest)request;

			this.RunSafeOnUiThread(() =>
			{
				if (request.RequestResult == ReqResult.TryAgain)
				{
					MessageCenter.ShowTryAgainMessage(this, request.RequestResult.ToString(), Login, CancelAutologin);
					// Tracks failed attempts in FirstLoginDone. The default "1" becomes "2" after
					// the first TryAgain, and any other value becomes "3"; success resets it to
					// "0". A fresh install that fails twice ends at "3".
					string firstLoginDone = PreferenceManager.GetDefaultSharedPreferences(this).GetString("FirstLoginDone", "1");
					if (firstLoginDone == "1")
					{
						PreferenceManager.GetDefaultSharedPreferences(this).Edit().PutString("FirstLoginDone", "2").Commit();
					}
					else
					{
						PreferenceManager.GetDefaultSharedPreferences(this).Edit().PutString("FirstLoginDone", "3").Commit();
					}
				}
				else if (request.RequestProgress != ReqProgress.End)
				{
					MainActivity.Log("Progress - " + cRequest.ProgressInPercent.ToString("F2"));
					IndicatorDesc.Text = "Pobieranie danych..." + cRequest.ProgressInPercent.ToString("F0") + "%";
					return;
				}
				else if (request.ResultCode == Autolog.Requests.ResultCodes.NoError)
				{
					MainActivity.Log("Logowanie");
					PreferenceManager.GetDefaultSharedPreferences(this).Edit().PutString("FirstLoginDone", "0").Commit();
					IndicatorDesc.Text = "";
					var response = (Autolog.Requests.LoginReply)cRequest.RequestReply;
					// Shown when the server reports a newer client version. Update opens the store
					// and leaves the form usable; Later saves the login and finishes with Ok;
					// cancelling restores the form. The return skips the shared cleanup at the
					// end, so the indicator stays while the dialog is open.
					if (Autolog.Requests.MyCarVersion.Version < response.ApiClientActualVersio)
					{
						AlertDialog.Builder builder = new AlertDialog.Builder(this);
						builder.SetIcon(Resource.Drawable.Info);
						builder.SetTitle("Aktualizacja");
						builder.SetMessage("Dostępna jest nowa wersja aplikacji. Czy chesz ją zaktualizować teraz?");
						builder.SetPositiveButton("Aktualizuj", (sender, e) =>
						{
							HideIndicator();
							BtnLogin.Enabled = true;
							ShowAppInStore();
						});
						builder.SetNegativeButton("Później", (sender, e) =>
						{
							SaveLogin();
							var intent = new Intent();
							SetResult(Result.Ok, intent);
							AfterRelogin = false;
							Finish();
						});
						var updateDialog = builder.Show();
						updateDialog.CancelEvent += (sender, e) =>
						{
							HideIndicator();
							BtnLogin.Enabled = true;
						};
						return;
					}
					else
					{
						// Credentials are stored only after a successful login. Clearing
						// AfterRelogin lets a later OnCreate log in automatically again.
						SaveLogin();
						var intent = new Intent();
						SetResult(Result.Ok, intent);
						AfterRelogin = false;
						Finish();
						return;
					}
				}
				else if (request.ResultCode == Autolog.Requests.ResultCodes.ApiNotFound || request.ResultCode == ResultCodes.WrongPackageName)
				{
					AlertDialog.Builder builder = new AlertDialog.Builder(this);
					builder.SetIcon(Resource.Drawable.Info);
					builder.SetTitle("Aktualizacja");
					builder.SetMessage(LocalizationExtensions.Translate("BL_ApiNotFound", this));
					// Back and outside touches cannot dismiss this dialog; its only button opens
					// the store.
					builder.SetCancelable(false);
					builder.SetPositiveButton("Aktualizuj", (sender, e) =>
					{
						ShowAppInStore();
					});

                    builder.Show();
				}
				else
				{
					MessageCenter.ShowTryAgainMessage(this, LocalizationExtensions.Translate(request.ResultCode.ToString(), this), Login, CancelAutologin);
				}

				// Reached after the TryAgain, ApiNotFound and generic error branches, so the user
				// can try again.
				HideIndicator();
				BtnLogin.Enabled = true;
			});
		}

		/// <summary>
		/// MemoryInfo callback. It reports the runtime's current total heap and maximum heap, in
		/// bytes.
		/// </summary>
		void MemoryInfo(out long usingRAMforAPP, out long maxRAMforAPP)
		{
			var runtime = Java.Lang.Runtime.GetRuntime();
			usingRAMforAPP = runtime.TotalMemory();
			maxRAMforAPP = runtime.MaxMemory();
		}

		/// <summary>
		/// When a started activity returns request code 4 with Ok, this activity also finishes with
		/// Ok.
		/// </summary>
		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			if (requestCode == 4 && resultCode == Result.Ok)
			{
				var intent = new Intent();
				SetResult(Result.Ok, intent);
				Finish();
			}
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			ISharedPreferences preferences = PreferenceManager.GetDefaultSharedPreferences(this);
			var login = preferences.GetString("Login", null);
			var password = preferences.GetString("Pass", null);
			var id = preferences.GetString("Id", null);

			// A set AfterRelogin blocks autologin even when all three values are stored.
			AutoLogin = !AfterRelogin && id != null && login != null && password != null;

			try
			{
				// The version combines the package VersionName and MyCarVersion.Version. If the
				// package lookup throws, _AppVersion stays null and the label shows only "v.".
				var info = this.PackageManager.GetPackageInfo(this.PackageName, 0);
				_AppVersion = info.VersionName + "." + MyCarVersion.Version;
			}
			catch (PackageManager.NameNotFoundException)
			{
			}

			// One-time setup, guarded by the cache state. Logs come first because they set
			// DirectoryPath and log _AppVersion, which is why they follow the version lookup.
			if (!CacheMgr.IsInitialized())
			{
				InitializeLogs();
				InitializeAnalytics();
				InitializeCache();
			}

			RequestedOrientation = ScreenOrientation.Portrait;

			if (AutoLogin)
			{
				// Both layouts must contain every view id looked up below, because the lookups do
				// not check for null.
				SetContentView(Resource.Layout.Page_Login_progress);
			}
			else
			{
				SetContentView(Resource.Layout.Page_Login);
			}

			Indicator = FindViewById(Resource.Id.login_indicator);
			IndicatorDesc = FindViewById<TextView>(Resource.Id.indicator_desc);

			BtnLogin = FindViewById(Resource.Id.btnLogin);
			BtnLogin.SetOnClickListener(this);
			FindViewById(Resource.Id.btnExit).SetOnClickListener(this);

			//Wersja programu 
			TextView tv_version = FindViewById<TextView>(Resource.Id.tvVersion);
			tv_version.Text = "v." + _AppVersion;

			View btnRegisterAccount = FindViewById(Resource.Id.btnRegisterAccount);
			btnRegisterAccount.Click += (sender, e) =>
			{
				this.BtnRegisterClick();
			};
			EditId = (EditText)FindViewById(Resource.Id.editId);
			EditId.TextChanged += Edit_TextChanged;
			EditLogin = (EditText)FindViewById(Resource.Id.editLogin);
			EditLogin.TextChanged += Edit_TextChanged;
			EditPassword = (EditText)FindViewById(Resource.Id.editPassword);
			EditPassword.TextChanged += Edit_TextChanged;

			if (id != null)
				EditId.Text = id;
			if (login != null)
				EditLogin.Text = login;
			if (password != null)
				EditPassword.Text = PsswdSupport.Decrypt(password);

			BtnLogin.Enabled = EditId.Text.Equals("") || EditLogin.Text.Equals("") || EditPassword.Text.Equals("") ? false : true;

			IDImage = FindViewById<ImageView>(Resource.Id.imageViewLogo);
			IDImage.LongClick += IDImage_LongClick;

			if (AutoLogin)
			{
				// Autologin runs last, after all views are bound, because Login reads the fields
				// and the indicator.
				Login();
			}
		}

		#region Static

		/// <summary>
		/// Creates the folder when it is missing, so the first run gets an empty array instead of
		/// an exception.
		/// </summary>
		public static FileInfo[] GetLogFiles()
		{
			var logPath = GetLogFolderPath();

			if (!Directory.Exists(logPath))
			{
				Directory.CreateDirectory(logPath);
			}
			var files = new DirectoryInfo(logPath).GetFiles();

			return files;
		}

		public static string GetLogFolderPath()
		{
			return DirectoryPath + "/Logs";
		}

		#endregion Static

		public void OnClick(View v)
		{
			switch (v.Id)
			{
				case Resource.Id.btnExit:
					{
						var intent = new Intent();
						SetResult(Result.Canceled, intent);
						Finish();
						break;
					}

				case Resource.Id.btnRegisterAccount:
					this.BtnRegisterClick();
					break;

				case Resource.Id.btnLogin:
					this.Login();
					break;
			}
		}

		/// <summary>
		/// Deletes log files whose creation date is more than 7 calendar days before today: an
		/// 8-day-old file is removed and a 7-day-old file is kept. It then registers the error
		/// delegate logs and the file logs, with the fatal ones under FatalLogId.
		/// </summary>
		private void InitializeLogs()
		{
			DirectoryPath = FilesDir.AbsolutePath;

			FileInfo[] files = LoginActivity.GetLogFiles();
			foreach (var removeFile in files)
			{
				if ((DateTime.Now.Date - removeFile.CreationTime.Date).Days > 7)
				{
					removeFile.Delete();
				}
			}

			const string timeFormat = "yyyy-MM-dd HH:mm:ss";
			// XOR with FF_All toggles the thread-name and mangled-method-name bits in the
			// timestamped log format.
			const Logs.EFormatFlags flags = Logs.EFormatFlags.FF_All ^ Logs.EFormatFlags.FF_ThreadName ^ Logs.EFormatFlags.FF_MethodMangledName;
			const string separator = "";
			string fileDirectory = DirectoryPath + "/Logs/";
			const Logs.LogLevel minLevel = Logs.LogLevel.Debug;

			Logs.AddNewDelegateLog(LogErrorDelegate, "", true, true, Logs.LogLevel.Error, "''");
			Logs.AddNewDelegateLog(FatalLogId, LogFatalErrorDelegate, "", true, true, Logs.LogLevel.Error, "''");

			Logs.AddNewFileLog(fileDirectory, "mycar_android", "log", minLevel, flags, separator, timeFormat);
			Logs.AddNewFileLog(FatalLogId, fileDirectory, "mycar_android_fatal", "log", minLevel, flags, separator, timeFormat);

			Logs.NoTimeInFilename = true;

			// Unhandled exceptions are logged at Error level, passing the Exception object when
			// the thrown value is one.
			AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
			{
				if (e.ExceptionObject is Exception)
				{
					MainActivity.Log(e.ExceptionObject.ToString(), Logs.LogLevel.Error, e.ExceptionObject as Exception, true);
				}
				else
				{
					MainActivity.Log(e.ExceptionObject.ToString(), Logs.LogLevel.Error, null, true);
				}
			};

			Logs.Log(Logs.LogLevel.Normal, "Android " + Build.VERSION.Release + ", App version " + _AppVersion);
		}

		/// <summary>
		/// Forwards error log lines to measurement. The boolean marks whether the line came from
		/// the fatal channel.
		/// </summary>
		private void LogErrorDelegate(string message)
		{
			MyCarMeasurement.Exception.PickException(message, false);
		}

		private void LogFatalErrorDelegate(string message)
		{
			MyCarMeasurement.Exception.PickException(message, true);
		}

		/// <summary>
		/// Collects analytics identifiers. Failures reading the user agent or language tag are
		/// swallowed and leave those values as empty strings.
		/// </summary>
		private void InitializeAnalytics()
		{
			String ciru = "";
			String appVersion = "";
			String browserSignature = "";
			String languageTag = "";

			appVersion = _AppVersion;
			try
			{
				browserSignature = Android.Webkit.WebSettings.GetDefaultUserAgent(this);
			}
			catch (System.Exception)
			{
			}

			try
			{
				languageTag = Locale.Default.ToLanguageTag().ToLower();
			}
			catch (System.Exception)
			{
			}

			ISharedPreferences sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(this);
			ciru = sharedPreferences.GetString(AppCIDPreferenceKey, null);
			if (ciru == null)
			{
				ciru = Guid.NewGuid().ToString();
				sharedPreferences.Edit().PutString(AppCIDPreferenceKey, ciru).Commit();
			}

			MyCarMeasurement.Initialize(ciru, appVersion, browserSignature, languageTag, false);
		}

		/// <summary>
		/// ReleaseImageD callback. It recycles the bitmap, so the cache must not draw or read it
		/// afterwards.
		/// </summary>
		void ReleaseImageD(object img)
		{
			var bitmap = (Android.Graphics.Bitmap)img;
			bitmap.Recycle();
			img = null;
		}

        /// <summary>
        /// SaveImageD callback. It creates the parent folder if needed and overwrites any existing
        /// file (FileMode.Create). The PNG format is lossless, so the quality value has no effect;
        /// the method returns Compress's success flag.
        /// </summary>
        bool SaveImage(string path, object image)
        {
            var bitmap = (Android.Graphics.Bitmap)image;
            FileInfo fileInfo = new FileInfo(path);
            DirectoryInfo directory = new DirectoryInfo(fileInfo.DirectoryName);
            if (!directory.Exists)
                directory.Create();
            using (System.IO.FileStream fs = new System.IO.FileStream(path, FileMode.Create))
            {
                return bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, fs);
            }
        }

        /// <summary>
        /// Increments LoginCount and stores the id, login and encrypted password, committing each
        /// key separately.
        /// </summary>
        void SaveLogin()
        {
            var sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(this);
            var loginCount = sharedPreferences.GetInt(LoginCountPreferenceKey, 0);
            var v = loginCount + 1;
            sharedPreferences.Edit().PutInt(LoginCountPreferenceKey, v).Commit();
            sharedPreferences.Edit().PutString("Id", EditId.Text).Commit();
            sharedPreferences.Edit().PutString("Login", EditLogin.Text).Commit();
            sharedPreferences.Edit().PutString("Pass", PsswdSupport.Encrypt(EditPassword.Text)).Commit();
        }

		void SetDispatcherURL(string url)
		{
			PreferenceManager.GetDefaultSharedPreferences(this).Edit().PutString(DispatcherUrlPreferenceKey, url).Commit();
		}

		void SetWebApiUrl(string url)
		{
			PreferenceManager.GetDefaultSharedPreferences(this).Edit().PutString(WebapiUrlPreferenceKey, url).Commit();
		}

		/// <summary>
		/// Tries the Play Store app through the market scheme first and falls back to the web store
		/// page when no activity can handle that intent.
		/// </summary>
		void ShowAppInStore()
		{
			const string GooglePlayAppUrl = "market://details?id=";
			const string GooglePlayStoreUrl = "https://play.google.com/store/apps/details?id=";

			string appName = PackageName;
			try
			{
				StartActivity(new Intent(Intent.ActionView, Uri.Parse(GooglePlayAppUrl + appName)));
			}
			catch (ActivityNotFoundException)
			{
				StartActivity(new Intent(Intent.ActionView, Uri.Parse(GooglePlayStoreUrl + appName)));
			}
		}

		void ShowIndicator()
		{
			// The hidden state uses Invisible rather than Gone, so the indicator keeps its layout
			// space and the screen does not shift.
			Indicator.Visibility = ViewStates.Visible;
		}
	}
}
