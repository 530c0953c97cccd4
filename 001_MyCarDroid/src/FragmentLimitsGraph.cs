/*
 * Shows a vehicle's speed over a chosen date range against the speed limits in force and the
 * driver IDs from route segments, and can email the graph as an image. Picking a vehicle or
 * changing dates starts a chain of cache requests: routes, then speed limits (only with the
 * SpeedThresholds permission), then speed values. Each callback moves to the UI thread, updates
 * the shared progress indicator and either starts the next request or offers a retry of its own
 * step. The final callback fills three series (speed, hidden route ID, limit) and hands them to
 * the graph and legend.
 */
using Alfa.DataTypes;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AppsLibrary;
using AppsLibrary.Cache;
using AppsLibrary.Communication.MyCarWebService;
using Autolog.Requests;
using DataObjects;
using System;
using System.Collections.Generic;
using System.IO;
using GraphView2 = MyCar.Droid.GraphView2;

namespace MyCar.Droid
{
	public class FragmentLimitsGraph : BaseFragment
	{
		public override string Name { get; set; } = "Wykres ograniczeń";
		VehicleComboBox ComboBox;
		MyCarDatePicker DatePicker;
		string Email;
		View fragmentLayout;
		/// <summary>
		/// Holds the result of the last successful limits request; when the permission is missing
		/// it keeps its previous contents, so an empty list gives an all-zero limit series.
		/// </summary>
		List<SpeedLimit> Limits = new List<SpeedLimit>();
		LimitsGraph g;
		View Graphlayout;
		List<int> lista = new List<int>();
		TextView LblNoData;
		SendMailRequest MailRequest;
		/// <summary>
		/// Route segments from the last successful routes request; SetupIDsSeries reads them to tag
		/// each sample with a driver ID.
		/// </summary>
		List<RouteSegment> Routes = new List<RouteSegment>();
		/// <summary>
		/// Indexes are fixed by SetContent: 0 is speed, 1 is the hidden route ID series, 2 is the
		/// limit series.
		/// </summary>
		GraphView2.GraphSeries[] Series;

		void BtnSendEmail()
		{
			SendEmail();
		}

		/// <summary>
		/// Converts density-independent pixels to pixels, adding 0.5 before the cast to round to
		/// the nearest pixel: with density 2.0, 3 dp gives 6.5 and then 6; with density 1.5, 3 dp
		/// gives 5.
		/// </summary>
		int DpToPx(int dp)
		{
			var themeVal = Resources.DisplayMetrics.Density;
			return (int)((dp * themeVal) + 0.5f);
		}

		bool EmailCheck(string email)
		{
			// An empty string fails before the pattern is tried; any other value must match
			// Android's email address pattern.
			if (!email.Equals("") && Android.Util.Patterns.EmailAddress.Matcher(email).Matches())
				return true;
			else
				return false;
		}

		TextView GetLegendItemView(string content)
		{
			var tv = new TextView(Activity);
			var param = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
			tv.LayoutParameters = param;
			tv.SetCompoundDrawablesWithIntrinsicBounds(Resource.Drawable.ic_legend_checked, 0, 0, 0);
			tv.CompoundDrawablePadding = DpToPx(3);
			tv.TextSize = 12;
			tv.Text = content;
			tv.SetPadding(DpToPx(3), 0, DpToPx(3), 0);
			return tv;
		}

		/// <summary>
		/// Second step of the chain, started after routes arrive; without the permission it goes
		/// straight to the speed values.
		/// </summary>
		void GetLimits()
		{
			if (MyCarWebService.Instance.IsPermitted(EMyCarPermission.SpeedThresholds))
			{
				var speedLimitsRequest = new SpeedLimitsRequest();
				speedLimitsRequest.From = Tools.ToMyCarTime(DatePicker.From.ToUniversalTime());
				speedLimitsRequest.To = Tools.ToMyCarTime(DatePicker.To.ToUniversalTime());
				speedLimitsRequest.IdVehicle = ComboBox.SelectedVehicle.IdMeasureObject;
				(Activity as MainActivity).ShowIndicator();
				(Activity as MainActivity).UpdateIndicator(0);
				MainActivity.Log(string.Format("Call VehicleId - {0}, From {1}, To {2}",
					speedLimitsRequest.IdVehicle, speedLimitsRequest.From, speedLimitsRequest.To));
				// Progress from this request is scaled into 0 to 30 on the indicator by
				// GetLimitsCOmplete.
				CacheMgr.GetSpeedLimitsAsync(speedLimitsRequest, GetLimitsCOmplete);
			}
			else
				GetParamValues();
		}

		void GetLimitsCOmplete(AppsLibrary.Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				var cRequest = (CacheRequest)request;
				if (request.RequestResult == ReqResult.Timeout)
				{
					MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Error);
					(Activity as MainActivity).HideIndicator();
					// A timeout offers to rerun this step alone, not the whole chain, so the
					// routes already loaded are kept.
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), GetLimits, null);
				}
				else
				{
					if (cRequest.RequestProgress == ReqProgress.InProgress)
					{
						MainActivity.Log("Progress - " + cRequest.ProgressInPercent.ToString("F2"));
						(Activity as MainActivity).UpdateIndicator(cRequest.ProgressInPercent * 0.3);
					}
					else
					{
						if (cRequest.ResultCode == ResultCodes.Ok)
						{
							Limits = (List<SpeedLimit>)cRequest.RequestReply;
							MainActivity.Log(($"Ok Limits Count - {Limits.Count}"));
							GetParamValues();
						}
						else
						{
							MainActivity.Log((cRequest.ResultCode.ToString()));
							(Activity as MainActivity).HideIndicator();
							MessageCenter.ShowTryAgainMessage(Activity, cRequest.ResultCode.ToString(), GetLimits, null);
						}
					}
				}
			});
		}

		void GetParamsComplete(AppsLibrary.Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				var cRequest = (CacheRequest)request;
				if (request.RequestResult == ReqResult.Timeout)
				{
					MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Error);
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), GetParamValues, null);
				}
				else
				{
					if (cRequest.RequestProgress == ReqProgress.InProgress)
					{
						MainActivity.Log("Progress - " + cRequest.ProgressInPercent.ToString("F2"));
						(Activity as MainActivity).UpdateIndicator(60 + cRequest.ProgressInPercent * 0.4);
					}
					else
					{
						if (cRequest.ResultCode == ResultCodes.Ok)
						{
							(Activity as MainActivity).UpdateIndicator(100);
							CObjParamsValues cobj = (CObjParamsValues)cRequest.RequestReply;
							MainActivity.Log(($"Ok Params Count - {cobj.Values.Count}"));
							// A range with no samples shows the no-data label and still goes on to
							// build empty series.
							LblNoData.Visibility = cobj.Times.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
							List<ValuesOfParam> vops = cobj.Values;
							Series[0].Clear();
							Series[1].Clear();
							Series[2].Clear();
							// Only the speed parameter was requested, so the first value list is
							// the speed series.
							var speedParams = (IntValuesOfParam)vops[0];
							float precision = (float)Parameter.GetPrecision(ParamTypes.Speed);
							// Limit and ID series are sampled at the same times as the speed
							// series so the three line up on the time axis.
							Series[2].GraphPoints = SetupLimitsSeries(Limits, cobj.Times);
							Series[0].GraphPoints = vops[0].GetGraphPointList(cobj.Times, precision);
							Series[1].GraphPoints = SetupIDsSeries(cobj.Times);
							g.SetSeries(Series);
							g.SetIds(Series);
							SetLegend();
							g.SetScale(Series[0].Scale);
							// The orientation is released to follow the sensor only once a graph
							// has been drawn.
							Activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Sensor;
						}
						else
						{
							MainActivity.Log((cRequest.ResultCode.ToString()));
							MessageCenter.ShowTryAgainMessage(Activity, cRequest.ResultCode.ToString(), GetParamValues, null);
						}
					}
				}
				(Activity as MainActivity).HideIndicator();
			});
		}

		void GetParamValues()
		{
			// With no vehicle chosen the chain stops quietly and only the indicator is hidden.
			if (ComboBox.SelectedVehicle == null)
			{
				(Activity as MainActivity).HideIndicator();
				return;
			}
			ParamsValuesRequest request = new ParamsValuesRequest();
			request.From = Tools.ToMyCarTime(DatePicker.From.ToUniversalTime());
			request.To = Tools.ToMyCarTime(DatePicker.To.ToUniversalTime());
			request.IdVehicle = ComboBox.SelectedVehicle.IdMeasureObject;
			CObjParams pars = CacheMgr.GetParams(ComboBox.SelectedVehicle.IdMeasureObject);
			Parameter param = pars.GetParameter(ParamTypes.Speed);
			// A vehicle without a speed parameter gets an emptied graph and legend and the no-data
			// label instead of a request.
			if (param == null)
			{
				(Activity as MainActivity).HideIndicator();
				LblNoData.Visibility = ViewStates.Visible;
				Series[0].Clear();
				Series[1].Clear();
				Series[2].Clear();
				g.SetSeries(Series);
				g.SetIds(Series);
				SetLegend();
				return;
			}
			request.IdParams.Add(param.IdParam);
			(Activity as MainActivity).ShowIndicator();
			(Activity as MainActivity).UpdateIndicator(60);
			MainActivity.Log(($"Call VehicleId - {request.IdVehicle}, From {request.From}, To {request.To}, Params - {string.Join(", ", request.IdParams.ToArray())}"));
			CacheMgr.GetParamsValuesAsync(request, GetParamsComplete);
		}

		void GetRoutes()
		{
			if (ComboBox.SelectedVehicle == null)
			{
				(Activity as MainActivity).HideIndicator();
				return;
			}
			RoutesRequest request = new RoutesRequest();
			request.From = Tools.ToMyCarTime(DatePicker.From.ToUniversalTime());
			request.To = Tools.ToMyCarTime(DatePicker.To.ToUniversalTime());
			request.VehicleId = ComboBox.SelectedVehicle.IdMeasureObject;
			(Activity as MainActivity).ShowIndicator();
			(Activity as MainActivity).UpdateIndicator(30);
			MainActivity.Log(($"Call RoutesReport  From {request.From} To {request.To}"));
			CacheMgr.GetRoutesAsync(request, GetRoutesComplete);
		}

		void GetRoutesComplete(AppsLibrary.Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				var cRequest = (CacheRequest)request;
				if (request.RequestResult == ReqResult.Timeout)
				{
					MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Error);
					(Activity as MainActivity).HideIndicator();
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), GetRoutes, null);
				}
				else
				{
					if (cRequest.RequestProgress == ReqProgress.InProgress)
					{
						MainActivity.Log("Progress - " + cRequest.ProgressInPercent.ToString("F2"));
						(Activity as MainActivity).UpdateIndicator(30 + cRequest.ProgressInPercent * 0.3);
					}
					else
					{
						if (cRequest.ResultCode == ResultCodes.Ok)
						{
							List<RouteSegment> rs = (List<RouteSegment>)cRequest.RequestReply;
							Routes = rs;
							MainActivity.Log(($"Ok Routes Count - {Routes.Count}"));
							// Limits are requested only after routes succeed, so a failure here
							// stops the chain until the user retries.
							GetLimits();
						}
						else
						{
							MainActivity.Log((cRequest.ResultCode.ToString()));
							(Activity as MainActivity).HideIndicator();
							MessageCenter.ShowTryAgainMessage(Activity, cRequest.ResultCode.ToString(), GetRoutes, null);
						}
					}
				}
			});
		}

		void GetVehicles()
		{
			(Activity as MainActivity).ShowIndicator();
			CacheMgr.GetVehiclesAsync(GetVehiclesComplete);
		}

		void GetVehiclesComplete(AppsLibrary.Request request)
		{
			var cRequest = (CacheRequest)request;
			Activity.RunSafeOnUiThread(() =>
			{
				if (request.RequestResult == ReqResult.Timeout)
				{
					MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Error);
					(Activity as MainActivity).HideIndicator();
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), GetVehicles, null);
				}
				else
				{
					if (request.ResultCode == ResultCodes.Ok)
					{
						var vehicleCObj = (CObjVehicles)cRequest.RequestReply;
						// The vehicle list is handed to the combo box; its selection handler, set
						// in SetContent, is what starts GetRoutes.
						ComboBox.Initialize(vehicleCObj.Vehicles);
					}
					else
					{
						(Activity as MainActivity).HideIndicator();
						MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), GetVehicles, null);
					}
				}
			});
		}

		void OnLandscape()
		{
			// In landscape the header is hidden to give the graph more room; it is shown again in
			// portrait.
			if (Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape)
			{
				View.FindViewById(Resource.Id.layout_header).Visibility = Android.Views.ViewStates.Gone;
			}
			else
			{
				View.FindViewById(Resource.Id.layout_header).Visibility = Android.Views.ViewStates.Visible;
			}

		}

		void SendEmail()
		{
			byte[] attachment = null;
			// The request is built once and reused; the body is refreshed on every send so it
			// names the current vehicle and range.
			if (MailRequest == null)
			{
				MailRequest = new SendMailRequest();
				MailRequest.Subject = "Wykres ograniczeń".Translate(Activity);
				MailRequest.AttachmentName = "WykresOgraniczeń.png".Translate(Activity);
			}
			// The range in the body comes from the graph's current viewport, not from the date
			// picker, so a zoomed graph reports the zoomed span.
			MailRequest.MailBody = $"Wykres ograniczeń pojazdu {ComboBox.SelectedVehicle.UniqName} - od {Tools.FromMyCarTime((int)g.VPort.Start).ToLocalTime().ToString("ddd dd MMM yyy HH:mm")} do {Tools.FromMyCarTime((int)g.VPort.End).ToLocalTime().ToString("ddd dd MMM yyy HH:mm")}";
			Graphlayout.BuildDrawingCache(true);
			// The bitmap is copied before the drawing cache is destroyed on the next line, so it
			// stays usable afterwards.
			var bitmap = Bitmap.CreateBitmap(Graphlayout.GetDrawingCache(true));
			Graphlayout.DestroyDrawingCache();
			using (MemoryStream ms = new MemoryStream())
			{
				// PNG is lossless, so the quality argument of 0 has no effect on the image.
				bitmap.Compress(Bitmap.CompressFormat.Png, 0, ms);
				attachment = ms.ToArray();
			}
			MailRequest.Attachment = attachment;
			MainActivity.Log(($"Call Email To - {MailRequest.Email}, IdVehicle - {ComboBox.SelectedVehicle.IdMeasureObject}"));
			// The send itself happens from the message dialog, which calls SendEmailComplete with
			// the result.
			MessageCenter.ShowSendEmailMessage(Activity, MailRequest, SendEmailComplete);
		}

		void SendEmailComplete(AppsLibrary.Request request)
		{
			var cRequest = (CacheRequest)request;
			Activity.RunSafeOnUiThread(() =>
			{
				if (request.RequestResult == ReqResult.Timeout)
				{
					MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Error);
					// Retrying rebuilds the attachment from the graph as it looks at that moment.
					MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), SendEmail, null);
				}
				else
				{
					if (request.ResultCode == ResultCodes.Ok)
					{
						MainActivity.Log(("Ok"));
						MessageCenter.ShowMessage(Activity, "Wiadomość wysłana");
					}
					else
					{
						MainActivity.Log((cRequest.ResultCode.ToString()));
						MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), SendEmail, null);
					}
				}
				(Activity as MainActivity).HideIndicator();
			});
		}

		/// <summary>
		/// Called once per inflated layout, so each event handler is attached only once.
		/// </summary>
		void SetContent(View fragmentLayout)
		{
			g = fragmentLayout.FindViewById<LimitsGraph>(Resource.Id.graph);
			g.Initialize();
			Series = new GraphView2.GraphSeries[3];
			// Speed and limit series share this scale so both lines use the same speed axis.
			var speedScale = new GraphView2.Scale(new Parameter() { IdParamType = (int)ParamTypes.Speed });
			Series[0] = new GraphView2.GraphSeries(speedScale, "Prędkość");
			// The route ID series has its own fixed 0 to 5 scale and is hidden; it only carries
			// IDs for the graph's driver colouring.
			Series[1] = new GraphView2.GraphSeries(new GraphView2.Scale() { ScaleConfig = new GraphView2.Scale.ScaleValues() { MinWalue = 0, MaxValue = 5, Values = new string[0] }, Color = Color.Green }, "RSID");
			Series[1].IsVisible = false;
			Series[2] = new GraphView2.GraphSeries(speedScale, "Limit");
			Graphlayout = fragmentLayout.FindViewById<View>(Resource.Id.root);
			DatePicker = (MyCarDatePicker)fragmentLayout.FindViewById<MyCarDatePicker>(Resource.Id.myCarDate);
			LblNoData = fragmentLayout.FindViewById<TextView>(Resource.Id.lblNoData);
			var header = fragmentLayout.FindViewById<HeaderView>(Resource.Id.headerView);
			header.RightBtnClick += (object sender, EventArgs e) => { BtnSendEmail(); };
			ComboBox = (VehicleComboBox)fragmentLayout.FindViewById<VehicleComboBox>(Resource.Id.cbVehicles);
			ComboBox.VehicleSelected += (object sender, EventArgs e) => { GetRoutes(); };
			DatePicker = (MyCarDatePicker)fragmentLayout.FindViewById<MyCarDatePicker>(Resource.Id.myCarDate);
			DatePicker.DateChanged += (object sender, MyCarDatePicker.DatePickerEventArgs e) => { GetRoutes(); };
		}

		void SetLegend()
		{
			// Rebuilt from scratch after every load so it lists only the drivers present in the
			// current data.
			var legend = (LinearLayout)View.FindViewById<LinearLayout>(Resource.Id.layout_legend);
			legend.RemoveAllViews();
			List<long> drivers = new List<long>(g.Drivers.Keys);
			foreach (var d in drivers)
			{
				string name;
				// Driver key 0 means no route matched the sample and is shown as unassigned.
				if (d == 0)
					name = GetString(Resource.String.unassigned);
				else
				{
					var person = CacheMgr.GetPerson(-1, d);
					// A driver not found in the cache is shown by raw ID, for example "ID: 42".
					name = person != null ? person.GetFullName() : "ID: " + d;
				}
				TextView tb = GetLegendItemView(name);
				var drawables = tb.GetCompoundDrawables();
				foreach (var drawable in drawables)
				{
					if (drawable != null)
						drawable.SetColorFilter(new PorterDuffColorFilter(g.Drivers[d].Color, PorterDuff.Mode.SrcIn));
				}
				legend.AddView(tb);
			}
		}

		/// <summary>
		/// For each time the last segment in Routes whose open interval (StartTime, StopTime)
		/// strictly contains it wins; times on a segment boundary or outside all segments get 0.
		/// Each time is also recorded in g.IDs with the same ID.
		/// </summary>
		List<GraphView2.GraphPoint> SetupIDsSeries(List<int> times)
		{
			var vops = new List<GraphView2.GraphPoint>();
			g.IDs.Clear();

			for (var i = 0; i < times.Count; i++)
			{
				var time = times[i];
				var id = (float)0;
				var rid = (Int64)0;

				foreach (var rs in Routes)
				{
					if (time > rs.StartTime && time < rs.StopTime)
					{
						id = rs.RFID;
						rid = rs.RFID;
					}
				}
				vops.Add(new GraphView2.GraphPoint(time, id));
				g.IDs.Add(time, rid);
			}
			return vops;
		}

		/// <summary>
		/// For each time the last limit in the list with Start &lt;= time &lt; Stop wins, otherwise
		/// 0: with [100, 200) at 50 and [150, 300) at 70, time 160 gives 70, time 200 gives 70 and
		/// time 300 gives 0.
		/// </summary>
		List<GraphView2.GraphPoint> SetupLimitsSeries(List<SpeedLimit> limits, List<int> times)
		{
			var vops = new List<GraphView2.GraphPoint>();

			for (var i = 0; i < times.Count; i++)
			{
				var time = times[i];
				var limit = (float)0;

				foreach (var sl in limits)
				{
					if (time >= sl.Start && time < sl.Stop)
						limit = (float)sl.Limit;
				}
				vops.Add(new GraphView2.GraphPoint(time, limit));
			}
			return vops;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Retaining the instance keeps fields across configuration changes, so the cached
			// layout and loaded data survive rotation.
			RetainInstance = true;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{

			// The layout is inflated once and reused on later calls, keeping the graph and its
			// series intact across rotation.
			if (fragmentLayout == null)
			{
				fragmentLayout = inflater.Inflate(Resource.Layout.fragment_limits_graph, container, false);
				SetContent(fragmentLayout);
			}
			return fragmentLayout;

		}

		public override void OnResume()
		{
			base.OnResume();
			OnLandscape();
			// Vehicles are fetched only the first time; later resumes keep the current selection
			// and graph.
			if (!ComboBox.Initialized)
				GetVehicles();
		}
	}
}
