/*
 * Lets the user pick a vehicle and a date range, choose up to four parameters, download their
 * values and plot them on a ParametersGraph, and email a snapshot of the chart and legend.
 * OnResume loads vehicles while the combo box is not initialized. Selecting a vehicle runs
 * UpdateParameters, which rebuilds Series and SeriesDict from cached parameter definitions,
 * restores the last visible names from shared preferences and then calls GetParamValues.
 * GetParamValues may first fetch the vehicle's fuel capacity before SendPramValuesRequest asks for
 * the ids in paramsToDownload. GetParamsComplete then fills the series and redraws. The date
 * picker and the parameter popup refill paramsToDownload before they re-enter GetParamValues.
 */
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AppsLibrary;
using AppsLibrary.Cache;
using Autolog.Requests;
using DataObjects;
using static MyCar.Droid.GraphView2;
using MyCar.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace MyCar.Droid
{
	public class FragmentParametersGraph2 : BaseFragment
	{
		View fragmentLayout;

		ParametersGraph g;
		View Graphlayout;
		View btn_choose_parameters;
		TextView LblNoData;
		VehicleComboBox ComboBox;
		MyCarDatePicker DatePicker;
		RadioButton[] LegendItems;
		RadioGroup radioScale;
		PopupWindow mPopupWindow;
		ParameterListAdapter mAdapter;
		SendChartParamsMailRequest MailRequest;

		string Email;

		/// <summary>
		/// Ordered series for the current vehicle, rebuilt by UpdateParameters and null until the
		/// first vehicle is handled; a series' index here is what SetLegend stores in a legend
		/// button's Tag.
		/// </summary>
		List<GraphSeries> Series;
		List<GraphSeries> VisibleSeries = new List<GraphSeries>();
		/// <summary>
		/// Maps a parameter id to the same GraphSeries object held in Series, so downloaded values
		/// can be routed to their series by IdParam.
		/// </summary>
		Dictionary<int, GraphSeries> SeriesDict = new Dictionary<int, GraphSeries>();
		/// <summary>
		/// Parameter ids for the next values request; filled by UpdateParameters, the date-change
		/// handler and the popup's confirm button.
		/// </summary>
		List<int> paramsToDownload = new List<int>();
		/// <summary>
		/// Per-vehicle fuel capacity cache keyed by IdMeasureObject; only positive capacities are
		/// stored, so a vehicle that reports zero is asked again on every load.
		/// </summary>
		Dictionary<int, double> MaxFuels = new Dictionary<int, double>();
		/// <summary>
		/// Capacity applied to fuel-type scales on the next result; null means unknown, and those
		/// scales then keep their configured maximum.
		/// </summary>
		double? MaxFuel;

		public override string Name { get; set; } = "Wykres parametrów";

		public FragmentParametersGraph2() { }

		void BtnSendEmail()
		{
			SendEmail();
		}
		bool EmailCheck(string email)
		{
			if (!email.Equals("") && Android.Util.Patterns.EmailAddress.Matcher(email).Matches())
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Returns the names stored by SaveLastVisibleParams, split on '|'; visibility is later
		/// restored by matching series names against this list.
		/// </summary>
		List<string> GetLastVisibleParams()
		{
			var prefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Activity);
			var par = prefs.GetString("lastVisibleParams", "").Split('|');
			var result = new List<string>(par);
			return result;
		}
		/// <summary>
		/// Runs on the UI thread and can be called several times for one request: intermediate
		/// progress reports only move the indicator, and the final call either fills the series or
		/// offers a retry through GetParamValues.
		/// </summary>
		void GetParamsComplete(Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				CacheRequest Request = (CacheRequest)request;

				if (request.RequestResult == ReqResult.Timeout)
				{
					MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Warning);
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), GetParamValues);
				}
				else
				{
					// Returning here keeps the indicator visible; HideIndicator at the end runs
					// only after a timeout or a final success or failure.
					if (Request.RequestProgress != ReqProgress.Completed)
					{
						MainActivity.Log("Progress - " + Request.ProgressInPercent.ToString("F2"));
						(Activity as MainActivity).UpdateIndicator(Request.ProgressInPercent);
						return;
					}
					if (Request.ResultCode == ResultCodes.Ok)
					{
						(Activity as MainActivity).UpdateIndicator(100);

						var reply = (CObjParamsValues)Request.RequestReply;

						MainActivity.Log(string.Format("Ok Params Count - {0}", reply.Values.Count));
						LblNoData.Visibility = reply.Times.Count != 0 ? ViewStates.Gone : ViewStates.Visible;

						List<ValuesOfParam> temp = reply.Values;

						// Every scale is reset, including those of series that are not in this
						// reply.
						foreach (GraphSeries s in SeriesDict.Values)
						{
							s.Scale.Reset();
						}

						foreach (ValuesOfParam v in temp)
						{
							// Values for ids with no matching series are ignored.
							if (SeriesDict.Keys.Contains(v.IDParam))
							{
								GraphSeries s = SeriesDict[v.IDParam];
								s.Clear();
								// Fuel-type scales (IdParamType 1) take the vehicle capacity as
								// their maximum, truncated to an int, e.g. 54.7 becomes 54.
								if (s.Scale.IdParamType == 1 && MaxFuel != null)
									s.Scale.ScaleConfig.MaxValue = (int)(double)MaxFuel;
								// Every series' points are built against the shared reply.Times,
								// using the precision of its own scale.
								s.GraphPoints = v.GetGraphPointList(reply.Times, s.Scale.ScaleConfig.Precision);
							}
						}
						// All series are passed, so series absent from this reply keep the points
						// they already had.
						g.SetSeries(Series.ToArray());
						SetLegend();
						Activity.RequestedOrientation = ScreenOrientation.Sensor;
					}
					else
					{
						MainActivity.Log(Request.ResultCode.ToString());
						MessageCenter.ShowTryAgainMessage(Activity, Request.ResultCode.ToString(), GetParamValues);
					}
				}

				(Activity as MainActivity).HideIndicator();
			});
		}
		/// <summary>
		/// Guards against a missing vehicle or an empty series list, then sends the values request
		/// either directly or after a fuel capacity lookup.
		/// </summary>
		void GetParamValues()
		{
			if (ComboBox.SelectedVehicle == null)
			{
				(Activity as MainActivity).HideIndicator();
				return;
			}

			if (Series.Count == 0)
			{
				(Activity as MainActivity).HideIndicator();
				MessageCenter.ShowMessage(Activity, "Brak parametrów dla tego pojazdu");
				return;
			}

			// Only a visible fuel-type series makes the capacity lookup necessary.
			bool hasFuelParam = Series.Any(s => s.IsVisible && s.Scale.IdParamType == 1);
			if (hasFuelParam)
			{
				if (MaxFuels.TryGetValue((ComboBox.SelectedVehicle).IdMeasureObject, out double max))
				{
					MaxFuel = max;
				}
				else
				{
					// GetFuelCapacityComplete continues with SendPramValuesRequest, so the load
					// still goes on after this return.
					GetFuelCapacity();
					return;
				}
			}
			SendPramValuesRequest();
		}
		void SendPramValuesRequest()
		{
			ParamsValuesRequest request = new ParamsValuesRequest();
			
			// Picker bounds are converted to UTC before they are turned into MyCar time values.
			DateTime From = DatePicker.From.ToUniversalTime();
			request.From = From.ToMyCarTime();
			DateTime To = DatePicker.To.ToUniversalTime();
			request.To = To.ToMyCarTime();
			request.IdVehicle = ComboBox.SelectedVehicle.IdMeasureObject;
			request.IdParams = paramsToDownload;
			(Activity as MainActivity).ShowIndicator();
			(Activity as MainActivity).UpdateIndicator(0);
			MainActivity.Log($"Call VehicleId - {request.IdVehicle}, From {request.From}, To {request.To}, Params - {string.Join(", ", request.IdParams.ToArray())}");

			// The result, including progress updates, arrives in GetParamsComplete.
			CacheMgr.GetParamsValuesAsync(request, GetParamsComplete);
		}

		void GetVehicles()
		{
			(Activity as MainActivity).ShowIndicator();
			MainActivity.Log("Call");
			AppsLibrary.Cache.CacheMgr.GetVehiclesAsync(GetVehiclesComplete);
		}
		/// <summary>
		/// On success the vehicles are handed to the combo box and the indicator is left shown;
		/// timeouts and errors hide it and offer a retry through GetVehicles.
		/// </summary>
		void GetVehiclesComplete(Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				CacheRequest cacheRequest = (CacheRequest)request;

				if (request.RequestResult == ReqResult.Timeout)
				{
					MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Warning);
					(Activity as MainActivity).HideIndicator();
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), GetVehicles);
				}
				else if (request.ResultCode == ResultCodes.Ok)
				{
					var reply = (CObjVehicles)cacheRequest.RequestReply;
					MainActivity.Log("Ok VehiclesCount - " + reply.Vehicles.Count, TTools.Log.Logs.LogLevel.Verbose);
					ComboBox.Initialize(reply.Vehicles);
				}
				else
				{
					MainActivity.Log(cacheRequest.ResultCode.ToString(), TTools.Log.Logs.LogLevel.Verbose);
					(Activity as MainActivity).HideIndicator();
					MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), GetVehicles);
				}
			});
		}

		void GetFuelCapacity()
		{
			// Cleared first so a capacity from a previous vehicle is not applied if this lookup
			// fails.
			MaxFuel = null;
			CacheMgr.GetFuelCapacityAsync(ComboBox.SelectedVehicle.IdMeasureObject, GetFuelCapacityComplete);
		}
		/// <summary>
		/// The values request is sent whatever the outcome; a failed or non-positive reply leaves
		/// MaxFuel null.
		/// </summary>
		void GetFuelCapacityComplete(Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				CacheRequest Request = (CacheRequest)request;

				if (request.ResultCode == ResultCodes.Ok)
				{
					var reply = (GetFuelCapacityReply)Request.RequestReply;
					if (reply.Value > 0)
					{
						MaxFuel = reply.Value;
						// Cached under the vehicle that is selected when the reply arrives.
						MaxFuels[ComboBox.SelectedVehicle.IdMeasureObject] = reply.Value;
					}
				}
				SendPramValuesRequest();
			});
		}

		void OnLandscape()
		{
			if (Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape)
			{
				View.FindViewById(Resource.Id.ZeroSpace).Visibility = ViewStates.Gone;
			}
			else
			{
				View.FindViewById(Resource.Id.ZeroSpace).Visibility = ViewStates.Visible;
			}
		}
		/// <summary>
		/// Stores the visible series names joined by '|' with the trailing separator trimmed, e.g.
		/// visible "A" and "B" give "A|B".
		/// </summary>
		void SaveLastVisibleParams()
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < Series.Count; i++)
			{
				if (Series[i].IsVisible)
				{
					sb.Append(Series[i].Name);
					sb.Append("|");
				}
			}
			var prefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Activity);
			var prefEditor = prefs.Edit();
			prefEditor.PutString("lastVisibleParams", sb.ToString().Trim('|'));
			// Commit writes the preference synchronously.
			prefEditor.Commit();
		}
		void SendEmail()
		{
			// The mail request is built once and reused; subject and body are refreshed on every
			// send so they match the current vehicle and range.
			if (MailRequest == null)
			{
				MailRequest = new SendChartParamsMailRequest();
			}
			MailRequest.Subject = "Wykres Parametrów".Translate(Activity);
			// The range in the body comes from the graph's viewport start and end, not from the
			// date picker, so it describes what is currently displayed.
			MailRequest.MailBody = string.Format("Wykres parametrow pojazdu {0} - od {1} do {2}", ComboBox.SelectedVehicle.UniqName, DataObjects.Tools.FromMyCarTime((int)g.VPort.Start).ToLocalTime().ToString("ddd dd MMM yyy HH:mm"), DataObjects.Tools.FromMyCarTime((int)g.VPort.End).ToLocalTime().ToString("ddd dd MMM yyy HH:mm"));

			Bitmap bitmapChart;

			// The parameter button is hidden during the capture and made visible again before the
			// mail dialog is shown.
			btn_choose_parameters.Visibility = ViewStates.Invisible;
			Graphlayout.BuildDrawingCache(true);
			bitmapChart = g.GetSnapshotForResolution();
			Graphlayout.DestroyDrawingCache();

			byte[] bytesChart;
			using (MemoryStream stream = new MemoryStream())
			{
				// PNG is lossless, so the quality argument has no effect here or for the legend
				// below.
				bitmapChart.Compress(Bitmap.CompressFormat.Png, 100, stream);
				bytesChart = stream.ToArray();
			}

			//Legend
			radioScale.BuildDrawingCache(true);
			// The drawing cache is copied before it is destroyed, and it is drawn onto a white
			// ARGB bitmap so transparent areas become white in the PNG.
			var b = Bitmap.CreateBitmap(radioScale.GetDrawingCache(true));
			Bitmap legend = Bitmap.CreateBitmap(b.Width, b.Height, Bitmap.Config.Argb8888);
			var canvas = new Canvas(legend);
			canvas.DrawColor(Android.Graphics.Color.White);
			canvas.DrawBitmap(b, 0, 0, new Paint());
			radioScale.DestroyDrawingCache();

			byte[] bytesLegend;
			using (MemoryStream stream = new MemoryStream())
			{
				legend.Compress(Bitmap.CompressFormat.Png, 0, stream);
				bytesLegend = stream.ToArray();
			}

			MailRequest.Chart = bytesChart;
			MailRequest.Legend = bytesLegend;

			btn_choose_parameters.Visibility = ViewStates.Visible;
			MainActivity.Log($"Call Email To - {MailRequest.Email}, IdVehicle - {ComboBox.SelectedVehicle.IdMeasureObject}");
			// The message dialog receives the prepared request and SendEmailComplete as its
			// completion callback.
			MessageCenter.ShowSendEmailMessage(Activity, MailRequest, SendEmailComplete);
		}
		/// <summary>
		/// A retry calls SendEmail again, which rebuilds the subject, body and both images from the
		/// current state.
		/// </summary>
		void SendEmailComplete(Request request)
		{
			CacheRequest cRequest = (CacheRequest)request;
			Activity.RunSafeOnUiThread(() =>
			{
				if (request.RequestResult == ReqResult.Timeout)
				{
					MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Warning);
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), SendEmail);
				}
				else if (request.ResultCode == ResultCodes.Ok)
				{
					MainActivity.Log("Ok");
					MessageCenter.ShowMessage(Activity, "Wiadomość wysłana");
				}
				else
				{
					MainActivity.Log(cRequest.ResultCode.ToString());
					MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), SendEmail);
				}
				(Activity as MainActivity).HideIndicator();
			});
		}

		/// <summary>
		/// Binds the views and event handlers of the inflated layout; OnCreateView calls it only
		/// while fragmentLayout is still null.
		/// </summary>
		void SetContent(View fragmentLayout)
		{
			g = fragmentLayout.FindViewById<ParametersGraph>(Resource.Id.Graph);
			g.Initialize();
			if (LegendItems == null)
			{
				LegendItems = new RadioButton[4];
				LegendItems[0] = (RadioButton)fragmentLayout.FindViewById(Resource.Id.lg1);
				LegendItems[1] = (RadioButton)fragmentLayout.FindViewById(Resource.Id.lg2);
				LegendItems[2] = (RadioButton)fragmentLayout.FindViewById(Resource.Id.lg3);
				LegendItems[3] = (RadioButton)fragmentLayout.FindViewById(Resource.Id.lg4);
			}
			Graphlayout = fragmentLayout.FindViewById(Resource.Id.graph_layout);
			LblNoData = fragmentLayout.FindViewById<TextView>(Resource.Id.LblNoData);
			btn_choose_parameters = fragmentLayout.FindViewById(Resource.Id.btn_pokaz_parametry);
			btn_choose_parameters.Click += (sender, e) =>
			 {
				 if (Series == null || Series.Count == 0)
				 {
					 MessageCenter.ShowMessage(Activity, "Brak parametrów dla tego pojazdu");
				 }
				 else
				 {
					 SetPopupWindow();
					 mPopupWindow.ShowAtLocation(View, GravityFlags.Center, 0, 0);
				 }
			 };
			LinearLayout llBottomControll = (LinearLayout)fragmentLayout.FindViewById(Resource.Id.llBottomControll);
			radioScale = (RadioGroup)fragmentLayout.FindViewById(Resource.Id.radioScale);
			// SetLegend stores a series index in each legend button's Tag, so checking a legend
			// item tells the graph which series' scale to show.
			radioScale.CheckedChange += (sender, e) =>
			{
				g.SetScale((int)((RadioButton)radioScale.FindViewById<RadioButton>(e.CheckedId)).Tag);

			};
			HeaderView headerView = fragmentLayout.FindViewById<HeaderView>(Resource.Id.GraphHeaderView);
			headerView.RightBtnClick += (sender, e) =>
			 {
				 BtnSendEmail();
			 };

			ComboBox = (VehicleComboBox)fragmentLayout.FindViewById(Resource.Id.cboVehicle);
			ComboBox.VehicleSelected += (sender, e) =>
			{
				UpdateParameters();
			};
			if (DatePicker == null)
			{
				DatePicker = (MyCarDatePicker)fragmentLayout.FindViewById(Resource.Id.DatePicker);
				// A new range re-downloads every visible series, and points are cleared on hidden
				// series too so stale data is not shown when they are enabled later.
				DatePicker.DateChanged += (sender, e) =>
				 {
					 if (Series == null)
						 return;
					 paramsToDownload.Clear();
					 foreach (GraphSeries s in Series)
					 {
						 if (s.IsVisible)
							 paramsToDownload.Add(s.Scale.IdParam);
						 s.Clear();
					 }
					 GetParamValues();
				 };

			}
		}
		/// <summary>
		/// Hides all four legend buttons, then shows one for each of the first four visible series
		/// in Series order; e.g. visible indices 1 and 3 give button 0 with Tag 1 and button 1 with
		/// Tag 3.
		/// </summary>
		void SetLegend()
		{
			foreach (RadioButton lg in LegendItems)
			{
				lg.Visibility = ViewStates.Gone;
			}

			int count = 0;
			int max = Series.Count > 4 ? 4 : Series.Count;
			for (int i = 0; i < Series.Count; i++)
			{
				if (count > 3)
					break;
				if (Series[i].IsVisible)
				{
					LegendItems[count].Visibility = ViewStates.Visible;
					LegendItems[count].Text = Series[i].Name;
					LegendItems[count].Tag = i;
					var drawables = LegendItems[count].GetCompoundDrawables();
					foreach (var d in drawables)
					{
						if (d != null)
							d.SetColorFilter(new PorterDuffColorFilter(Series[i].Scale.Color, PorterDuff.Mode.SrcIn));
					}
					count++;
				}
			}
		}
		/// <summary>
		/// Builds a new popup and adapter on every open; the adapter works on the Series list
		/// itself, so row toggles change IsVisible on the plotted series directly.
		/// </summary>
		void SetPopupWindow()
		{
			if (Series != null)
			{
				var layoutInflater = (LayoutInflater)Activity.GetSystemService(Context.LayoutInflaterService);
				var popupView = layoutInflater.Inflate(Resource.Layout.ParameterPopUp, null);

				ListView listView = (ListView)popupView.FindViewById(Resource.Id.listViewText);

				mAdapter = new ParameterListAdapter(Activity, Series);
				listView.Adapter = mAdapter;

				View btn_pokaz_wykres = popupView.FindViewById(Resource.Id.btn_pokaz_wykres);
				btn_pokaz_wykres.Click += (sender, args) =>
				{
					// After saving the choice, only visible series with no points yet are
					// requested; if there are none, the graph is redrawn from the points it
					// already has.
					paramsToDownload.Clear();
					SaveLastVisibleParams();
					foreach (GraphSeries s in Series)
					{
						if (s.IsVisible && s.Points.Count == 0)
						{
							paramsToDownload.Add(s.Scale.IdParam);
						}
					}
					if (paramsToDownload.Count == 0)
					{
						g.Update();
						SetLegend();
					}
					else
					{
						GetParamValues();
					}
					mPopupWindow.Dismiss();
				};

				mPopupWindow = new Android.Widget.PopupWindow(popupView, Android.Views.ViewGroup.LayoutParams.WrapContent,
					Android.Views.ViewGroup.LayoutParams.WrapContent, true);
				mPopupWindow.SetBackgroundDrawable(Resources.GetDrawable(Resource.Drawable.popup));
			}
		}

		/// <summary>
		/// Rebuilds the series for the selected vehicle from cached parameter definitions, restores
		/// or defaults their visibility, and then starts loading values.
		/// </summary>
		private void UpdateParameters()
		{
			if (ComboBox.SelectedVehicle == null)
			{
				(Activity as MainActivity).HideIndicator();
				return;
			}
			CObjParams reply = CacheMgr.GetParams(ComboBox.SelectedVehicle.IdMeasureObject);

			Series = new List<GraphSeries>();
			SeriesDict.Clear();
			paramsToDownload.Clear();

			var par = GetLastVisibleParams();

			for (int i = 0; i < reply.Params.Count; i++)
			{
				Parameter param = reply.Params[i];
				Scale s = new Scale(param);
				// Parameters of the same type share one ScaleConfig, and each takes its colour
				// from the last earlier match shifted by 20 hue degrees, so the hues step up:
				// first h, second h+20, third h+40.
				foreach (GraphSeries series in Series)
				{
					if (series.Scale.IdParamType == s.IdParamType)
					{
						s.ScaleConfig = series.Scale.ScaleConfig;
						s.Color = darkerColor(series.Scale.Color);
					}
				}
				// Parameters whose scale config has no Values are left out of both Series and
				// SeriesDict.
				if (s.ScaleConfig.Values != null)
				{
					GraphSeries gs = new GraphSeries(s, param.Name);
					if (par.Contains(gs.Name))
					{
						gs.IsVisible = true;
						paramsToDownload.Add(param.IdParam);
					}
					Series.Add(gs);
					SeriesDict.Add(param.IdParam, Series.Last());
				}
			}

			// If no saved name matched, the first series, up to four, become visible.
			if (paramsToDownload.Count == 0 && Series.Count > 0)
			{
				int max = Series.Count > 4 ? 4 : Series.Count;
				for (int i = 0; i < max; i++)
				{
					Series[i].IsVisible = true;
					paramsToDownload.Add(Series[i].Scale.IdParam);
				}
			}
			SetLegend();
			GetParamValues();
		}

		/// <summary>
		/// Adds 20 degrees to the hue while leaving saturation and value unchanged.
		/// </summary>
		public Color darkerColor(Color color)
		{
			float[] hsv = new float[3];
			Color.ColorToHSV(color, hsv);
			hsv[0] = hsv[0] + 20;
			return Color.HSVToColor(hsv);
		}
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// The retained instance keeps its fields across configuration changes, which lets
			// OnCreateView hand back the already built layout.
			RetainInstance = true;
		}
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			if (fragmentLayout == null)
			{
				fragmentLayout = inflater.Inflate(Resource.Layout.FragmentParametersGraph2, container, false);
				SetContent(fragmentLayout);
			}
			return fragmentLayout;
		}
		public override void OnResume()
		{
			base.OnResume();
			OnLandscape();
			// Vehicles are fetched only while the combo box is uninitialized, so resuming a set-up
			// screen does not reload them.
			if (!ComboBox.Initialized)
			{
				GetVehicles();
			}
		}

		/// <summary>
		/// List adapter for the parameter popup; it allows between one and four checked series.
		/// </summary>
		class ParameterListAdapter : BaseAdapter<GraphSeries>
		{
			Context mContext;
			public override int Count
			{
				get
				{
					return S.Count;
				}
			}
			List<GraphSeries> S = new List<GraphSeries>();
			public ParameterListAdapter(Context ctx, List<GraphSeries> series)
			{
				mContext = ctx;
				S = series;
			}
			public override GraphSeries this[int index]
			{
				get
				{
					return S[index];
				}
			}
			int GetCheckedCount()
			{
				int count = 0;
				foreach (var item in S)
				{
					if (item.IsVisible)
						count++;
				}
				return count;
			}
			public List<int> GetCheckedParams()
			{
				List<int> list = new List<int>();
				if (S != null)
				{
					for (int i = 0; i < S.Count; i++)
					{
						if (S[i].IsVisible)
						{
							list.Add(S[i].Scale.IdParam);
						}
					}
				}
				return list;
			}
			public override long GetItemId(int position)
			{
				return 0L;
			}
			/// <summary>
			/// Uses the view-holder pattern; the click handler is attached once per inflated row
			/// and reads holder.Param at click time, so a recycled row toggles the series it is
			/// currently bound to.
			/// </summary>
			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				ViewHolder holder;
				if (convertView == null)
				{
					LayoutInflater mInflater = (LayoutInflater)mContext.GetSystemService(Context.LayoutInflaterService);
					convertView = mInflater.Inflate(Resource.Layout.ParamListItem, parent, false);

					holder = new ViewHolder();
					holder.Name = (CheckedTextView)convertView.FindViewById(Resource.Id.text);
					convertView.Click += (sender, e) =>
					{
						var item = holder.Name;
						// Checking a fifth series or unchecking the last one is ignored; e.g. with
						// four checked, tapping an unchecked row does nothing.
						if ((!item.Checked && GetCheckedCount() >= 4) || (item.Checked && GetCheckedCount() <= 1))
							return;
						item.Checked = !item.Checked;
						holder.Param.IsVisible = item.Checked;
					};

					convertView.Tag = holder;
				}
				else
				{
					holder = (ViewHolder)convertView.Tag;
				}

				var s = S[position];
				holder.Param = s;
				holder.Name.Text = s.Name;
				holder.Name.Checked = s.IsVisible;
				return convertView;
			}
			/// <summary>
			/// Derives from Java.Lang.Object so it can be stored in View.Tag.
			/// </summary>
			private class ViewHolder : Java.Lang.Object
			{
				public CheckedTextView Name;
				public GraphSeries Param;
			}
		}
	}
}
