/*
 * Shows one row per vehicle parameter and fills the rows from a single values request.
 * OnCreateView reads the vehicle id from preferences and builds an EcoSimpleStat per cached
 * parameter, keyed by IdParam in Rows. It then starts GetValues unless the list is empty.
 * GetValuesComplete waits for the final reply, then on the UI thread hides the indicator and
 * either offers a retry or writes each parameter's last reading into its row through LastValue.
 * Params and Rows carry the state between these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Widget;
using AppsLibrary;
using AppsLibrary.Cache;
using Autolog.Requests;
using DataObjects;

namespace MyCar.Droid
{
    /// <summary>
    /// Every parameter of the vehicle shown on the dashboard (preference "vehicle") with its last
    /// value from the past 12 hours; a parameter without a reading shows "-".
    /// </summary>
    public class FragmentExtendedParameters : BaseFragment
    {
        LinearLayout ParamsLayout;
        List<Parameter> Params = new List<Parameter>();
        Dictionary<int, EcoSimpleStat> Rows = new Dictionary<int, EcoSimpleStat>();
        int IdVehicle;

        public override string Name { get; set; } = "Parametry pojazdu";

        public FragmentExtendedParameters() { }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // 0 when no vehicle was chosen. The cache lookup may then return null, and the header
            // falls back to Name.
            IdVehicle = PreferenceManager.GetDefaultSharedPreferences(Activity).GetInt("vehicle", 0);
            var vehicle = CacheMgr.GetVehicle(IdVehicle);

            var fragment = inflater.Inflate(Resource.Layout.fragment_extended_parameters, container, false);
            ParamsLayout = fragment.FindViewById<LinearLayout>(Resource.Id.ParamsLayout);
            fragment.FindViewById<HeaderView>(Resource.Id.Header).Title = vehicle != null ? $"{vehicle.UniqName} {vehicle.RegistrationNr}" : Name;

            Params = CacheMgr.GetParams(IdVehicle)?.Params ?? new List<Parameter>();
            // Fields outlive a recreated view, so the old rows are dropped before the new layout
            // is filled.
            Rows.Clear();
            foreach (var param in Params)
            {
                var row = new EcoSimpleStat(Activity, param.Name) { Value = "-" };
                Rows[param.IdParam] = row;
                ParamsLayout.AddView(row);
            }
            if (Params.Count == 0)
                fragment.FindViewById(Resource.Id.lblNoParams).Visibility = ViewStates.Visible;
            else
                GetValues();
            return fragment;
        }

        void GetValues()
        {
            ParamsValuesRequest request = new ParamsValuesRequest();
            request.IdVehicle = IdVehicle;
            request.To = DateTime.UtcNow.ToMyCarTime();
            // 43200 s is 12 hours, so To = 1,000,000 gives From = 956,800.
            request.From = request.To - 43200;
            request.IdParams = Params.Select(p => p.IdParam).ToList();
            (Activity as MainActivity).ShowIndicator();
            CacheMgr.GetParamsValuesAsync(request, GetValuesComplete);
        }

        void GetValuesComplete(AppsLibrary.Request request)
        {
            var cRequest = (CacheRequest)request;
            // Partial replies only report progress; the values come with the last one.
            if (request.RequestResult != ReqResult.Timeout && request.RequestProgress != ReqProgress.End)
                return;

            Activity.RunSafeOnUiThread(() =>
            {
                (Activity as MainActivity).HideIndicator();
                if (request.RequestResult == ReqResult.Timeout)
                {
                    // The retry calls GetValues again, so the 12-hour window is recomputed from
                    // the current time.
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), GetValues);
                    return;
                }
                if (request.ResultCode != ResultCodes.Ok)
                {
                    MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), GetValues);
                    return;
                }

                var reply = (CObjParamsValues)cRequest.RequestReply;
                foreach (var values in reply.Values)
                {
                    // Values for a parameter that has no row are skipped.
                    if (!Rows.TryGetValue(values.IDParam, out EcoSimpleStat row))
                        continue;
                    row.Value = LastValue(values, reply.Times, Params.First(p => p.IdParam == values.IDParam));
                }
            });
        }

        static string LastValue(ValuesOfParam values, List<int> times, Parameter param)
        {
            if (values is LocationValuesOfParam location)
            {
                int last = location.Latitude.Count - 1;
                // Coordinates are divided by a million and printed with five decimals, so 52229676
                // becomes 52.22968. With no samples, the row shows "-".
                return last >= 0 ? $"{location.Latitude[last] / 1e6:F5}, {location.Longitude[last] / 1e6:F5}" : "-";
            }
            // Points are built from the reply's shared Times list and the parameter's precision.
            // Only the last point is shown.
            var points = values.GetGraphPointList(times, (float)param.Precision);
            if (points.Count == 0)
                return "-";
            if (values.Type == ValuesOfParam.TypeOfParam.Binary)
                return points.Last().Y != 0 ? "Tak" : "Nie";
            // At most two decimals and no trailing zeros: 12.5 prints as 12.5 and 3.0 as 3.
            return points.Last().Y.ToString("0.##");
        }
    }
}
