/*
 * Drives the VAT report parameter screen. After resume it loads the vehicle list. A vehicle or
 * period change then loads the RepVat global configuration, if it is not loaded yet, and fetches a
 * report header for the chosen period. The header's dates and counter readings are shown, and
 * cells are enabled according to the selected radio button. Tapping a cell opens a dialog that
 * sends a period or counter-synchronisation request, and on success the header is fetched again.
 * The generate button requests the report for From..To and opens a table fragment when it has
 * records. Every CacheMgr callback marshals to the UI thread, and fields such as ReportHeader,
 * Report, EdditedPeriod and EditedSync carry state between these steps.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using AppsLibrary;
using AppsLibrary.Cache;
using Autolog.Requests;
using DataObjects;
using Java.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MyCar.Droid
{
    /// <summary>
    /// Keeps one inflated layout for the fragment's lifetime, so the event handlers wired in
    /// OnCreateView are attached only once.
    /// </summary>
    public class FragmentVATReport : BaseFragment
    {
        #region Vars

        /// <summary>
        /// Starts empty and is replaced by the configuration parsed in GetGlobalCfgComplete; the
        /// same object is handed to the settings and table fragments.
        /// </summary>
        private RepVatCfg Config = new RepVatCfg();
        /// <summary>
        /// Built in GetGlobalCfgComplete from the column enum, leaving out optional columns that
        /// Config switches off.
        /// </summary>
        private List<Column> Columns;
        private VehicleComboBox ComboBox;
        /// <summary>
        /// Backing fields for From and To, held in local time.
        /// </summary>
        private DateTime DateFrom;
        private DateTime DateTo;
        View fragmentLayout;
        /// <summary>
        /// Holds the last period request so the retry prompt in SetVatPeriodComplete can resend the
        /// same object; it is set to null once the server answers Ok.
        /// </summary>
        SetVatPeriodRequest EdditedPeriod;
        /// <summary>
        /// Holds the last counter-synchronisation request for the retry prompt in
        /// CounterSynchronizeComplete; it is set to null on Ok.
        /// </summary>
        CounterSynchRequest EditedSync;
        DateTime EvFrom;
        DateTime EvTo;
        View BtnGenerate;
        GlobalConfig GlobalConfig;
        int KMEVFrom;
        int KMEvTo;
        int KMRozFrom;
        int KMRozTo;
        RadioGroup RadioPeriod;
        /// <summary>
        /// The last report reply. It is cleared whenever From or To is set and before each report
        /// request, so it never pairs with a different period.
        /// </summary>
        RepVatReply Report;
        /// <summary>
        /// Null from the moment a header request is sent until an Ok reply arrives; ShowEditDate
        /// and ShowEditKM refuse to open while it is null.
        /// </summary>
        RepVatHeaderReply ReportHeader;
        DateTime RozFrom;
        DateTime RozTo;
        TextView TextEvFrom;
        TextView TextEvFromCount;
        TextView TextEvTo;
        TextView TextRozFrom;
        TextView TextRozFromCount;
        TextView TextRozTo;
        TextView TextRozToCount;

        #endregion

        #region Overrides

        public FragmentVATReport() : base()
        {
            // Retains the instance across configuration changes, so the cached layout and every
            // field below survive the Activity being recreated.
            RetainInstance = true;
        }

        public override string Name { get; set; } = "Generowanie raportu VAT";

        /// <summary>
        /// Inflates and wires the layout only on the first call; later calls return the cached
        /// view, which avoids stacking duplicate handlers on the same widgets.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            if (fragmentLayout == null)
            {
                fragmentLayout = inflater.Inflate(Resource.Layout.fragment_vat_report, container, false);

                ComboBox = (VehicleComboBox)fragmentLayout.FindViewById(Resource.Id.combo_vehicles);
                // A new vehicle needs a new header. GetRepVatHeader first loads the global
                // configuration if it is still missing.
                ComboBox.VehicleSelected += (sender, e) =>
                {
                    GetRepVatHeader();
                };

                var toolbar = fragmentLayout.FindViewById<HeaderView>(Resource.Id.toolbar);
                // Opens the settings fragment with the current Config and GlobalConfig objects and
                // adds the transaction to the back stack.
                toolbar.RightBtnClick += (sender, e) =>
                {
                    (Activity as MainActivity).ReplaceFragment(new FragmentVATReportSettings(Config, GlobalConfig), true);
                };

                BtnGenerate = fragmentLayout.FindViewById(Resource.Id.button2);
                BtnGenerate.Click += (sender, e) =>
                {
                    GetVatReport();
                };

                RadioPeriod = fragmentLayout.FindViewById<RadioGroup>(Resource.Id.radiogroup_vateport_period);
                RadioPeriod.CheckedChange += (sender, e) =>
                {
                    // RadioGroup reports -1 when the selection is cleared; only a real checked id
                    // triggers a new header request.
                    if (e.CheckedId > 0)
                    {
                        GetRepVatHeader();
                    }
                };

                TextEvFrom = fragmentLayout.FindViewById<TextView>(Resource.Id.text_ev_from_date);
                TextEvFromCount = fragmentLayout.FindViewById<TextView>(Resource.Id.text_ev_from_count);
                TextRozFrom = fragmentLayout.FindViewById<TextView>(Resource.Id.text_roz_from_date);
                TextRozFromCount = fragmentLayout.FindViewById<TextView>(Resource.Id.text_roz_from_count);
                TextRozTo = fragmentLayout.FindViewById<TextView>(Resource.Id.text_roz_to_date);
                TextRozToCount = fragmentLayout.FindViewById<TextView>(Resource.Id.text_roz_to_count);

                TextEvFrom.Click += (sender, e) =>
                {
                    // This is the only cell that opens the dialog with its date picker visible.
                    // That also lets ShowEditKM add the reset button once evidence has started.
                    ShowEditKM(SynchronizeType.EvidenceStart, sender as TextView, "Początek prowadzena ewidencji:", true);
                };
                TextEvFromCount.Click += (sender, e) =>
                {
                    ShowEditKM(SynchronizeType.EvidenceStartCounter, sender as TextView, "Synchronizacja stanu licznika:");
                };
                TextRozFromCount.Click += (sender, e) =>
                {
                    ShowEditKM(SynchronizeType.RozStart, sender as TextView, "Synchronizacja stanu licznika");
                };
                TextRozToCount.Click += (sender, e) =>
                {
                    ShowEditKM(SynchronizeType.RozStop, sender as TextView, "Synchronizacja stanu licznika");
                };

                // Date cells react only in range mode; ShowEditDate returns at once for the other
                // radio choices.
                TextRozFrom.Click += (sender, e) =>
                {
                    ShowEditDate(SynchronizeType.RozStart, "Okres rozliczeniowy (Od):");
                };
                TextRozTo.Click += (sender, e) =>
                {
                    ShowEditDate(SynchronizeType.RozStop, "Okres rozliczeniowy (Do):");
                };
            }

            return fragmentLayout;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Runs on every resume, but GetVehicles returns early once the combo has been
            // initialised, so the list loads only once.
            GetVehicles();

            Activity.RequestedOrientation = ScreenOrientation.Portrait;
        }

        #endregion

        #region Vars

        /// <summary>
        /// Assigning a new period drops any stored report, so Report always belongs to the current
        /// From..To.
        /// </summary>
        public DateTime From { get { return DateFrom; } set { DateFrom = value; Report = null; } }
        public DateTime To { get { return DateTo; } set { DateTo = value; Report = null; } }

        #endregion

        #region Internal

        /// <summary>
        /// Handles a counter-synchronisation reply. On Ok it refreshes the header and returns
        /// early, because the header round trip shows and hides the indicator itself. On a timeout
        /// or another code it offers a retry that resends the same EditedSync object, then hides
        /// the indicator.
        /// </summary>
        private void CounterSynchronizeComplete(Request request)
        {
            CacheRequest cRequest = (CacheRequest)request;

            Activity.RunSafeOnUiThread(() =>
            {
                // The timeout is tested on RequestResult before ResultCode is read.
                if (request.RequestResult == ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Error);

                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), () => { CacheMgr.CounterSynchronizeAsync(EditedSync, CounterSynchronizeComplete); });
                }
                else if (request.ResultCode == ResultCodes.Ok)
                {
                    EditedSync = null;
                    GetRepVatHeader();
                    return;
                }
                else
                {
                    MessageCenter.ShowTryAgainMessage(Activity, cRequest.ResultCode.ToString(), () => { CacheMgr.CounterSynchronizeAsync(EditedSync, CounterSynchronizeComplete); });
                }

                (Activity as MainActivity).HideIndicator();
            });
        }

        /// <summary>
        /// Asks for the RepVat global configuration and shows the indicator. Its completion
        /// continues into GetRepVatHeader, so the chain is GetRepVatHeader → GetGlobalCfg →
        /// GetGlobalCfgComplete → GetRepVatHeader.
        /// </summary>
        private void GetGlobalCfg()
        {
            Autolog.Requests.GlobalCfgReadRequest request = new Autolog.Requests.GlobalCfgReadRequest();
            request.GlobalConfigType = (int)Autolog.Requests.VwConfigure.EDeviceType.RepVat;
            CacheMgr.ReadGlobalCfgAsync(request, GetGlobalCfgComplete);

            (Activity as MainActivity).ShowIndicator();
        }

        /// <summary>
        /// Parses the configuration reply into GlobalConfig and Config, builds the column list and
        /// moves on to the header request. On a timeout or error it hides the indicator and offers
        /// to call GetGlobalCfg again.
        /// </summary>
        private void GetGlobalCfgComplete(Request request)
        {
            Activity.RunSafeOnUiThread(() =>
            {
                CacheRequest r = (CacheRequest)request;

                if (request.RequestResult == ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Error);

                    (Activity as MainActivity).HideIndicator();
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), () => { GetGlobalCfg(); });
                }
                else if (r.ResultCode == ResultCodes.Ok)
                {
                    GlobalConfig = (GlobalConfig)r.RequestReply;

                    // With empty stored XML, the reply's IdConfigType is filled with the RepVat
                    // type. The empty string is still passed to FromXml below.
                    if (GlobalConfig.ConfigXml.Equals(""))
                        GlobalConfig.IdConfigType = (int)Autolog.Requests.VwConfigure.EDeviceType.RepVat;

                    // A fresh RepVatCfg replaces the previous one, so no flags carry over from an
                    // earlier load.
                    Config = new RepVatCfg();
                    Config.FromXml(GlobalConfig.ConfigXml);

                    // Walks every enum value in declaration order and skips the three optional
                    // columns whose Config flag is off. The index passed to Column is i, the
                    // position in the full enum list, so it has gaps when a column is skipped. For
                    // example, if the second value is hidden, the entries carry 0, 2, 3 and so on.
                    var columns = Enum.GetValues(typeof(Autolog.Requests.VatReportConfig.Columns)).Cast<Autolog.Requests.VatReportConfig.Columns>().ToList();
                    Columns = new List<Column>();
                    for (int i = 0; i < columns.Count; i++)
                    {
                        var col = columns[i];

                        if (col == Autolog.Requests.VatReportConfig.Columns.CounterEndRoute && !Config.ShowCounterEndRoute)
                            continue;
                        if (col == Autolog.Requests.VatReportConfig.Columns.DriverName && !Config.ShowDriverName)
                            continue;
                        if (col == Autolog.Requests.VatReportConfig.Columns.Signature && !Config.EmptyColSignature)
                            continue;

                        // Each column is titled with the translated enum name, is 150 dp wide in
                        // pixels and starts visible.
                        Columns.Add(new Column(i, col.ToString().Translate(Activity), col, DisplayDimens.dpToPx(150)) { Visible = true });
                    }

                    // The indicator stays on here; the header request shows it again and its
                    // completion hides it.
                    GetRepVatHeader();
                }
                else
                {
                    (Activity as MainActivity).HideIndicator();
                    MessageCenter.ShowTryAgainMessage(Activity, r.ResultCode.ToString().Translate(Activity), () => { GetGlobalCfg(); });
                }
            });
        }

        /// <summary>
        /// Converts a DateTime into milliseconds since 1970-01-01 00:00, the unit
        /// DatePicker.MinDate and MaxDate expect. The subtraction ignores DateTime.Kind, so the
        /// wall-clock value is counted as given. For example, 1970-01-02 00:00 yields 86,400,000.
        /// </summary>
        private long GetJavaTime(DateTime date)
        {
            DateTime epoch = new DateTime(1970, 1, 1);
            var unixEpochDifference = date - epoch;
            var milliseconds = (long)unixEpochDifference.TotalMilliseconds;
            return milliseconds;
        }

        /// <summary>
        /// Works out the period from the checked radio button and requests the header for the
        /// selected vehicle. Being async void, it returns to its caller at the first await, while
        /// the delay is still running.
        /// </summary>
        private async void GetRepVatHeader()
        {
            // Without loaded configuration the header cannot be requested; GetGlobalCfgComplete
            // calls this method again on success.
            if (GlobalConfig == null || Config == null)
            {
                GetGlobalCfg();
                return;
            }

            RepVatHeaderRequest req = new RepVatHeaderRequest();

            // If no radio case matches, the period collapses to now..now.
            DateTime fromTm = DateTime.Now, toTm = DateTime.Now;

            switch (RadioPeriod.CheckedRadioButtonId)
            {
                // Current month so far. On 15 March 10:30 this gives 1 March 00:00 to 15 March
                // 10:30.
                case Resource.Id.radiopanel_vatreport_prev:

                    var now = DateTime.Now;
                    fromTm = new DateTime(now.Year, now.Month, 1);
                    toTm = now;

                    break;
                // The whole previous month. On any day in March this gives 1 February 00:00:00.000
                // to the last day of February 23:59:59.999.
                case Resource.Id.radiopanel_vatreport_prev1:

                    var n = DateTime.Today;
                    var date = new DateTime(n.Year, n.Month, 1);
                    fromTm = date.AddMonths(-1);
                    toTm = date.AddMilliseconds(-1);

                    break;
                // Two months back. On any day in March this gives 1 January 00:00 to 31 January
                // 23:59:59.999.
                case Resource.Id.radiopanel_vatreport_prev2:

                    n = DateTime.Today;
                    date = new DateTime(n.Year, n.Month, 1);
                    fromTm = date.AddMonths(-2);
                    toTm = date.AddMonths(-1).AddMilliseconds(-1);


                    break;
                // Range mode reuses From and To, which were last set by a header reply or by the
                // date dialog.
                case Resource.Id.radiopanel_vatreport_range:

                    n = DateTime.Today;
                    fromTm = From;
                    toTm = To;

                    break;
            }

            // Local times are converted to UTC and then to the MyCar time form that every request
            // in this class uses.
            req.From = fromTm.ToUniversalTime().ToMyCarTime();
            req.To = toTm.ToUniversalTime().ToMyCarTime();
            req.VehicleId = ComboBox.SelectedVehicle.IdMeasureObject;

            // Clearing the header blocks the edit dialogs until the new reply arrives.
            ReportHeader = null;
            (Activity as MainActivity).ShowIndicator();
            // Waits 1.1 s with the indicator on before handing the request to CacheMgr.
            await Task.Delay(1100);
            CacheMgr.GetRepVatHeaderAsync(req, GetRepVatHeaderComplete);
        }

        /// <summary>
        /// Applies a header reply. It stores From and To, refreshes the text cells and sets which
        /// cells and the generate button are enabled. On failure it blanks the cells and offers a
        /// retry.
        /// </summary>
        private void GetRepVatHeaderComplete(Request request)
        {
            Activity.RunSafeOnUiThread(() =>
            {
                (Activity as MainActivity).HideIndicator();

                CacheRequest r = (CacheRequest)request;
                if (r.RequestResult == ReqResult.Timeout)
                {
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), () => { GetRepVatHeader(); });
                }
                else if (r.ResultCode == ResultCodes.Ok)
                {
                    ReportHeader = (RepVatHeaderReply)r.RequestReply;

                    // The server's period overwrites From and To, which GetVatReport and the
                    // range-mode date dialog then use. The setters also clear Report.
                    From = (ReportHeader).StartPeriod.Time.FromMyCarTime().ToLocalTime();
                    To = (ReportHeader).EndPeriod.Time.FromMyCarTime().ToLocalTime();

                    UpdateDates();

                    // A non-positive evidence start time disables every period cell and the
                    // generate button. TextEvFrom stays clickable so that the evidence start can
                    // still be set.
                    if (ReportHeader.StartEvidence.Time <= 0)
                    {
                        TextRozFrom.Enabled = false;
                        TextRozTo.Enabled = false;
                        TextRozFromCount.Enabled = false;
                        TextRozToCount.Enabled = false;

                        BtnGenerate.Enabled = false;
                    }
                    else
                    {
                        // Previous-month modes fix the dates but allow both counters. Range mode
                        // allows the dates but not the counters. Current-month mode allows only
                        // the start counter. An unmatched id leaves the previous enabled states in
                        // place.
                        switch (RadioPeriod.CheckedRadioButtonId)
                        {
                            case Resource.Id.radiopanel_vatreport_prev1:
                            case Resource.Id.radiopanel_vatreport_prev2:
                                TextRozFrom.Enabled = false;
                                TextRozTo.Enabled = false;
                                TextRozFromCount.Enabled = true;
                                TextRozToCount.Enabled = true;

                                break;
                            case Resource.Id.radiopanel_vatreport_range:
                                TextRozFrom.Enabled = true;
                                TextRozTo.Enabled = true;
                                TextRozFromCount.Enabled = false;
                                TextRozToCount.Enabled = false;

                                break;
                            case Resource.Id.radiopanel_vatreport_prev:
                                TextRozFrom.Enabled = false;
                                TextRozTo.Enabled = false;
                                TextRozFromCount.Enabled = true;
                                TextRozToCount.Enabled = false;

                                break;
                        }

                        BtnGenerate.Enabled = true;
                    }

                    // A negative StartEvidence value gives the evidence counter cell the
                    // textview_counter background; any other value gives it the selectable one.
                    if (ReportHeader.StartEvidence.Value < 0)
                    {
                        TextEvFromCount.SetBackgroundResource(Resource.Drawable.textview_counter);
                    }
                    else
                    {
                        TextEvFromCount.SetBackgroundResource(Resource.Drawable.button_background_selectable);
                    }

                    // The evidence counter can be edited only once an evidence start time exists.
                    TextEvFromCount.Enabled = ReportHeader.StartEvidence.Time > 0;
                }
                else
                {
                    // On failure every cell is blanked. ReportHeader stays null from the request,
                    // so the dialogs also stay closed.
                    TextEvFrom.Text = "";
                    TextEvFromCount.Text = "";
                    TextRozFrom.Text = "";
                    TextRozFromCount.Text = "";
                    TextRozTo.Text = "";
                    TextRozToCount.Text = "";

                    MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), () => { GetRepVatHeader(); });
                }
            });
        }

        /// <summary>
        /// Requests the full report for From..To as last set by the header or date dialog, not a
        /// period recomputed from the radio. Lang is the device language upper-cased, for example
        /// EN.
        /// </summary>
        private async void GetVatReport()
        {
            if (GlobalConfig == null || Config == null)
            {
                GetGlobalCfg();
                return;
            }

            // Clearing the report first means a failed request leaves no stale report behind.
            Report = null;

            RepVatRequest req = new RepVatRequest();
            req.From = From.ToUniversalTime().ToMyCarTime();
            req.To = To.ToUniversalTime().ToMyCarTime();
            req.VehicleId = ComboBox.SelectedVehicle.IdMeasureObject;
            req.Lang = Locale.Default.Language.ToUpper();

            (Activity as MainActivity).ShowIndicator();
            // The same 1.1 s pause with the indicator shown as in GetRepVatHeader.
            await Task.Delay(1100);
            CacheMgr.GetRepVatAsync(req, GetVatReportComplete);
        }

        /// <summary>
        /// Sorts the report reply by result code. Ok, IncompleteEvidence and MileageMismatch all
        /// open the table when there are records, the latter two after a warning. Empty and
        /// UnspentTransferRecord store the reply and only show a message. The indicator is hidden
        /// after every branch.
        /// </summary>
        private void GetVatReportComplete(Request request)
        {
            Activity.RunSafeOnUiThread(() =>
            {
                CacheRequest r = (CacheRequest)request;

                // The table fragment receives the vehicle id, the period in MyCar time, Config and
                // the report, and is added to the back stack.
                if (r.ResultCode == ResultCodes.Ok)
                {
                    Report = (RepVatReply)r.RequestReply;

                    if (Report.Records.Count == 0)
                    {
                        MessageCenter.ShowMessage(Activity, "Brak tras w wybranym okresie czasu.");
                    }
                    else
                    {
                        // UpdateDates reads ReportHeader, not Report, so this re-applies the last
                        // header's texts.
                        UpdateDates();

                        (Activity as MainActivity).ReplaceFragment(new FragmentVATReportTable(ComboBox.SelectedVehicle.IdMeasureObject, From.ToUniversalTime().ToMyCarTime(), To.ToUniversalTime().ToMyCarTime(), Config, Report), true);
                    }
                }
                else if (r.ResultCode == ResultCodes.RepVat_IncompleteEvidence)
                {
                    // The warning is shown, and the report is still opened below when it has
                    // records.
                    MessageCenter.ShowMessage(Activity, "Cęść wybranego okresu czasu jest poza zakresem prowadzenia ewidencji.");

                    Report = (RepVatReply)r.RequestReply;

                    if (Report.Records.Count == 0)
                    {
                        MessageCenter.ShowMessage(Activity, "Brak tras w wybranym okresie czasu.");
                    }
                    else
                    {
                        UpdateDates();

                        (Activity as MainActivity).ReplaceFragment(new FragmentVATReportTable(ComboBox.SelectedVehicle.IdMeasureObject, From.ToUniversalTime().ToMyCarTime(), To.ToUniversalTime().ToMyCarTime(), Config, Report), true);
                    }
                }
                else if (r.ResultCode == ResultCodes.RepVat_MileageMismatch)
                {
                    // The result code name, translated, serves as the message text.
                    MessageCenter.ShowMessage(Activity, r.ResultCode.ToString().Translate(Activity));

                    Report = (RepVatReply)r.RequestReply;

                    if (Report.Records.Count == 0)
                    {
                        MessageCenter.ShowMessage(Activity, "Brak tras w wybranym okresie czasu.");
                    }
                    else
                    {
                        UpdateDates();

                        (Activity as MainActivity).ReplaceFragment(new FragmentVATReportTable(ComboBox.SelectedVehicle.IdMeasureObject, From.ToUniversalTime().ToMyCarTime(), To.ToUniversalTime().ToMyCarTime(), Config, Report), true);
                    }
                }
                else if (r.ResultCode == ResultCodes.RepVat_Empty)
                {
                    // The reply is kept and the dates are refreshed, but no table is opened.
                    Report = (RepVatReply)r.RequestReply;

                    UpdateDates();

                    MessageCenter.ShowMessage(Activity, r.ResultCode.ToString().Translate(Activity));
                }
                else if (request.RequestResult == ReqResult.Timeout)
                {
                    // The timeout is tested only after the result codes above, so this branch is
                    // reached only when none of them matched.
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), () => { GetVatReport(); });
                }
                else if (r.ResultCode == ResultCodes.RepVatUnspentTransferRecord)
                {
                    // The reply is stored and the translated code is shown; the table is not
                    // opened.
                    Report = (RepVatReply)r.RequestReply;

                    MessageCenter.ShowMessage(Activity, r.ResultCode.ToString().Translate(Activity));
                }
                else
                {
                    // Any other code offers a retry that rebuilds the request from the current
                    // From and To.
                    MessageCenter.ShowTryAgainMessage(Activity, r.ResultCode.ToString(), () => { GetVatReport(); });
                }

                (Activity as MainActivity).HideIndicator();
            });
        }

        /// <summary>
        /// Loads the vehicle list once. After the combo is initialised, later resumes skip the
        /// request and the indicator.
        /// </summary>
        private void GetVehicles()
        {
            if (ComboBox.Initialized)
                return;

            (Activity as MainActivity).ShowIndicator();
            CacheMgr.GetVehiclesAsync(GetVehiclesComplete);
        }

        private void GetVehiclesComplete(Request request)
        {
            Activity.RunSafeOnUiThread(() =>
            {
                CacheRequest r = (CacheRequest)request;

                if (request.RequestResult == ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Error);

                    (Activity as MainActivity).HideIndicator();
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), () => { GetVehicles(); });
                }
                else if (r.ResultCode == ResultCodes.Ok)
                {
                    CObjVehicles list = (CObjVehicles)r.RequestReply;

                    // The combo receives the vehicle list from the reply.
                    ComboBox.Initialize(list.Vehicles);
                }
                else
                {
                    (Activity as MainActivity).HideIndicator();
                    MessageCenter.ShowTryAgainMessage(Activity, r.ResultCode.ToString(), () => { GetVehicles(); });
                }

                (Activity as MainActivity).HideIndicator();
            });
        }

        /// <summary>
        /// Builds a mail request for the same period, vehicle and language as GetVatReport. It
        /// hands the request to MessageCenter with SendEmailComplete as the callback.
        /// </summary>
        private void SendEmail()
        {
            RepVatMailRequest request = new RepVatMailRequest();
            request.Lang = Locale.Default.Language.ToUpper();
            request.From = From.ToUniversalTime().ToMyCarTime();
            request.To = To.ToUniversalTime().ToMyCarTime();
            request.VehicleId = ComboBox.SelectedVehicle.IdMeasureObject;

            MessageCenter.ShowSendEmailMessage(Activity, request, SendEmailComplete);
        }

        /// <summary>
        /// On Ok it shows the sent-by-mail string resource. On a timeout or error it offers
        /// SendEmail again, which rebuilds the request from the current From and To.
        /// </summary>
        private void SendEmailComplete(Request request)
        {
            Activity.RunSafeOnUiThread(() =>
            {
                CacheRequest r = (CacheRequest)request;

                if (request.RequestResult == ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Error);

                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), () => { SendEmail(); });
                }
                else if (r.ResultCode == ResultCodes.Ok)
                {
                    MessageCenter.ShowMessage(Activity, Resources.GetString(Resource.String.toast_report_send_on_mail));
                }
                else
                {
                    MessageCenter.ShowTryAgainMessage(Activity, r.ResultCode.ToString(), () => { SendEmail(); });
                }

                (Activity as MainActivity).HideIndicator();
            });
        }

        /// <summary>
        /// Mirrors CounterSynchronizeComplete for period requests. On Ok it clears EdditedPeriod
        /// and refreshes the header; otherwise it offers to resend the same EdditedPeriod.
        /// </summary>
        private void SetVatPeriodComplete(Request request)
        {
            Activity.RunSafeOnUiThread(() =>
            {
                CacheRequest cRequest = (CacheRequest)request;

                if (request.RequestResult == ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Error);

                    // The retry resends the very same EdditedPeriod object.
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), () => { CacheMgr.SetVatPeriodAsync(EdditedPeriod, SetVatPeriodComplete); });
                }
                else if (request.ResultCode == ResultCodes.Ok)
                {
                    EdditedPeriod = null;
                    GetRepVatHeader();
                    return;
                }
                else
                {
                    MessageCenter.ShowTryAgainMessage(Activity, cRequest.ResultCode.ToString(), () => { CacheMgr.SetVatPeriodAsync(EdditedPeriod, SetVatPeriodComplete); });
                }

                (Activity as MainActivity).HideIndicator();
            });
        }

        /// <summary>
        /// Opens a date-only dialog for the period start or end. It works only in range mode with a
        /// loaded header, and the picked day becomes From or To before the header is requested
        /// again.
        /// </summary>
        private void ShowEditDate(SynchronizeType type, string title)
        {
            if (ReportHeader == null || RadioPeriod.CheckedRadioButtonId != Resource.Id.radiopanel_vatreport_range)
            {
                return;
            }

            var inflater = LayoutInflater.From(Activity);
            View dialog_view = inflater.Inflate(Resource.Layout.dialog_synch_edit, null);
            TextView label_number = (TextView)dialog_view.FindViewById(Resource.Id.label_number);
            TextView label_number_height_helper = (TextView)dialog_view.FindViewById(Resource.Id.label_number_height_helper);
            var datePicker = (DatePicker)dialog_view.FindViewById(Resource.Id.datePicker);

            // The dialog layout is shared with ShowEditKM; here only the date picker stays
            // visible.
            label_number.Visibility = ViewStates.Gone;
            label_number_height_helper.Visibility = ViewStates.Gone;

            switch (type)
            {
                case SynchronizeType.RozStart:

                    // Without an evidence start time there is nothing to bound the picker with, so
                    // no dialog opens.
                    if (ReportHeader.StartEvidence.Time <= 0)
                    {
                        return;
                    }

                    // The guard above means ReportHeader is set here, so the picker starts at the
                    // period start.
                    var start_roz = ReportHeader != null ? ReportHeader.StartPeriod.Time.FromMyCarTime().ToLocalTime() : DateTime.Now;
                    datePicker.DateTime = start_roz;
                    var start_ev = ReportHeader.StartEvidence.Time.FromMyCarTime().ToLocalTime();
                    var end_ev = ReportHeader.EndPeriod.Time.FromMyCarTime().ToLocalTime();

                    // The start date may be chosen between the evidence start and the current
                    // period end.
                    datePicker.MinDate = GetJavaTime(start_ev);
                    datePicker.MaxDate = GetJavaTime(end_ev);

                    break;

                case SynchronizeType.RozStop:

                    if (ReportHeader.StartEvidence.Time <= 0)
                    {
                        return;
                    }

                    // This method only runs in range mode, so this condition is false here and the
                    // picker starts at the period end.
                    var stop_roz = RadioPeriod.CheckedRadioButtonId == Resource.Id.radiopanel_vatreport_prev
                        ? DateTime.Now
                        : ReportHeader.EndPeriod.Time.FromMyCarTime().ToLocalTime();
                    datePicker.DateTime = stop_roz;

                    // The end date may be chosen between the period start and now. For example,
                    // with a period starting 1 March and today 15 March, the picker allows 1–15
                    // March.
                    start_ev = ReportHeader.StartPeriod.Time.FromMyCarTime().ToLocalTime();
                    var now = DateTime.Now;

                    datePicker.MinDate = GetJavaTime(start_ev);
                    datePicker.MaxDate = GetJavaTime(now);

                    break;
            }

            label_number.Hint = "Stan licznika (km)";


            AlertDialog.Builder dialogBuilder = new AlertDialog.Builder(Activity);
            dialogBuilder.SetTitle(title);
            dialogBuilder.SetView(dialog_view);
            // The empty delegates only create the buttons. The positive handler is attached after
            // Show, because GetButton returns the button only once the dialog is shown, and the
            // handler dismisses the dialog itself.
            dialogBuilder.SetPositiveButton(Resource.String.dialog_ok, delegate { });
            dialogBuilder.SetNegativeButton(Resource.String.dialog_cancel, delegate { });

            var dialog = dialogBuilder.Create();
            dialog.Show();
            dialog.GetButton((int)DialogButtonType.Positive).Click += (object sender, EventArgs e) =>
            {
                switch (type)
                {
                    case SynchronizeType.RozStart:

                        var dt = datePicker.DateTime;
                        // The start becomes 00:00 on the picked day.
                        From = dt.Date;

                        break;
                    case SynchronizeType.RozStop:

                        // The end becomes the last millisecond of the picked day. Picking 15 March
                        // gives 16 March 00:00 minus 1 ms, which is 15 March 23:59:59.999.
                        dt = datePicker.DateTime;
                        dt = dt.Date;
                        dt = dt.AddDays(1);
                        To = dt.AddMilliseconds(-1);

                        break;
                }

                // The new From and To go out with the header request. The reply then replaces them
                // with the period the server returns.
                GetRepVatHeader();

                dialog.Dismiss();
            };
        }

        /// <summary>
        /// Shared dialog for counter readings and the evidence start. The type decides the
        /// prefilled date, number and helper text, and whether a period request or a
        /// counter-synchronisation request is sent on OK. Failed number parsing keeps the dialog
        /// open.
        /// </summary>
        private void ShowEditKM(SynchronizeType type, TextView cellContent, string title, bool dateVisible = false)
        {
            if (ReportHeader == null)
            {
                return;
            }

            var inflater = LayoutInflater.From(Activity);
            View dialog_view = inflater.Inflate(Resource.Layout.dialog_synch_edit, null);
            TextView label_number = (TextView)dialog_view.FindViewById(Resource.Id.label_number);
            TextView label_number_height_helper = (TextView)dialog_view.FindViewById(Resource.Id.label_number_height_helper);
            var datePicker = (DatePicker)dialog_view.FindViewById(Resource.Id.datePicker);

            // Only callers passing dateVisible see the picker. Its date is still set for hidden
            // cases because the OK handler reads it.
            datePicker.Visibility = dateVisible ? ViewStates.Visible : ViewStates.Gone;

            switch (type)
            {
                // Evidence start edits only a date: the picker starts at the stored start or at
                // now, and both number labels are hidden.
                case SynchronizeType.EvidenceStart:

                    if (ReportHeader != null)
                    {
                        datePicker.DateTime = ReportHeader.StartEvidence.Time > 0
                            ? ReportHeader.StartEvidence.Time.FromMyCarTime().ToLocalTime()
                            : DateTime.Now;

                        label_number.Visibility = ViewStates.Gone;
                        label_number_height_helper.Visibility = ViewStates.Gone;
                    }

                    break;

                // The reading is prefilled to one decimal. For example, 12345.67 becomes
                // "12345.7", and the helper label names the moment the reading applies to.
                case SynchronizeType.EvidenceStartCounter:
                    if (ReportHeader != null)
                    {
                        datePicker.DateTime = ReportHeader.StartEvidence.Time > 0
                            ? ReportHeader.StartEvidence.Time.FromMyCarTime().ToLocalTime()
                            : DateTime.Now;

                        var date = ReportHeader != null ? ReportHeader.StartEvidence.Time.FromMyCarTime().ToLocalTime() : DateTime.Now;
                        label_number_height_helper.Text = $"Stan licznika na dzień\n{date:dd MMM yyyy 'godz.' HH:mm}";
                        label_number.Text = ReportHeader.StartEvidence.Value.ToString("F1");
                    }

                    break;

                // The picker is set to the evidence start and the number to the EndEvidence
                // reading.
                case SynchronizeType.EvidenceStop:

                    if (ReportHeader != null)
                    {
                        datePicker.DateTime = ReportHeader.StartEvidence.Time.FromMyCarTime().ToLocalTime();
                        label_number.Text = ReportHeader.EndEvidence.Value.ToString("F1");
                    }

                    break;

                // The period start reading uses the header's period start time and value for the
                // picker, the label and the number.
                case SynchronizeType.RozStart:

                    if (ReportHeader.StartEvidence.Time <= 0)
                    {
                        return;
                    }

                    var start_roz = ReportHeader != null ? ReportHeader.StartPeriod.Time.FromMyCarTime().ToLocalTime() : DateTime.Now;
                    datePicker.DateTime = start_roz;
                    label_number_height_helper.Text = $"Stan licznika na dzień\n{start_roz:dd MMM yyyy 'godz.' HH:mm}";
                    label_number.Text = ReportHeader != null ? ReportHeader.StartPeriod.Value.ToString("F1") : "";

                    break;

                case SynchronizeType.RozStop:

                    if (ReportHeader.StartEvidence.Time <= 0)
                    {
                        return;
                    }

                    // In current-month mode the end reading refers to now; otherwise it refers to
                    // the period end from the header.
                    var stop_roz = RadioPeriod.CheckedRadioButtonId == Resource.Id.radiopanel_vatreport_prev
                        ? DateTime.Now
                        : ReportHeader.EndPeriod.Time.FromMyCarTime().ToLocalTime();
                    datePicker.DateTime = stop_roz;
                    label_number_height_helper.Text = $"Stan licznika na dzień\n{stop_roz:dd MMM yyyy 'godz.' HH:mm}";
                    label_number.Text = ReportHeader != null ? ReportHeader.EndPeriod.Value.ToString("F1") : "";

                    break;
            }

            label_number.Hint = "Stan licznika (km)";

            AlertDialog.Builder dialogBuilder = new AlertDialog.Builder(Activity);
            dialogBuilder.SetTitle(title);
            dialogBuilder.SetView(dialog_view);
            dialogBuilder.SetPositiveButton(Resource.String.dialog_ok, delegate { });
            dialogBuilder.SetNegativeButton(Resource.String.dialog_cancel, delegate { });

            // Reset appears only for the date-visible dialog once evidence has started. It sends
            // -1 for both date and value, as a period request for evidence types or a counter sync
            // for period types.
            if (dateVisible && ReportHeader.StartEvidence.Time > 0)
            {
                dialogBuilder.SetNeutralButton(Resource.String.reset, (s, ev) =>
                {
                    switch (type)
                    {
                        case SynchronizeType.EvidenceStart:
                        case SynchronizeType.EvidenceStop:

                            EdditedPeriod = new SetVatPeriodRequest();
                            EdditedPeriod.EppDate = -1;
                            EdditedPeriod.IdMeasureObject = ComboBox.SelectedVehicle.IdMeasureObject;
                            EdditedPeriod.IsStart = type == SynchronizeType.EvidenceStart;
                            EdditedPeriod.Value = -1;
                            CacheMgr.SetVatPeriodAsync(EdditedPeriod, SetVatPeriodComplete);
                            break;

                        case SynchronizeType.RozStart:
                        case SynchronizeType.RozStop:

                            EditedSync = new CounterSynchRequest();
                            EditedSync.IdVehicle = ComboBox.SelectedVehicle.IdMeasureObject;
                            // Now is true only when the period end is being reset.
                            EditedSync.Now = type == SynchronizeType.RozStop;
                            EditedSync.SynchTime = -1;
                            EditedSync.Value = -1.0f;
                            CacheMgr.CounterSynchronizeAsync(EditedSync, CounterSynchronizeComplete);
                            break;
                    }

                    (Activity as MainActivity).ShowIndicator();
                });
            }

            // As in ShowEditDate, the handler is attached after Show so that a parse failure can
            // return without dismissing.
            var dialog = dialogBuilder.Create();
            dialog.Show();
            dialog.GetButton((int)DialogButtonType.Positive).Click += (object sender, EventArgs e) =>
            {
                switch (type)
                {
                    case SynchronizeType.EvidenceStart:
                    case SynchronizeType.EvidenceStop:

                        // An evidence start is sent as 00:00 of the picked day; an evidence stop
                        // is sent as the last tick of that day. Both are converted to UTC MyCar
                        // time.
                        EdditedPeriod = new SetVatPeriodRequest();
                        DateTime date1 = type == SynchronizeType.EvidenceStart || type == SynchronizeType.EvidenceStartCounter
                            ? datePicker.DateTime.Date
                            : datePicker.DateTime.Date.AddDays(1).AddTicks(-1);

                        EdditedPeriod.EppDate = date1.ToUniversalTime().ToMyCarTime();
                        EdditedPeriod.IdMeasureObject = ComboBox.SelectedVehicle.IdMeasureObject;
                        EdditedPeriod.IsStart = type == SynchronizeType.EvidenceStart;

                        if (type == SynchronizeType.EvidenceStartCounter && !float.TryParse(label_number.Text, out EdditedPeriod.Value))
                        {
                            MessageCenter.ShowMessage(Activity, "Nieprawidłowy foramt liczbowy");
                            return;
                        }

                        CacheMgr.SetVatPeriodAsync(EdditedPeriod, SetVatPeriodComplete);

                        break;
                    // The starting counter reading is synchronised at 00:00 of the picked day with
                    // Now set to false. TryParse and the F1 prefill both use the current culture,
                    // so the prefilled text parses back.
                    case SynchronizeType.EvidenceStartCounter:

                        EditedSync = new CounterSynchRequest();
                        EditedSync.IdVehicle = ComboBox.SelectedVehicle.IdMeasureObject;
                        EditedSync.Now = false;
                        var date = datePicker.DateTime.Date;
                        EditedSync.SynchTime = date.ToUniversalTime().ToMyCarTime();
                        if (!float.TryParse(label_number.Text, out EditedSync.Value))
                        {
                            // On bad input the method returns before the indicator and Dismiss,
                            // leaving the dialog open for correction.
                            MessageCenter.ShowMessage(Activity, "Nieprawidłowy foramt liczbowy");
                            return;
                        }

                        CacheMgr.CounterSynchronizeAsync(EditedSync, CounterSynchronizeComplete);

                        break;
                    case SynchronizeType.RozStart:
                    case SynchronizeType.RozStop:

                        EditedSync = new CounterSynchRequest();
                        EditedSync.IdVehicle = ComboBox.SelectedVehicle.IdMeasureObject;
                        // Now is true only for the end reading in current-month mode, matching the
                        // dialog that prefilled it with the current time.
                        EditedSync.Now = type == SynchronizeType.RozStop && RadioPeriod.CheckedRadioButtonId == Resource.Id.radiopanel_vatreport_prev;

                        // Start readings use 00:00 of the picked local day in UTC. End readings
                        // add one day minus 1 ms to that UTC value. At UTC+1, picking 15 March
                        // gives 14 March 23:00 UTC for a start and 15 March 22:59:59.999 UTC for
                        // an end, which is the end of the local day.
                        date = datePicker.DateTime.Date;
                        var time = date.ToUniversalTime();
                        if (type == SynchronizeType.RozStop)
                        {
                            date = time.AddDays(1);
                            date = date.AddMilliseconds(-1);
                            time = date;
                        }

                        EditedSync.SynchTime = time.ToMyCarTime();
                        if (!float.TryParse(label_number.Text, out EditedSync.Value))
                        {
                            MessageCenter.ShowMessage(Activity, "Nieprawidłowy foramt liczbowy");
                            return;
                        }

                        CacheMgr.CounterSynchronizeAsync(EditedSync, CounterSynchronizeComplete);

                        break;
                }

                (Activity as MainActivity).ShowIndicator();

                // The dialog closes only after a request has been sent.
                dialog.Dismiss();
            };
        }

        /// <summary>
        /// Writes the header's three date/counter pairs into the cells, with dates as dd.MM.yyyy
        /// and readings as one-decimal N1 with " km". A pair is left blank when its time is zero or
        /// less. ReportHeader must be set before calling this.
        /// </summary>
        private void UpdateDates()
        {
            string fromStr = ReportHeader.StartEvidence.Time > 0 ? string.Format("{0}", ReportHeader.StartEvidence.Time.FromMyCarTime().ToLocalTime().ToString("dd.MM.yyyy")) : "";
            TextEvFrom.Text = fromStr;
            TextEvFromCount.Text = ReportHeader.StartEvidence.Time > 0 ? string.Format("{0:N1} km", ReportHeader.StartEvidence.Value) : "";

            fromStr = ReportHeader.StartPeriod.Time > 0 ? string.Format("{0}", ReportHeader.StartPeriod.Time.FromMyCarTime().ToLocalTime().ToString("dd.MM.yyyy")) : "";
            TextRozFrom.Text = fromStr;
            TextRozFromCount.Text = ReportHeader.StartPeriod.Time > 0 ? string.Format("{0:N1} km", ReportHeader.StartPeriod.Value) : "";
            string toStr = ReportHeader.EndPeriod.Time > 0 ? string.Format("{0}", ReportHeader.EndPeriod.Time.FromMyCarTime().ToLocalTime().ToString("dd.MM.yyyy")) : "";
            TextRozTo.Text = toStr;
            TextRozToCount.Text = ReportHeader.EndPeriod.Time > 0 ? string.Format("{0:N1} km", ReportHeader.EndPeriod.Value) : "";
        }

        #endregion

        /// <summary>
        /// Tells the shared dialogs which value they edit. EvidenceStart and EvidenceStop map to
        /// period requests, while EvidenceStartCounter, RozStart and RozStop map to
        /// counter-synchronisation requests.
        /// </summary>
        enum SynchronizeType : int
        {
            EvidenceStart,
            EvidenceStartCounter,
            EvidenceStop,
            RozStart,
            RozStop,
        }
    }
}
