/*
 * Extension helpers used across the app: unit conversion and UI-thread calls, enum flag tests,
 * time formatting, and mapping between vehicle and start/stop notification states. Others build
 * labels, photos and trigger names for people, areas and triggers, turn parameter samples into
 * graph points, and turn route segments into table rows. There are also string resource lookup by
 * name and map bounds and distance conversions. Many of them read cached data through CacheMgr,
 * and the MainActivity wrappers do nothing when the activity is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AppsLibrary;
using AppsLibrary.Cache;
using AppsLibrary.Fragments;
using Autolog.Requests;
using DataObjects;
using static MyCar.Droid.GraphView2;

namespace MyCar.Droid
{
    public static class AppExtensions
    {
        /// <summary>
        /// Throws ArgumentException unless T is an enum, and also when withFlags is true and T
        /// lacks FlagsAttribute.
        /// </summary>
        private static void CheckIsEnum<T>(bool withFlags)
        {
            if (!typeof(T).IsEnum)
                throw new ArgumentException(String.Format("Type '{0}' is not an enum", typeof(T).FullName));
            if (withFlags && !Attribute.IsDefined(typeof(T), typeof(FlagsAttribute)))
                throw new ArgumentException(String.Format("Type '{0}' doesn't have the 'Flags' attribute", typeof(T).FullName));
        }
        public static int DpToPx(Context activity, int dp)
        {
            float density = activity.Resources.DisplayMetrics.Density;
            // Unlike DisplayDimens.dpToPx, this reads the density from the given context on each
            // call.
            return (int)(dp * density + 0.5f);
        }

        public static void HideIndicator(this MainActivity activity)
        {
            if (activity == null) return;
            activity.HideIndicatorMethod();
        }

        public static bool IsFlagSet<T>(this T value, T flag) where T : struct
        {
            // The struct constraint lets non-enum types through, so T is checked at run time.
            CheckIsEnum<T>(withFlags: true);
            // Both values are widened to long, so any underlying enum type works.
            long lValue = Convert.ToInt64(value);
            long lFlag = Convert.ToInt64(flag);
            // True if any bit of flag is set in value, so a flag with several bits matches when
            // only some of them are set; a zero flag gives false.
            return (lValue & lFlag) != 0;
        }
        public static void RunSafeOnUiThread(this Activity activity, Action action)
        {
            if (activity == null) return;
            activity.RunOnUiThread(action);
        }

        public static void ShowIndicator(this MainActivity activity)
        {
            if (activity == null) return;
            activity.ShowIndicatorMethod();
        }
        public static string TimerFormat(this int time)
        {
            // Splits seconds into hours, minutes and seconds: 3725 gives 01:02:05. Negative input
            // keeps its sign only on the hours, with minutes and seconds made positive, so -3725
            // gives -01:02:05.
            int hours = time / 3600;
            int minutes = time % 3600 / 60;
            int seconds = time % 3600 % 60;
            return string.Format("{0:00}:{1:00}:{2:00}", hours, Math.Abs(minutes), Math.Abs(seconds));
        }
        public static string Underline(this string text)
        {
            // The text is parsed as HTML inside u tags and the result's string form is returned,
            // so HTML entities in the input, such as &amp;, come back decoded.
            return Android.Text.Html.FromHtml("<u>" + text + "</u>").ToString();
        }
        public static void UpdateIndicator(this MainActivity activity, double progress)
        {
            if (activity == null) return;
            activity.UpdateIndicatorMethod(progress);
        }
    }
    public static class CommunicationObjectsExtensions
    {
        public static StartStopNotifyState ChangeState(this StartStopNotifyState alarmState, VehicleState state)
        {
            // A pending SetStart or SetStop request becomes Confirmed whatever the vehicle state
            // is. Otherwise Go maps to SetStart and Stop to SetStop, and any other state gives the
            // cast value -1.
            if (alarmState == StartStopNotifyState.SetStop || alarmState == StartStopNotifyState.SetStart)
            {
                return StartStopNotifyState.Confirmed;
            }
            if (state == VehicleState.Go)
            {
                return StartStopNotifyState.SetStart;
            }
            else if (state == VehicleState.Stop)
            {
                return StartStopNotifyState.SetStop;
            }
            return (StartStopNotifyState)(-1);
        }
        public static string GetAddress(this Area area)
        {
            // Info is expected to hold three '|'-separated parts. An empty first or second part is
            // dropped together with its separator: "A|B|C" becomes "A, B C" and "|B|C" becomes "B
            // C". Any other count of parts just turns each '|' into ','.
            string[] info = area.Info.Split('|');
            if (info != null && info.Length == 3)
            {
                return String.Format("{0}{1}{2}", info[0] == "" ? "" : info[0] + ", ", info[1] == "" ? "" : info[1] + " ", info[2]).Trim();
            }
            return area.Info.Replace("|", ",").Trim();
        }
        public static VehicleState GetFromStartStopNotify(this VehicleState state, StartStopNotifyState notifyState)
        {
            // Only SetStart and SetStop move the state on, to Starting or Stopping; every other
            // notification keeps the current state.
            switch (notifyState)
            {
                case StartStopNotifyState.SetStart:
                    return VehicleState.Starting;
                case StartStopNotifyState.SetStop:
                    return VehicleState.Stopping;
            }
            return state;
        }
        public static string GetFullDesc(this Area area)
        {
            // The name in double quotes followed by the formatted address, for example "Home" A, B
            // C.
            return "\"" + area.Name + "\" " + area.GetAddress();
        }
        public static string GetFullName(this Person person, Context ctx = null)
        {
            // The checks run in this order. A positive IdPerson gives the full name; -1 is the
            // all-persons entry; a non-positive id with no positive RFID is an unidentified
            // driver; any other person is shown by RFID. Without a context, fixed Polish texts
            // replace the resource strings.
            if (person != null)
            {
                if (person.IdPerson > 0)
                    return person.Name + " " + person.LastName;
                if (person.IdPerson == -1)
                {
                    if (ctx == null) return "Wszystkie osoby";
                    return ctx.Resources.GetString(Resource.String.RinkinioInfoMgr_All_Person);
                }
                if (person.IdPerson <= 0 && person.RFID <= 0)
                {
                    if (ctx == null) return "Niezidentyfikowany kierowca";
                    return ctx.Resources.GetString(Resource.String.unidentifieddriver);
                }
                return "ID: " + person.RFID.ToString();
                
            }
            return null;
        }
        public static List<GraphPoint> GetGraphPointList(this ValuesOfParam param, List<int> times, float precision)
        {
            List<GraphPoint> list = new List<GraphPoint>();
            // Builds one point per entry in times, with X the time and Y the scaled value. Empty
            // times, or a parameter type not handled below, gives an empty list.
            if (times.Count == 0) return list;
            int lastTime = times[0];
            switch (param.Type)
            {
                case ValuesOfParam.TypeOfParam.Binary:
                    var bparam = (BinaryValuesOfParam)param;
                    for (int t = 0; t < times.Count; t++)
                    {
                        int time = times[t];
                        float v = 0;
                        // All ranges are scanned, so when several [From, To] ranges hold the time
                        // the last one wins. A time in no range gives 0.
                        foreach (var value in bparam.Values)
                        {
                            if (time >= value.From && time <= value.To)
                            {
                                v = value.Value ? 1 : 0;
                            }
                        }
                        list.Add(new GraphPoint(time, v));
                    }
                    break;
                case ValuesOfParam.TypeOfParam.Int:
                    var iparam = (IntValuesOfParam)param;
                    for (int t = 0; t < times.Count; t++)
                    {
                        int time = times[t];
                        // Int, Long and Short values are read at the same index as times, so their
                        // value lists must be at least as long as times.
                        int val = iparam.Values[t];
                        float v = (float)(val * precision);
                        // Int32.MaxValue marks a missing sample: the previous point's Y is
                        // repeated, or 0 is used for the first point.
                        if (val == Int32.MaxValue)
                            v = t > 0 ? list.Last().Y : 0;
                        list.Add(new GraphPoint(time, v));
                    }
                    break;
                case ValuesOfParam.TypeOfParam.Long:
                    var lparam = (LongValuesOfParam)param;
                    for (int t = 0; t < times.Count; t++)
                    {
                        int time = times[t];
                        list.Add(new GraphPoint(time, (float)(lparam.Values[t] * precision)));
                    }
                    break;
                case ValuesOfParam.TypeOfParam.Short:
                    var sParam = (ShortValuesOfParam)param;
                    for (int t = 0; t < times.Count; t++)
                    {
                        int time = times[t];
                        list.Add(new GraphPoint(time, (float)(sParam.Values[t] * precision)));
                    }
                    break;
            }
            return list;
        }
        public static Parameter GetParameter(this CObjParams param, Alfa.DataTypes.ParamTypes paramType)
        {
            // Linear search that returns the first parameter whose type id matches, or null.
            foreach (var pom in param.Params)
            {
                if (pom.IdParamType == (int)paramType)
                    return pom;
            }
            return null;
        }
        public static void GetPersonPhoto(this ImageView image, Person person, int idPerson, long rfid = 0)
        {
            // Same order of checks as GetPhoto. -1 gets the generic person image, a non-positive
            // id with an RFID gets the card image, and one without gets the driver image. Person
            // is read only for a positive id, so it may be null in the other cases.
            if (idPerson == -1)
                image.SetImageResource(Resource.Drawable.person);
            else if (idPerson <= 0 && (rfid > 0))
                image.SetImageResource(Resource.Drawable.carddriver);
            else if (idPerson <= 0 && (rfid <= 0))
                image.SetImageResource(Resource.Drawable.driver);
            else
            {
                if (person.HavePhoto)
                {
                    // The photo bitmap for a positive id comes from CacheMgr.
                    image.SetImageBitmap(CacheMgr.GetPersonsPhoto(idPerson));
                }
                else
                    image.SetImageResource(Resource.Drawable.programdriver);
            }
        }
        public static Bitmap GetPhoto(this Person person, Context ctx)
        {
            if (person == null) return null;
            if (person.IdPerson == -1)
                return BitmapFactory.DecodeResource(ctx.Resources, Resource.Drawable.person);
            else if (person.IdPerson <= 0 && (person.RFID > 0))
                return BitmapFactory.DecodeResource(ctx.Resources, Resource.Drawable.carddriver);
            else if (person.IdPerson <= 0 && (person.RFID <= 0))
                return BitmapFactory.DecodeResource(ctx.Resources, Resource.Drawable.driver);
            else
            {
                if (person.HavePhoto)
                {
                    return CacheMgr.GetPersonsPhoto(person.IdPerson);
                }
                else
                    return BitmapFactory.DecodeResource(ctx.Resources, Resource.Drawable.programdriver);
            }
        }
        public static int GetTriggerName(this Trigger trigger)
        {
            // Region changes and speed limits depend on the trigger's parameters. Entry or exit
            // follows the Enter flag, and a threshold of exactly 20 picks the 20 text while any
            // other threshold picks the 50 text.
            if (trigger.Type == TriggerType.RegionChange)
            {
                TriggerRegionChange reg = (TriggerRegionChange)trigger;
                if (reg.Param.Enter)
                {
                    return Resource.String.Trigger_Entry;
                }
                else
                {
                    return Resource.String.Trigger_Exit;
                }
            }
            else if (trigger.Type == TriggerType.SpeedLimit)
            {
                TriggerSpeedLimitExceed sp = (TriggerSpeedLimitExceed)trigger;
                if (sp.Params.SpeedTreshold == 20)
                {
                    return Resource.String.Trigger_MaxSpeed20;
                }
                else
                {
                    return Resource.String.Trigger_MaxSpeed50;
                }
            }
            switch (trigger.Type)
            {
                // Both digital trigger types share one name.
                case TriggerType.DigitalInt:
                    return Resource.String.Trigger_Digital;
                case TriggerType.StateChange:
                    return Resource.String.Trigger_RFID;
                case TriggerType.DigitalParamHit:
                    return Resource.String.Trigger_Digital;
                case TriggerType.AccCut:
                    return Resource.String.Trigger_AccCut;
                case TriggerType.AccOn:
                    return Resource.String.Trigger_AccOn;
                case TriggerType.Timer:
                    return Resource.String.Trigger_Timer;
                case TriggerType.CounterTriggerEvent:
                    return Resource.String.Trigger_Counter_Short;
                case TriggerType.ParameterRead:
                    return Resource.String.Trigger_ParameterRead;
                case TriggerType.AnalogParamHit:
                    return Resource.String.Trigger_Analog;
            }
            // Other types take the name of their notification rule (a visit to a monitored area is an entry), or a generic one.
            return trigger.Type == TriggerType.PersonAreaEntryEvent ? Resource.String.Trigger_Entry : EventFactory.CreateEventFromTrigger(trigger)?.GetEventName() ?? Resource.String.title_notif;
        }
        public static string GetVehicleName(this int vehicleId)
        {
            // Zero or negative ids mean all vehicles and get a fixed Polish label; an id missing
            // from the cache gives an empty string.
            if (vehicleId <= 0) return "Wszystkie pojazdy";
            Vehicle entity = CacheMgr.GetVehicle(vehicleId);
            if (entity == null) return "";
            return entity.UniqName;
        }
        public static string[] ParseAddress(this Area area)
        {
            string[] info = area.Info.Split('|');
            // Returns the three raw parts, empty ones included, or null for any other count.
            if (info.Length == 3)
            {
                return info;
            }
            return null;
        }
        public static List<List<string>> ToArrayOfStringArray(this List<RouteSegment> segments, List<RouteReportConfig.Columns> columns)
        {
            List<List<string>> values = new List<List<string>>();
            foreach (var segment in segments)
            {
                // One row of column texts per segment, with the driver looked up by id and RFID.
                Person person = CacheMgr.GetPerson(segment.IdDriver, segment.RFID);

                List<string> strings = RouteReportConfig.GetColumnsVaues(columns, segment, person, false);
                values.Add(strings);
            }
            // The summary row over all segments is added only when there is at least one row.
            if (values.Count > 0)
                values.Add(RouteReportConfig.GetSummaryVaues(columns, RouteReportConfig.Summary(segments)));
            return values;
        }
        public static List<List<string>> ToArrayOfStringArray(this List<RouteSegment> segments, int idDriver)
        {
            List<List<string>> values = new List<List<string>>();
            List<RouteReportConfig.Columns> columns = new List<RouteReportConfig.Columns>();
            // Every column of the enum is used, only the given driver's segments are kept, and no
            // summary row is added.
            foreach (RouteReportConfig.Columns col in Enum.GetValues(typeof(RouteReportConfig.Columns)))
                columns.Add(col);
            foreach (var segment in segments)
            {
                if (segment.IdDriver == idDriver)
                {
                    Person person = CacheMgr.GetPerson(segment.IdDriver, segment.RFID);
                    // A driver not in the cache is replaced by a placeholder whose LastName is
                    // "ID: " and whose Name holds the RFID, or by empty names when there is no
                    // RFID.
                    List<string> strings = RouteReportConfig.GetColumnsVaues(columns, segment, person ?? new Person() { LastName = segment.RFID > 0 ? "ID: " : "", Name = segment.RFID > 0 ? segment.RFID.ToString() : "" }, true);
                    values.Add(strings);
                }
            }
            return values;
        }
        public static List<List<string>> ToArrayOfStringArrayPerson(this List<RouteSegment> segments, List<RoutesPersonReportCfg.Columns> columns)
        {
            List<List<string>> values = new List<List<string>>();

            foreach (var segment in segments)
            {
                Vehicle vehicle = CacheMgr.GetVehicle(segment.IdVehicle);
                Person person = CacheMgr.GetPerson(segment.IdDriver, segment.RFID);
                // Adds the vehicle's unique name, or an empty string if the vehicle is not cached.
                List<string> strings = RoutesPersonReportCfg.GetColumnsVaues(columns, segment, vehicle != null ? vehicle.UniqName : "", person, false);
                values.Add(strings);
            }
            if (values.Count > 0)
                values.Add(RoutesPersonReportCfg.GetSummaryVaues(columns, RouteReportConfig.Summary(segments)));
            return values;
        }
    }
    public static class LocalizationExtensions
    {
        public static string Translate(this string code, Context ctx)
        {
            try
            {
                // Looks up a string resource named by code. If the lookup throws, for example for
                // an unknown name, the code itself is returned.
                int resId = ctx.Resources.GetIdentifier(code, "string", ctx.PackageName);
                return ctx.Resources.GetString(resId);
            }
            catch (Exception)
            {
                return code;
            }
        }
    }
    public static class MapExtensions
    {
        public static LatLngBounds GetRegion(this List<LatLng> pointsList)
        {
            // Each corner starts at an extreme and narrows: last collects the minimum latitude and
            // longitude, first the maximum. An empty list returns south-west (-90, -180) and
            // north-east (90, 170).
            var first = new LatLng(-90, -180);
            var last = new LatLng(90, 170);
            foreach (var position in pointsList)
            {
                var lat = position.Latitude;
                var lng = position.Longitude;
                if (lat < last.Latitude) last.Latitude = lat;
                if (lat > first.Latitude) first.Latitude = lat;
                if (lng < last.Longitude) last.Longitude = lng;
                if (lng > first.Longitude) first.Longitude = lng;
            }
            if (pointsList.Count == 1)
            {
                // A single point is widened by 0.01% of each coordinate's size so the box is not
                // empty; a coordinate of exactly 0 is not widened.
                first.Latitude = first.Latitude + Math.Abs(first.Latitude) * 0.0001;
                first.Longitude = first.Longitude + Math.Abs(first.Longitude) * 0.0001;
                last.Latitude = last.Latitude - Math.Abs(last.Latitude) * 0.0001;
                last.Longitude = last.Longitude - Math.Abs(last.Longitude) * 0.0001;
            }
            if (pointsList.Count == 0)
                return new LatLngBounds(first, last);

            // last holds the minimums and is passed as south-west, first as north-east.
            return new LatLngBounds(last, first);
        }
        public static int InArea(double latitude, double longitude)
        {
            // Returns the id of the first cached area that contains the point, in cache order, or
            // 0 when none does.
            List<Area> listArea = CacheMgr.GetAreas().Areas;
            foreach (var area in listArea)
            {
                if (AreaTester.InArea(area, latitude, longitude))
                {
                    return area.IdArea;
                }
            }
            return 0;
        }
        public static double KilometersToLatitudeDegrees(this double miles)
        {
            double earthRadius = 6371;
            double radiansToDegrees = 180 / Math.PI;
            // Dividing the value passed as miles by the mean earth radius in kilometres gives
            // radians, which are then turned into degrees; 111.2 gives about 1 degree.
            return (double)(miles / earthRadius) * radiansToDegrees;
        }
        public static double KilometersToLongitudeDegrees(this double miles, double atLatitude)
        {
            double earthRadius = 6371;
            double degreesToRadians = Math.PI / 180;
            double radiansToDegrees = 180 / Math.PI;

            // derive the earth's radius at that point in latitude
            double radiusAtLatitude = earthRadius * Math.Cos(atLatitude * degreesToRadians);
            // The same distance spans more degrees away from the equator: 111.2 at latitude 60,
            // where the cosine is 0.5, gives about 2 degrees.
            return (double)(miles / radiusAtLatitude) * radiansToDegrees;
        }
    }
}
