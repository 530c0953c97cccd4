/*
 * Shows one alarm entry: it fills a layout with the driver, date and time, address, trigger name
 * and title taken from CurrentItem and AlertKind, embeds a map child fragment, and offers street
 * view and save-area shortcuts. SetContent runs once, when the layout is first inflated, and ends
 * by starting an async fetch of alarm parameters. When that fetch completes, GetDesc replaces the
 * generic trigger name with a full sentence. OnStart adds the map child once, and each OnResume
 * marks the alarm as read and looks for a cached area that contains the alarm position.
 * Coordinates in CurrentItem are integers scaled by one million and are divided back to degrees
 * wherever they are used.
 */
using System;
using System.Collections.Generic;
using AppsLibrary;
using AppsLibrary.Cache;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Autolog.Requests;
using DataObjects;
using MyCar.Shared.Extensions;
using TTools.Log;
using AppsLibrary.Communication.MyCarWebService;
using Trigger = DataObjects.Trigger;
using Rect = Android.Graphics.Rect;

namespace MyCar.Droid
{
    /// <summary>
    /// Constructed with the alarm and the list it came from; the parameterless constructor leaves
    /// CurrentItem null, while SetContent, OnStart and OnResume all read it.
    /// </summary>
    public class FragmentAlarmDetails : BaseFragment
    {
        public override string Name { get; set; } = "Szczegóły powiadomienia";

        public enum DetailsType
        {
            Newplace,
            Notification,
            Alarm
        }

        /// <summary>
        /// Border width in pixels, converted from 2 dp once per instance and shared by both bitmap
        /// helpers.
        /// </summary>
        private int Stroke = DisplayDimens.dpToPx(2);
        public AlarmObj CurrentItem;
        public AlarmUserType AlertKind;

        private ImageView streetview;
        /// <summary>
        /// Stays null until OnStart adds the map child; the map-type radio handler checks it before
        /// use.
        /// </summary>
        FragmentAlarmDetailsMap fragTwo;
        private View FragmentContarier;
        private View fragmentLayout;
        private TextView alarmDesc;
        private TextView AreaName;
        private TextView SaveArea;


        public FragmentAlarmDetails(AlarmObj currentItem, AlarmUserType alertKind)
        {
            CurrentItem = currentItem;
            AlertKind = alertKind;
        }

        public FragmentAlarmDetails() : base()
        {

        }

        /// <summary>
        /// Plain field holder; Desc is a string resource id rather than text.
        /// </summary>
        public class AlarmDetails
        {
            public DetailsType DetType;

            public string Address;
            public string City;
            public string Street;
            public string Postal;
            public int Desc = Resource.String.alarm_onboard_ignition_unplugged;
            public string Title = "";
            public string AreaName;
            public int AreaRadius;
            public string PersonName;
            public int IdPerson;
            public long RFID;
            public int IdArea;
            public double Latitude;
            public double Longitude;
            public int Time;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The inflated view is kept in a field, so SetContent and its event handlers are wired
            // only on the first call.
            if (fragmentLayout == null)
            {
                fragmentLayout = inflater.Inflate(Resource.Layout.fragment_info_dialog, container, false);
                SetContent(fragmentLayout);
            }
            return fragmentLayout;
        }

        public void SetContent(View fragmentLayout)
        {
            FragmentContarier = fragmentLayout.FindViewById(Resource.Id.container);
            ImageView driverImage = (ImageView)fragmentLayout.FindViewById(Resource.Id.driverImage);
            TextView driverName = (TextView)fragmentLayout.FindViewById(Resource.Id.driverName);

            // Driver photo and name need the SchedulerView permission; without it they are hidden
            // with Invisible, so they still take up layout space.
            if (MyCarWebService.Instance.IsPermitted(EMyCarPermission.SchedulerView))
            {
                driverImage.SetImageBitmap(GetPersonBitmap(new Person()
                { IdPerson = CurrentItem.IdPerson, RFID = CurrentItem.RFID, HavePhoto = true}.GetPhoto(Activity)));
                // Choice of label: no person and no RFID shows the not-signed-in text; RFID only
                // shows the raw number, e.g. IdPerson 0 and RFID 123456 shows "123456"; otherwise
                // the cached person's full name is used.
                if (CurrentItem.IdPerson <= 0 && CurrentItem.RFID <= 0)
                {
                    driverName.SetText(Resource.String.not_signed_in);
                }
                else if (CurrentItem.IdPerson <= 0)
                {
                    driverName.Text = CurrentItem.RFID.ToString();
                }
                else
                {
                    Person person = CacheMgr.GetPerson(CurrentItem.IdPerson);
                    driverName.Text = person.GetFullName();
                }
            }
            else
            {
                driverName.Visibility = ViewStates.Invisible;
                driverImage.Visibility = ViewStates.Invisible;
            }

            SaveArea = (TextView)fragmentLayout.FindViewById(Resource.Id.saveArea);
            AreaName = fragmentLayout.FindViewById<TextView>(Resource.Id.areaName);
            // Creating an area from this alarm needs the AreasEdit permission; GetDesc and
            // CheckArea may hide the button again later.
            if (!MyCarWebService.Instance.IsPermitted(EMyCarPermission.AreasEdit))
                SaveArea.Visibility = ViewStates.Gone;
            else
            {
                SaveArea.Visibility = ViewStates.Visible;
                SaveArea.Click += (sender, e) =>
                {
                    var areaFragment = new FragmentAreaEdit();
                    // The new area is seeded with two points: the alarm position, and the same
                    // position moved by 0.001 in the second argument (longitude). Both are passed
                    // longitude first and converted to degrees.
                    areaFragment.Area = new Area();
                    areaFragment.Area.IdAreaType = 3;
                    areaFragment.Area.Points.Add(new AreaPointObj(1, CurrentItem.Longitude / 1000000.0, CurrentItem.Latitude / 1000000.0));
                    areaFragment.Area.Points.Add(new AreaPointObj(2, CurrentItem.Longitude / 1000000.0 + 0.001, CurrentItem.Latitude / 1000000.0));
                    areaFragment.FromStops = true;
                    (this.Activity as MainActivity).ReplaceFragment(areaFragment);
                };
            }

            TextView txtDate = (TextView)fragmentLayout.FindViewById(Resource.Id.txtDate);
            TextView txtTime = (TextView)fragmentLayout.FindViewById(Resource.Id.txtTime);
            // Time is converted from the server format with FromMyCarTime, then to local time, and
            // split into day.month.year and 24-hour hours:minutes.
            DateTime dateTime = CurrentItem.Time.FromMyCarTime().ToLocalTime();
            txtDate.Text = dateTime.ToString("dd.MM.yyyy");
            txtTime.Text = dateTime.ToString("HH:mm");

            alarmDesc = (TextView)fragmentLayout.FindViewById(Resource.Id.alarmDesc);
            // A generic trigger name is shown until AlarmParamsComplete replaces it with the text
            // built by GetDesc.
            alarmDesc.SetText(TriggerFactory.CreateTrigger(CurrentItem.Type).GetTriggerName());
            HeaderView titleView = (HeaderView)fragmentLayout.FindViewById(Resource.Id.title);
            // Only the three listed kinds change the header; any other kind keeps the title from
            // the layout.
            switch (AlertKind)
            {
                case AlarmUserType.KeepAlarm:
                    titleView.SetText(Resource.String.alarms_observed);
                    break;
                case AlarmUserType.MainAlarm:
                    titleView.SetText(Resource.String.alarm_type_I);
                    break;
                case AlarmUserType.SmallAlarm:
                    titleView.SetText(Resource.String.alarm_type_II);
                    break;
                default:
                    break;
            }

            TextView txtAddress = (TextView)fragmentLayout.FindViewById(Resource.Id.txtAddress);
            txtAddress.Text = CurrentItem.Address;

            streetview = (ImageView)fragmentLayout.FindViewById(Resource.Id.streetview);
            // Corner radius is 6.4% of screen width, e.g. a 1080 px wide screen gives (int)69.12 =
            // 69 px.
            int x = (int)(DisplayDimens.ScreenWidth * 0.064);

            streetview.SetImageBitmap(GetRoundedCornerBitmap(BitmapFactory.DecodeResource(Resources, Resource.Drawable.map_360_icon), x));
            streetview.Click += (sender, e) =>
            {
                (this.Activity as MainActivity).ReplaceFragment(new FragmentStreetView(new LatLng(CurrentItem.Latitude / 1000000d, CurrentItem.Longitude / 1000000d)));
            };

            RadioGroup radioGroup = fragmentLayout.FindViewById<RadioGroup>(Resource.Id.group);
            // Until the map child exists, a change here is ignored. The child may never be added
            // when OnStart skips the map.
            radioGroup.CheckedChange += (sender, e) =>
            {
                if (fragTwo == null)
                {
                    return;
                }
                switch (e.CheckedId)
                {
                    case Resource.Id.radioPlan:
                        fragTwo.SetMapType(GoogleMap.MapTypeNormal);
                        break;
                    case Resource.Id.radioSat:
                        fragTwo.SetMapType(GoogleMap.MapTypeSatellite);
                        break;
                    default:
                        break;
                }
            };
            // Started last, so alarmDesc, SaveArea and AreaName are already assigned when the
            // completion callback uses them.
            AlarmParams();
        }

        /// <summary>
        /// Builds a Polish sentence prefixed with the vehicle's unique name, which is empty when
        /// the vehicle is not cached. Only the first parameter is read. As the texts show,
        /// AlarmValue is used as the limit and MeasureValue as the recorded value. Unlisted trigger
        /// types get a dash placeholder.
        /// </summary>
        public string GetDesc(List<AlarmParam> param, Trigger tr)
        {
            Vehicle v = CacheMgr.GetVehicle(CurrentItem.IdVehicle);
            string vUniqName = "";
            if (v != null)
            {
                vUniqName = v.UniqName;
            }

            switch (CurrentItem.Type)
            {
                case TriggerType.UnplugIgnition:
                    return $"{vUniqName} Odłączono urządzenie iTek od zasilania.";
                case TriggerType.EmptyPosition:
                    return $"{vUniqName} Urządzenie straciło sygnał pozycji GPS.";
                case TriggerType.Ignition:
                    return vUniqName + " Uruchomienie Pojazdu.";
                case TriggerType.Towing:
                    return vUniqName + " " + "Pojazd jest holowany !";
                case TriggerType.SpeedLimitExceedSpeedLimit:
                    // The limit value is printed only when AlarmValue is present. F0 rounds to
                    // whole units, e.g. 57.6 becomes "58".
                    if (param != null && param.Count > 0)
                    {
                        if (param[0].AlarmValue.HasValue)
                            return $"{vUniqName} Przekroczono prędkość {param[0].AlarmValue:F0} km/h, zarejestrowano {param[0].MeasureValue:F0} km/h.";
                        else
                            return $"{vUniqName} Przekroczono dozwoloną prędkość, zarejestrowano {param[0].MeasureValue:F0} km/h.";
                    }
                    else
                        return $"{vUniqName} Przekroczenie dozwolonej prędkości";
                // This branch and the low-power branch fall back to a text without values when
                // the reply carries no parameter.
                case TriggerType.SpeedLimitExceed:
                    if (param == null || param.Count == 0)
                        return $"{vUniqName} Przekroczenie dozwolonej prędkości";
                    // With a trigger, the margin printed is the trigger's SpeedTreshold. Without
                    // one, the margin is recorded minus allowed, e.g. 73 recorded and 50 allowed
                    // gives 23.
                    if (tr != null)
                    {
                        TriggerSpeedLimitExceed trspdle = tr as TriggerSpeedLimitExceed;
                        return $"{vUniqName} Przekroczono dozwoloną ({param[0].AlarmValue:F0} km/h) prędkość o ponad {trspdle.Params.SpeedTreshold:F0} km/h, ({param[0].MeasureValue:F0} km/h).";
                    }
                    else
                        return $"{vUniqName} Przekroczono dozwoloną ({param[0].AlarmValue:F0} km/h) prędkość o {param[0].MeasureValue - param[0].AlarmValue:F0} km/h, ({param[0].MeasureValue:F0} km/h).";

                case TriggerType.LowPower:
                    if (param == null || param.Count == 0)
                        return $"{vUniqName} Spadek napięcia zasilania.";
                    return $"{vUniqName} Spadek napięcia zasilania poniżej {param[0].AlarmValue:F1} V, zarejestrowano {param[0].MeasureValue:F1} V.";
                // Besides returning text, this hides the save-area button and shows the area name,
                // because the alarm already refers to an existing area.
                case TriggerType.Area:
                    if (tr != null)
                    {
                        TriggerEntryArea trEntrArea = tr as TriggerEntryArea;
                        Area trAreaValue = CacheMgr.GetArea(trEntrArea.Params.AreaID);
                        SaveArea.Visibility = ViewStates.Gone;
                        AreaName.Text = '"' + trAreaValue.Name + '"';
                        return $"{vUniqName} Wjazd do obszaru \"{trAreaValue.Name}\".";
                    }
                    return $"{vUniqName} Wjazd do obszaru.";
                case TriggerType.Region:
                    if (tr != null)
                    {
                        TriggerRegionChange trRegChng = tr as TriggerRegionChange;
                        // The Enter flag picks the entry or exit wording.
                        return $"{vUniqName} {(trRegChng.Param.Enter ? "Wjazd do" : "Wyjazd z")} miejscowości: {trRegChng.Param.Name}.";
                    }
                    return $"{vUniqName} Wyjazd z/Wjazd do miejscowości.";
                default:
                    return "----------";
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            // When either coordinate equals 361000000 (361 after scaling), no map child is added,
            // and the map-type radio stays inert.
            if (CurrentItem.Latitude == 361000000 || CurrentItem.Longitude == 361000000)
            {
                return;
            }
            // The child is added only once; fragTwo keeps its value across stop and start, so
            // returning to this fragment does not add a second map.
            if (fragTwo == null)
            {
                FragmentManager fragments = this.ChildFragmentManager;
                FragmentTransaction childFtx = fragments.BeginTransaction();
                FragmentTransaction ftx = fragments.BeginTransaction();
                // Same one-million scaling as elsewhere, written as a multiplication.
                fragTwo = new FragmentAlarmDetailsMap(new LatLng(CurrentItem.Latitude * 0.000001, CurrentItem.Longitude * 0.000001));
                Bundle bundle = new Bundle();
                bundle.PutBoolean("shouldYouCreateAChildFragment", false);
                fragTwo.Arguments = bundle;
                childFtx.Add(Resource.Id.container, fragTwo);
                childFtx.Commit();
            }
        }

        public override void OnStop()
        {
            base.OnStop();
        }

        /// <summary>
        /// Runs on every resume, so a failed read-mark is retried on the next return to this
        /// fragment as long as Readed is still false.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            SetAlarmReaded();
            CheckArea();
        }

        /// <summary>
        /// Uses the first cached area that contains the position, then stops. If no area contains
        /// it, the button and label keep whatever state they had.
        /// </summary>
        private void CheckArea()
        {
            CObjAreas areas = CacheMgr.GetAreas();
            foreach (Area area in areas.Areas)
            {
                if (AreaTester.InArea(area, CurrentItem.Latitude / 1000000d, CurrentItem.Longitude / 1000000d))
                {
                    SaveArea.Visibility = ViewStates.Gone;
                    AreaName.Text = '"' + area.Name + '"';
                    return;
                }
            }
        }

        /// <summary>
        /// A request goes out only for an unread alarm; retries call this method again and build a
        /// new request.
        /// </summary>
        private void SetAlarmReaded()
        {
            AlarmReadedRequest request = new AlarmReadedRequest();
            if (!CurrentItem.Readed)
            {
                request.IdAlarm = CurrentItem.ID;
                request.ListType = AlertKind;
                CacheMgr.SetAlarmReadedAsync(request, SetAlarmReadedComplete);
            }
        }

        /// <summary>
        /// A timeout and a non-success result both offer a retry. Only success sets Readed, which
        /// stops further requests on later resumes.
        /// </summary>
        private void SetAlarmReadedComplete(Request request)
        {
            this.Activity.RunSafeOnUiThread(() =>
            {
                CacheRequest r = (CacheRequest)request;
                if (request.RequestResult == ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Warning);
                    this.Activity.ShowTryAgainMessage(request.RequestResult.ToString(), () =>
                    {
                        SetAlarmReaded();
                    });
                    return;
                }
                if (request.ResultCode == ResultCodes.Success)
                {
                    CurrentItem.Readed = true;
                }
                else
                {
                    this.Activity.ShowTryAgainMessage(request.ResultCode.ToString(), () =>
                    {
                        SetAlarmReaded();
                    });
                }
            });
        }

        /// <summary>
        /// Crops the photo into a circle: a filled circle is drawn first, then SrcIn draws the
        /// scaled photo only where the circle is, then a ring of width Stroke is drawn on top. A
        /// null photo returns null.
        /// </summary>
        public Bitmap GetPersonBitmap(Bitmap bitmap)
        {
            if (bitmap == null)
                return null;
            DisplayMetrics metrics = new DisplayMetrics();
            this.Activity.WindowManager.DefaultDisplay.GetMetrics(metrics);
            int size = (int)Resources.GetDimension(Resource.Dimension.AlarmIconSize);
            Bitmap output = Bitmap.CreateBitmap(size, size,
                Bitmap.Config.Argb8888);
            Canvas canvas = new Canvas(output);
            Color color = Color.Blue;
            Paint paint = new Paint();
            Rect rect = new Rect(0, 0, size, size);
            Rect src = new Rect(0, 0, bitmap.Width, bitmap.Height);
            paint.AntiAlias = true;
            canvas.DrawARGB(0, 0, 0, 0);
            paint.Color = color;
            canvas.DrawCircle(size / 2,
                size / 2, size / 2, paint);
            paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.SrcIn));
            canvas.DrawBitmap(bitmap, src, rect, paint);
            float stroke = Stroke;
            float halfStroke = stroke / 2f;

            Paint strokePaint = new Paint(PaintFlags.AntiAlias);
            strokePaint.SetStyle(Paint.Style.Stroke);
            strokePaint.StrokeWidth = (float)(stroke);
            strokePaint.Color = Resources.GetColor(Resource.Color.primary_dark);
            // The stroke is centred on its path, so it is inset by half its width. For example,
            // size 100 and stroke 6 give 3..97, so the ring's outer edge lies exactly on the
            // bitmap edge.
            RectF strokeRect = new RectF(halfStroke, halfStroke, size - halfStroke, size - halfStroke);
            canvas.DrawArc(strokeRect, 0f, 360f, true, strokePaint);

            return output;
        }

        /// <summary>
        /// Same approach as GetPersonBitmap with a rounded rectangle of radius pixels. The output
        /// keeps the input size, and the fill shape is inset 2.5 px.
        /// </summary>
        public Bitmap GetRoundedCornerBitmap(Bitmap bitmap, int pixels)
        {
            Bitmap output = Bitmap.CreateBitmap(bitmap.Width, bitmap.Height,
                Bitmap.Config.Argb8888);
            Canvas canvas = new Canvas(output);
            Color color = Color.Blue;
            Paint paint = new Paint();
            Rect rect = new Rect(0, 0, bitmap.Width, bitmap.Height);
            RectF rectF = new RectF(2.5f, 2.5f, bitmap.Width - 2.5f, bitmap.Height - 2.5f);

            float roundPx = pixels;
            paint.AntiAlias = true;
            canvas.DrawARGB(0, 0, 0, 0);
            paint.Color = color;
            canvas.DrawRoundRect(rectF, roundPx, roundPx, paint);
            paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.SrcIn));
            canvas.DrawBitmap(bitmap, rect, rect, paint);

            float stroke = Stroke;
            float halfStroke = stroke / 2f;

            Paint strokePaint = new Paint(PaintFlags.AntiAlias);
            strokePaint.SetStyle(Paint.Style.Stroke);
            strokePaint.StrokeWidth = (float)(stroke);
            strokePaint.Color = Resources.GetColor(Resource.Color.primary_dark);
            RectF strokeRect = new RectF(halfStroke, halfStroke, bitmap.Width - halfStroke, bitmap.Height - halfStroke);
            canvas.DrawRoundRect(strokeRect, roundPx, roundPx, strokePaint);


            return output;
        }

        /// <summary>
        /// Shows the busy indicator and requests the areas list; the completion hides it again and
        /// offers a retry on timeout or failure.
        /// </summary>
        private void GetAreas()
        {
            (this.Activity as MainActivity).ShowIndicator();
            CacheMgr.GetAreasAsync(GetAreasComplete);
        }

        private void GetAreasComplete(Request request)
        {
            this.Activity.RunSafeOnUiThread(() =>
            {
                (this.Activity as MainActivity).HideIndicator();
                CacheRequest r = (CacheRequest)request;
                if (request.RequestResult == ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Warning);
                    this.Activity.ShowTryAgainMessage(request.RequestResult.ToString(), () =>
                    {
                        GetAreas();
                    });
                    return;
                }
                if (r.ResultCode == ResultCodes.Success)
                {
                    CObjAreas conv = (CObjAreas)r.RequestReply;
                    foreach (Area area in conv.Areas)
                    {
                    }
                }
                else
                {
                    this.Activity.ShowTryAgainMessage(((CacheRequest)r).ResultCode.ToString(), () =>
                    {
                        GetAreas();
                    });
                }
            });
        }

        /// <summary>
        /// Location.DistanceBetween writes the distance in metres into the first array slot, and
        /// that value is returned.
        /// </summary>
        private double GetDistanceBetween(LatLng startPosition, LatLng stopPosition)
        {
            float[] resultDistance = new float[1];
            Android.Locations.Location.DistanceBetween(startPosition.Latitude,
                startPosition.Longitude, stopPosition.Latitude,
                stopPosition.Longitude, resultDistance);
            return resultDistance[0];
        }

        /// <summary>
        /// The indicator is shown here and hidden at the start of the completion, whatever the
        /// result.
        /// </summary>
        private void AlarmParams()
        {
            CacheMgr.AlarmParamsAsync(CurrentItem.ID, AlarmParamsComplete);
            (this.Activity as MainActivity).ShowIndicator();
        }

        /// <summary>
        /// A timeout or failure offers a retry through AlarmParams, which shows the indicator
        /// again. On success the trigger is looked up by IdTrigger and may be null; GetDesc then
        /// falls back to texts without trigger details.
        /// </summary>
        private void AlarmParamsComplete(Request request)
        {
            this.Activity.RunSafeOnUiThread(() =>
            {
                (this.Activity as MainActivity).HideIndicator();
                CacheRequest r = (CacheRequest)request;
                if (r.RequestResult == ReqResult.Timeout)
                {
                    this.Activity.ShowTryAgainMessage(request.RequestResult.ToString(), () =>
                    {
                        this.AlarmParams();
                    });
                    return;
                }
                if (r.ResultCode == ResultCodes.Success)
                {
                    AlarmParamsReply conv = (AlarmParamsReply)r.RequestReply;
                    alarmDesc.Text = GetDesc(conv.ParamsList, CacheMgr.GetTriggerByID(CurrentItem.IdTrigger));
                }
                else
                {
                    this.Activity.ShowTryAgainMessage(request.ResultCode.ToString(), () =>
                    {
                        AlarmParams();

                    });
                }
            });
        }
    }
}
