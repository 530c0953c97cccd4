/*
 * Shows a table of route segments over the date range picked in the header, either for the vehicle
 * chosen in a combo box or, through the person constructor, for one driver. OnCreateView inflates
 * the layout once, and SetContent wires the views and builds the shared Columns list from the enum
 * values, the permissions and the saved order. OnResume starts the request chain: vehicles, then
 * active cars and routes in vehicle mode, or routes directly for a person. Every asynchronous
 * callback switches to the UI thread before touching views. Header cells open popups that move,
 * hide or pick columns, and the resulting order and visibility are written to preferences on
 * pause.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Gms.Common;
using Android.Graphics;
using Android.OS;
using Android.Preferences;
using Android.Text;
using Android.Views;
using Android.Widget;
using AppsLibrary.Cache;
using AppsLibrary.Cache.CObjReports;
using AppsLibrary.Communication.MyCarWebService;
using DataObjects;
using MyCar.Droid.Helper;
using MyCar.Droid.Helpers;
using Org.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using TTools.Log;
using Autolog.Requests;
using LogLevel = TTools.Log.Logs.LogLevel;

namespace MyCar.Droid
{
    /// <summary>
    /// Fragment for the route report; it is also the comparer passed to Routes.Sort, so loaded
    /// segments are ordered newest first.
    /// </summary>
    public class FragmentRouteReport : BaseFragment, IComparer<RouteSegment>
    {
        /// <summary>
        /// Header row height in pixels, converted from 35 dp. SetHeaders also uses it as the width
        /// of the trailing plus cell.
        /// </summary>
        int tableHeaderPixelHeight = DisplayDimens.dpToPx(35);

        View emptyListViewLabel;
        public override string Name { get; set; } = "Raport tras";
        View tableLayout;
        View fragmentLayout;
        PopupWindow popupHeader;
        PopupWindow popupColumnList;
        TableRow tableRowHeader;
        TableLayout tableHeader;
        /// <summary>
        /// Replaced by each successful routes reply. Its indexes must match the row positions in
        /// the list, because item clicks pass the clicked position into this list to the map
        /// fragment.
        /// </summary>
        List<RouteSegment> Routes = new List<RouteSegment>();
        MyCarDatePicker datePicker;
        VehicleComboBox vehiclesComboBox;
        ListView listViewRoutes;
        RouteListAdapter routeListAdapter;
        ColumnsListAdapter columnListAdapter;

        /// <summary>
        /// Shared by reference with RouteListAdapter and ColumnsListAdapter. The popups change
        /// Visible in place, and GetColumnOrder replaces the whole list.
        /// </summary>
        List<Column> Columns;

        /// <summary>
        /// Only the person constructor sets this. It selects the person request, the person column
        /// enum, the person preference key and the hidden vehicle combo box.
        /// </summary>
        bool IsPersonReport = false;
        string Email;

        //synchro
        int _CurrentIdRequest = 0;

        /// <summary>
        /// Measures how long the active-cars request takes; ActiveCarsComplete stops it and writes
        /// the elapsed time to the console.
        /// </summary>
        Stopwatch aciveCarsStopwatch = new Stopwatch();

        /// <summary>
        /// Required in person mode: GetRoutes, SendEmail and SetContent read its id, RFID and names
        /// without a null check.
        /// </summary>
        public Person Driver;

        /// <summary>
        /// Report for all cars
        /// </summary>
        public FragmentRouteReport()
        {
            // Vehicle-mode constructor; IsPersonReport keeps its default of false.
            Routes = new List<RouteSegment>();
        }
        /// <summary>
        /// Report for only one person
        /// </summary>
        /// <param name="person"></param>
        public FragmentRouteReport(Person person)
        {
            // Person-mode constructor; the report is limited to this driver.
            Driver = person;
            IsPersonReport = true;
        }

        /// <summary>
        /// Marks the vehicles that were active in the picked period. Each call increments
        /// _CurrentIdRequest and stamps the request with it, so only the reply to the latest call
        /// is applied. Example: two quick date changes send ids 1 and 2, and a late reply 1 is then
        /// ignored.
        /// </summary>
        void ActiveCars()
        {
            // Person mode hides the combo box, so there is nothing to mark.
            if (IsPersonReport) return;

            // Clears the old marks at once so the previous range's state is not shown while the
            // reply is pending.
            vehiclesComboBox.SetActiveCars(null);
            var gvr = new Autolog.Requests.ActiveCarsRequest()
            {
                IdRequest = ++_CurrentIdRequest,
                From = datePicker.From.ToUniversalTime().ToMyCarTime(),
                To = datePicker.To.ToUniversalTime().ToMyCarTime()
            };
            // The stopwatch is restarted after the async call is issued, so the logged time runs
            // from that point to the callback.
            CacheMgr.ActivCarsAsync(gvr, ActiveCarsComplete);
            aciveCarsStopwatch.Reset();
            aciveCarsStopwatch.Start();
        }

        /// <summary>
        /// Callback for ActiveCars. It may run off the UI thread, so the combo box update is posted
        /// through RunSafeOnUiThread.
        /// </summary>
        void ActiveCarsComplete(AppsLibrary.Request request)
        {
            aciveCarsStopwatch.Stop();
            Console.WriteLine("@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@Time elapsed: {0}", aciveCarsStopwatch.Elapsed);
            CacheRequest cRequest = (CacheRequest)request;
            // Non-Ok results are dropped silently, and the combo box stays cleared from
            // ActiveCars.
            if ((Autolog.Requests.ResultCodes)cRequest.ResultCode == ResultCodes.Ok)
            {
                ActiveCarsReply reply = (ActiveCarsReply)cRequest.RequestReply;
                // Stale replies are discarded by id. The View null check skips the update when the
                // fragment's view is gone by the time the lambda runs.
                if (reply.IdRequest == _CurrentIdRequest)
                    Activity.RunSafeOnUiThread(() => { if (View != null) vehiclesComboBox.SetActiveCars(reply.Vehicles); });
            }
        }

        /// <summary>
        /// Builds one header cell on top of GetCellView, with a larger font, one line and white
        /// text on the header background. A click opens the column popup anchored to the cell. The
        /// popup looks up the cell's index in tableRowHeader when opened, so it uses the cell's
        /// current position after moves.
        /// </summary>
        void AddHeaderCell(TableRow row, string content, int width, int height)
        {
            TextView tv = GetCellView(row, content, width, height);
            tv.TextSize = 14;
            tv.SetSingleLine(true);
            tv.Gravity = GravityFlags.CenterVertical | GravityFlags.Center;
            tv.Ellipsize = TextUtils.TruncateAt.End;

            tv.SetBackgroundResource(Resource.Drawable.table_header_cell);
            tv.SetTextColor(Color.White);
            tv.SetPadding(0, 0, 0, 0);

            tv.Click += (sender, e) =>
            {
                // The captured title is used only for the measurement event.
                MobileMeasurement.RouteReportColumnClick(content);
                ShowPopupWindow(sender as View, tableRowHeader);
            };
            row.AddView(tv);
        }

        /// <summary>
        /// The flag is passed as the collapsed state, so true hides the column in tableHeader.
        /// </summary>
        void CollapseColumn(int index, bool visible)
        {
            tableHeader.SetColumnCollapsed(index, visible);
        }
        /// <summary>
        /// Creates a table TextView with fixed pixel width and height, at most two lines,
        /// ellipsized at the end.
        /// </summary>
        TextView GetCellView(TableRow row, string content, int width, int height)
        {
            TextView tv = new TextView(Activity);
            tv.TextSize = 12;
            tv.SetMaxLines(2);
            tv.Ellipsize = TextUtils.TruncateAt.End;

            tv.SetBackgroundResource(Resource.Drawable.table_cell);

            tv.Gravity = GravityFlags.CenterVertical | GravityFlags.Center;

            TableRow.LayoutParams layParams = new TableRow.LayoutParams();
            layParams.Width = width;
            layParams.Height = height;
            // The one-pixel right margin leaves a gap between neighbouring cells.
            layParams.RightMargin = 1;
            tv.LayoutParameters = layParams;

            tv.Text = content;
            
            return tv;
        }

        /// <summary>
        /// Rebuilds Columns. It starts from every value of the column enum for the current mode,
        /// removes those the version or permissions do not allow, and then applies the saved order
        /// if it still fits; otherwise every allowed column is shown in enum order.
        /// </summary>
        void GetColumnOrder()
        {
            var personColumns = Enum.GetValues(typeof(RoutesPersonReportCfg.Columns))
                .Cast<RoutesPersonReportCfg.Columns>().ToList();

            var columns = Enum.GetValues(typeof(RouteReportConfig.Columns))
                .Cast<RouteReportConfig.Columns>().ToList();

            // Non-pro builds drop the cargo and binder columns from both lists.
            if (!CacheMgr.IsProVersion)
            {
                personColumns.Remove(RoutesPersonReportCfg.Columns.CargoAttached);
                personColumns.Remove(RoutesPersonReportCfg.Columns.CargoDetached);

                columns.Remove(RouteReportConfig.Columns.ReleaseBinder);
                columns.Remove(RouteReportConfig.Columns.TieBinder);
            }

            if (!MyCarWebService.Instance.IsPermitted(EMyCarPermission.ValidationStop))
            {
                personColumns.Remove(RoutesPersonReportCfg.Columns.ValidationStopArrival);
                personColumns.Remove(RoutesPersonReportCfg.Columns.ValidationStopDeparture);
                personColumns.Remove(RoutesPersonReportCfg.Columns.ValidationTimeTotal);
                personColumns.Remove(RoutesPersonReportCfg.Columns.ValidationStopAttachments);
                personColumns.Remove(RoutesPersonReportCfg.Columns.ValidationWaitingAttachments);
                personColumns.Remove(RoutesPersonReportCfg.Columns.ValidationUnloadingAttachments);

                columns.Remove(RouteReportConfig.Columns.ValidationStopArrival);
                columns.Remove(RouteReportConfig.Columns.ValidationStopDeparture);
                columns.Remove(RouteReportConfig.Columns.ValidationTotalTime);
                columns.Remove(RouteReportConfig.Columns.ValidationStopAttachments);
                columns.Remove(RouteReportConfig.Columns.ValidationWaitingAttachments);
                columns.Remove(RouteReportConfig.Columns.ValidationUnloadingAttachments);
            }

            if (!MyCarWebService.Instance.IsPermitted(EMyCarPermission.Trailer))
            {
                personColumns.Remove(RoutesPersonReportCfg.Columns.AttachedTrailer);
                personColumns.Remove(RoutesPersonReportCfg.Columns.DetachedTrailer);

                columns.Remove(RouteReportConfig.Columns.TrailerName);
                columns.Remove(RouteReportConfig.Columns.TrailerCompleteStatus);
            }

            // The Supporter column exists only in the vehicle enum, so only that list changes
            // here.
            if (!MyCarWebService.Instance.IsPermitted(EMyCarPermission.MobileAutopilot))
            {
                columns.Remove(RouteReportConfig.Columns.Supporter);
            }

            Columns = new List<Column>();

            // Counted after the removals. The saved order is accepted only when its entry count
            // matches, so a change in version or permissions that changes the count discards it.
            // Example: 20 saved entries against 18 allowed columns leads to the default order.
            int columnsCount = IsPersonReport ? personColumns.Count : columns.Count;
            // Because + binds tighter than ?:, the "_pro" suffix goes only on the vehicle key; the
            // person key is the same in both versions. This key must match the one SaveColumnOrder
            // writes.
            string columnOrder = PreferenceManager.GetDefaultSharedPreferences(Activity)
                .GetString(IsPersonReport ? "person_column_order" : "column_order" + (CacheMgr.IsProVersion ? "_pro" : ""), "");
            bool ordered = false;
            if (!columnOrder.Equals(""))
            {
                // The expected format is space-separated "typeId=flag" pairs, as SaveColumnOrder
                // writes them, e.g. "3=1 0=0 7=1". This example gives column 0 the type 3,
                // visible, and column 1 the type 0, hidden.
                string[] columnOrders = columnOrder.Split(' ');
                if (columnOrders.Length == columnsCount)
                {
                    try
                    {
                        for (int i = 0; i < columnOrders.Length; i++)
                        {
                            string[] parts = columnOrders[i].Split('=');
                            // A malformed pair throws from int.Parse or parts[1]. The empty catch
                            // then leaves ordered false, and the partly filled list is cleared
                            // below.
                            int reportColumnId = int.Parse(parts[0]);
                            bool visible = parts[1] == "1";

                            if (IsPersonReport)
                            {
                                // The stored id is cast straight back to the enum; its position i
                                // in the string becomes the Column index.
                                var c = (RoutesPersonReportCfg.Columns)reportColumnId;

                                Columns.Add(new Column(i, c.ToString().Translate(Activity), c) { Visible = visible });
                            }
                            else
                            {
                                var c = (RouteReportConfig.Columns)reportColumnId;

                                Columns.Add(new Column(i, c.ToString().Translate(Activity), c) { Visible = visible });
                            }
                        }
                        ordered = true;
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // Default path: all allowed columns in enum order, each visible.
            if (!ordered)
            {
                Columns.Clear();
                for (int i = 0; i < columnsCount; i++)
                {
                    Column c = null;
                    if (IsPersonReport)
                    {
                        c = new Column(i, personColumns[i].ToString().Translate(Activity), personColumns[i]);
                    }
                    else
                    {
                        c = new Column(i, columns[i].ToString().Translate(Activity), columns[i]);
                    }
                    Columns.Add(c);
                    c.Visible = true;
                }
            }
        }

        /// <summary>
        ///Gets routes for the selected vehicle or for the driver
        /// </summary>
        void GetRoutes()
        {
            // Both modes convert the picker dates to UTC and then to service time. Both use
            // GetRoutesComplete, which can be called several times with progress before the final
            // result.
            if (IsPersonReport)
            {
                var rr = new RoutesPersonRequest
                {
                    IdPerson = Driver.IdPerson,
                    From = datePicker.From.ToUniversalTime().ToMyCarTime(),
                    To = datePicker.To.ToUniversalTime().ToMyCarTime()
                };

                // A driver without a positive person id but with an RFID is requested by RFID as
                // well.
                if (Driver.IdPerson <= 0 && Driver.RFID > 0) rr.RFID = Driver.RFID;

                (Activity as MainActivity).ShowIndicator();
                (Activity as MainActivity).UpdateIndicator(0);
                MainActivity.Log($"Call PersonReport From {rr.From} To {rr.To}", LogLevel.Info);
                CacheMgr.GetRoutesPersonAsync(rr, GetRoutesComplete);
            }
            else
            {
                // With no vehicle selected, no request is sent. The indicator is hidden, and the
                // measurement below is not recorded.
                if (vehiclesComboBox.SelectedVehicle == null)
                {
                    (Activity as MainActivity).HideIndicator();
                    return;
                }

                var rr = new Autolog.Requests.RoutesRequest
                {
                    From = datePicker.From.ToUniversalTime().ToMyCarTime(),
                    To = datePicker.To.ToUniversalTime().ToMyCarTime(),
                    VehicleId = vehiclesComboBox.SelectedVehicle.IdMeasureObject
                };
                (Activity as MainActivity).ShowIndicator();
                (Activity as MainActivity).UpdateIndicator(0);
                MainActivity.Log($"Call RoutesReport From {rr.From} To {rr.To}", LogLevel.Info);
                CacheMgr.GetRoutesAsync(rr, GetRoutesComplete);
            }
            // Recorded only when a request was actually sent in either branch.
            MobileMeasurement.RouteReportGenerate();
        }

        /// <summary>
        /// Handles every callback of a routes request on the UI thread. Timeout is checked first
        /// and offers a retry through GetRoutes. An unfinished request only updates the progress
        /// indicator and returns early, leaving it visible. Ok replaces Routes, sorts them, turns
        /// them into string rows in Columns order and fills the table. Other result codes offer a
        /// retry. All branches except progress hide the indicator.
        /// </summary>
        void GetRoutesComplete(AppsLibrary.Request request)
        {
            Activity.RunSafeOnUiThread(() =>
            {
                CacheRequest cRequest = (CacheRequest)request;
                if (request.RequestResult == AppsLibrary.ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout", LogLevel.Error);
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), GetRoutes);
                }
                else if (cRequest.RequestProgress != AppsLibrary.ReqProgress.Completed)
                {
                    MainActivity.Log("Progress - " + cRequest.ProgressInPercent.ToString("F2"), LogLevel.Info);
                    (Activity as MainActivity).UpdateIndicator(cRequest.ProgressInPercent);
                    return;
                }
                else if ((ResultCodes)cRequest.ResultCode == ResultCodes.Ok)
                {
                    (Activity as MainActivity).UpdateIndicator(100);
                    //wynik
                    var list = (List<RouteSegment>)cRequest.RequestReply;
                    Routes = list;
                    MainActivity.Log($"Ok Routes Count - {Routes.Count}", LogLevel.Info);
                    // Sorting before building the rows keeps each row position equal to its index
                    // in Routes, which the item click depends on.
                    Routes.Sort(this);
                    List<List<string>> data;

                    if (IsPersonReport)
                    {
                        // The column types are taken in the current Columns order, so each row's
                        // cells line up with the header cells SetHeaders builds from the same
                        // list.
                        List<RoutesPersonReportCfg.Columns> c = Columns.ConvertAll(col => (RoutesPersonReportCfg.Columns)col.TypeId);
                        data = Routes.ToArrayOfStringArrayPerson(c);
                        // When a driver is known and the DriverName column is present, that cell
                        // in every row is overwritten with the first name, a space and the last
                        // name.
                        foreach (var row in data)
                            if (Driver != null && c.Contains(RoutesPersonReportCfg.Columns.DriverName))
                                row[c.IndexOf(RoutesPersonReportCfg.Columns.DriverName)] = Driver.Name + " " + Driver.LastName;
                    }
                    else
                    {
                        List<RouteReportConfig.Columns> c = Columns.ConvertAll(col => (RouteReportConfig.Columns)col.TypeId);
                        data = Routes.ToArrayOfStringArray(c);
                    }

                    // Recreated around the same Columns list, so it reflects the current
                    // visibility flags.
                    columnListAdapter = new ColumnsListAdapter(Activity, Columns);
                    PopulateTable(data);
                }
                else
                {
                    MainActivity.Log(cRequest.ResultCode.ToString(), LogLevel.Info);
                    MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), GetRoutes);
                }
                (Activity as MainActivity).HideIndicator();
            });
        }

        /// <summary>
        /// First step of the vehicle-mode chain. The indicator shown here is hidden on error, or
        /// later by the routes callback on success.
        /// </summary>
        void GetVehicles()
        {
            (Activity as MainActivity).ShowIndicator();
            CacheMgr.GetVehiclesAsync(GetVehiclesComplete);
        }

        /// <summary>
        /// On Ok it fills the combo box and then calls ActiveCars and GetRoutes in that order. The
        /// indicator stays visible for the routes request. Timeouts and errors hide it and offer a
        /// retry of GetVehicles.
        /// </summary>
        void GetVehiclesComplete(AppsLibrary.Request request)
        {
            CacheRequest cRequest = (CacheRequest)request;
            Activity.RunSafeOnUiThread(() =>
            {
                if (request.RequestResult == AppsLibrary.ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout", LogLevel.Error);
                    (Activity as MainActivity).HideIndicator();
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), GetVehicles);
                    return;
                }

                if ((ResultCodes)cRequest.ResultCode == ResultCodes.Ok)
                {
                    MainActivity.Log("Ok", LogLevel.Debug);
                    //wynik
                    var list = (AppsLibrary.CObjVehicles)cRequest.RequestReply;

                    vehiclesComboBox.Initialize(list.Vehicles);
                    ActiveCars();
                    GetRoutes();
                }
                else
                {
                    MainActivity.Log(cRequest.ResultCode.ToString(), LogLevel.Debug);
                    (Activity as MainActivity).HideIndicator();
                    MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), GetVehicles);
                }
            });
        }

        /// <summary>
        /// Finds the nearest column to the left that is not collapsed, swaps the two header views
        /// and lets the list adapter reorder its cells to match. It returns the new index, or the
        /// same index if no visible column is further left. Example: with column 2 collapsed,
        /// moving 3 picks 1.
        /// </summary>
        int MoveColumnToLeft(int columnIndex)
        {
            int left = -1;
            for (int i = columnIndex - 1; i >= 0; i--)
            {
                if (!tableHeader.IsColumnCollapsed(i))
                {
                    left = i;
                    break;
                }
            }
            if (left < 0)
                return columnIndex;

            var view = tableRowHeader.GetChildAt(columnIndex);
            var viewToLeft = tableRowHeader.GetChildAt(left);
            // replaceView expects the view with the lower index first, so the left neighbour is
            // passed as currentView.
            replaceView(viewToLeft, view);
            routeListAdapter.ReorderColumn(columnIndex, left);
            return left;
        }
        /// <summary>
        /// Mirror of MoveColumnToLeft. The scan stops at Columns.Count, so the plus cell after the
        /// last column is never a target.
        /// </summary>
        int MoveColumnToRight(int columnIndex)
        {
            int right = -1;
            for (int i = columnIndex + 1; i < Columns.Count; i++)
            {
                if (!tableHeader.IsColumnCollapsed(i))
                {
                    right = i;
                    break;
                }
            }
            if (right < 0)
                return columnIndex;

            var view = tableRowHeader.GetChildAt(columnIndex);
            var viewToRight = tableRowHeader.GetChildAt(right);
            // Here the moving view already has the lower index, so it is passed first.
            replaceView(view, viewToRight);
            routeListAdapter.ReorderColumn(columnIndex, right);
            return right;
        }

        /// <summary>
        /// Hides the ll_header block in landscape and shows it otherwise. OnResume calls it on each
        /// resume.
        /// </summary>
        void OnLandscape()
        {
            if (Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape)
                View.FindViewById(Resource.Id.ll_header).Visibility = ViewStates.Gone;
            else
                View.FindViewById(Resource.Id.ll_header).Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// An empty list shows the empty label and hides the table, but still passes the empty rows
        /// to the adapter and rebuilds the headers. Afterwards the activity's orientation follows
        /// the sensor.
        /// </summary>
        void PopulateTable(List<List<string>> routes)
        {
            bool routesAvailable = routes.Count > 0;
            tableLayout.Visibility = routesAvailable ? ViewStates.Visible : ViewStates.Gone;
            emptyListViewLabel.Visibility = routesAvailable ? ViewStates.Gone : ViewStates.Visible;
            routeListAdapter.UpdateRoutes(routes);
            SetHeaders();

            Activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Sensor;
        }

        /// <summary>
        /// Writes the Columns list as "typeId=flag" pairs in list order, e.g. "3=1 5=0". TrimEnd
        /// drops the trailing space, so splitting on spaces in GetColumnOrder gives exactly one
        /// entry per column.
        /// </summary>
        void SaveColumnOrder()
        {
            string columnOrder = "";
            for (int i = 0; i < Columns.Count; i++)
            {
                columnOrder += Columns[i].TypeId.ToString() + "=" + (Columns[i].Visible ? "1" : "0") + " ";
            }
            string key = IsPersonReport ? "person_column_order" : "column_order" + (CacheMgr.IsProVersion ? "_pro" : "");
            // Same key rule as GetColumnOrder. Commit writes the preference synchronously.
            PreferenceManager.GetDefaultSharedPreferences(Activity).Edit().PutString(key, columnOrder.TrimEnd()).Commit();
        }

        /// <summary>
        /// Report is requested from 'CarListPerson' view so we need to call another method
        /// to retrieve report and send it as email
        /// </summary>
        void SendEmail()
        {
            // Builds a mail request for the same period and either the driver or the selected
            // vehicle. It sets the upper-cased device language, e.g. "en" gives "EN", and the
            // TypeIds of the visible columns. The request goes to MessageCenter's send-email
            // dialog, with SendEmailComplete as the callback.
            if (IsPersonReport)
            {
                var email = new RoutesPersonMailRequest();
                email.RoutesPersonRequest = new RoutesPersonRequest
                {
                    From = datePicker.From.ToMyCarTime(),
                    To = datePicker.To.ToMyCarTime(),
                    IdPerson = Driver.IdPerson
                };
                email.Email = Email;
                email.Lang = Java.Util.Locale.Default.Language.ToUpper();
                List<int> visibleCols = new List<int>();
                for (int i = 0; i < Columns.Count; i++)
                {
                    // Only visible columns with a non-negative TypeId are sent.
                    if (Columns[i].Visible &&
                        Columns[i].TypeId >= 0)
                        visibleCols.Add(Columns[i].TypeId);
                }
                email.VisibleCols = visibleCols;
                MainActivity.Log($"Call PersonRoutesEmail To - {email.Email}, IdPerson - {email.RoutesPersonRequest.IdPerson}, Lang - {email.Lang}, Columns - {visibleCols.ToString()}", LogLevel.Info);
                MessageCenter.ShowSendEmailMessage(Activity, email, SendEmailComplete);
            }
            else
            {
                // Without a selected vehicle the button does nothing.
                if (vehiclesComboBox.SelectedVehicle == null)
                    return;
                var email = new Autolog.Requests.RoutesMailRequest();
                email.RoutesRequest = new Autolog.Requests.RoutesRequest
                {
                    From = datePicker.From.ToMyCarTime(),
                    To = datePicker.To.ToMyCarTime(),
                    VehicleId = vehiclesComboBox.SelectedVehicle.IdMeasureObject
                };
                email.Email = Email;
                email.Lang = Java.Util.Locale.Default.Language.ToUpper();
                List<int> visibleCols = new List<int>();
                for (int i = 0; i < Columns.Count; i++)
                {
                    if (Columns[i].Visible &&
                        Columns[i].TypeId >= 0)
                        visibleCols.Add(Columns[i].TypeId);
                }
                email.VisibleCols = visibleCols;
                MainActivity.Log($"Call RoutesEmail To - {email.Email}, Lang - {email.Lang}, Columns - {visibleCols.ToString()}", LogLevel.Info);
                MessageCenter.ShowSendEmailMessage(Activity, email, SendEmailComplete);
            }
        }

        /// <summary>
        /// The measurement event is recorded on every callback, before the result is checked.
        /// Timeouts and errors offer a retry that runs SendEmail again; Ok shows the sent
        /// confirmation.
        /// </summary>
        void SendEmailComplete(AppsLibrary.Request request)
        {
            MobileMeasurement.RouteReportSendEmail();
            CacheRequest cRequest = (CacheRequest)request;
            Activity.RunSafeOnUiThread(() =>
            {
                if (request.RequestResult == AppsLibrary.ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout", LogLevel.Error);
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), SendEmail);
                }
                else if ((ResultCodes)cRequest.ResultCode == ResultCodes.Ok)
                {
                    MainActivity.Log("Ok", LogLevel.Info);
                    //wynik
                    MessageCenter.ShowMessage(Activity, GetString(Resource.String.mycar_email_sent));
                }
                else
                {
                    MainActivity.Log(cRequest.ResultCode.ToString(), LogLevel.Info);
                    MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), SendEmail);
                }
                (Activity as MainActivity).HideIndicator();
            });
        }

        /// <summary>
        /// Runs once per inflated layout and looks up and wires the views. GetColumnOrder runs
        /// before the list adapter is created, so the adapter gets the built Columns list. The date
        /// picker and list view handlers are attached only while those fields are still null.
        /// </summary>
        void SetContent(View fragmentLayout)
        {
            if (tableHeader == null)
                tableHeader = fragmentLayout.FindViewById(Resource.Id.table_header) as TableLayout;

            if (tableRowHeader == null)
                tableRowHeader = fragmentLayout.FindViewById(Resource.Id.tableRowHeader) as TableRow;

            if (datePicker == null)
            {
                datePicker = fragmentLayout.FindViewById(Resource.Id.myCarDatePicker) as MyCarDatePicker;
                // Any date or period change refreshes the active-car marks and reloads the routes
                // for the new range.
                datePicker.DateChanged += (sender, e) =>
                {
                    if(e.ChangedByPeriod)
                        MobileMeasurement.RouteReportChangeDateClick();
                    else
                        MobileMeasurement.RouteReportPeriodClick(e.PeriodIndex.ToString());
                    ActiveCars();
                    GetRoutes();
                };
            }

            datePicker.Update();
            GetColumnOrder();

            tableLayout = fragmentLayout.FindViewById(Resource.Id.tableLayout);
            emptyListViewLabel = fragmentLayout.FindViewById(Resource.Id.tvListEmpty);

            if (listViewRoutes == null)
            {
                listViewRoutes = fragmentLayout.FindViewById<ListView>(Resource.Id.listViewRoutes);
                routeListAdapter = new RouteListAdapter(Activity, Columns, new List<List<string>>());
                listViewRoutes.Adapter = routeListAdapter;
                listViewRoutes.ItemClick += (sender, e) =>
                {
                    // Clicks on positions with no matching route are ignored.
                    if (e.Position > Routes.Count - 1)
                        return;
                    MobileMeasurement.RouteReportRouteClick();
                    var mGoogleApiAvailability = GoogleApiAvailability.Instance;
                    var availabiltyCode = mGoogleApiAvailability.IsGooglePlayServicesAvailable(Activity);
                    // The map fragment needs Google Play Services; otherwise the library's error
                    // dialog for the returned code is shown.
                    if (availabiltyCode == ConnectionResult.Success)
                    {
                        (Activity as MainActivity).ReplaceFragment(
                            new FragmentRouteMap(Routes, e.Position,
                            vehiclesComboBox.SelectedVehicle != null ? vehiclesComboBox.SelectedVehicle.UniqName : "", vehiclesComboBox.SelectedVehicle?.RegistrationNr), true, false);
                    }
                    else
                    {
                        mGoogleApiAvailability.GetErrorDialog(Activity, availabiltyCode, 0).Show();
                    }
                };
            }

            var header = fragmentLayout.FindViewById<HeaderView>(Resource.Id.headerView);
            // The header's right button starts the email flow.
            header.RightBtnClick += (sender, e) =>
            {
                MobileMeasurement.RouteReportEmailClick();
                SendEmail();
            };

            vehiclesComboBox = fragmentLayout.FindViewById(Resource.Id.vehicleComboBox) as VehicleComboBox;
            vehiclesComboBox.VehicleSelected += (sender, e) =>
            {
                MobileMeasurement.RouteReportVehicleClick();
                GetRoutes();
            };

            // Person mode shows the driver's full name in place of the vehicle combo box.
            if (IsPersonReport)
            {
                var textView = fragmentLayout.FindViewById(Resource.Id.tvSeleteVehicle) as TextView;
                textView.Visibility = ViewStates.Visible;
                vehiclesComboBox.Visibility = ViewStates.Gone;
                textView.Text = Driver.GetFullName();
            }
        }

        /// <summary>
        /// Opens a popup with a checklist of Columns. Tapping an item changes that column's Visible
        /// flag at once. OK then copies each flag to the table's collapsed state by the same index
        /// and refreshes the list.
        /// </summary>
        void ShowColumnList()
        {
            LayoutInflater layoutInflater = (LayoutInflater)Activity.GetSystemService(Context.LayoutInflaterService);
            View popupView = layoutInflater.Inflate(Resource.Layout.listview_popup_companies, null);
            ListView listView = (ListView)popupView.FindViewById(Resource.Id.listView);
            columnListAdapter = new ColumnsListAdapter(Activity, Columns);
            TextView title = (TextView)popupView.FindViewById(Resource.Id.title);
            title.SetText(Resource.String.routes_columns_popup_title);
            View btn_ok = popupView.FindViewById(Resource.Id.bt_ok);
            btn_ok.Click += (sender, e) =>
            {
                bool[] checkedList = columnListAdapter.GetCheckedList();
                // A null list only occurs when Columns is empty.
                if (checkedList == null)
                {
                    popupColumnList.Dismiss();
                    return;
                }

                for (int i = 0; i < checkedList.Length; i++)
                {
                    if (checkedList[i] == true)
                    {
                        tableHeader.SetColumnCollapsed(i, false);
                        Columns[i].Visible = true;
                    }
                    else
                    {
                        tableHeader.SetColumnCollapsed(i, true);
                        Columns[i].Visible = false;
                    }
                }
                routeListAdapter.NotifyDataSetChanged();
                MobileMeasurement.RouteReportColumnListAccept(Columns.Where(c => c.Visible).Select(c => c.HeaderTitle));
                popupColumnList.Dismiss();
            };

            listView.Adapter = columnListAdapter;
            // The popup is focusable and wraps its content; OutsideTouchable lets outside touches
            // reach it.
            popupColumnList = new PopupWindow(popupView, (int)WindowManagerLayoutParams.WrapContent, (int)WindowManagerLayoutParams.WrapContent, true);
            popupColumnList.SetBackgroundDrawable(Resources.GetDrawable(Resource.Drawable.popup_background_white));
            popupColumnList.OutsideTouchable = true;
            MobileMeasurement.RouteReportColumnListClick();
            popupColumnList.ShowAtLocation(View, GravityFlags.Center, (int)WindowManagerLayoutParams.WrapContent, (int)WindowManagerLayoutParams.WrapContent);
        }

        /// <summary>
        /// headerIndex is taken once, when the popup opens, and all of its buttons use that index.
        /// Move-left is hidden for index 0. Move-right is hidden only at the last child, and the
        /// plus cell occupies that slot, so the button stays visible for the last column, where
        /// MoveColumnToRight finds no target and changes nothing.
        /// </summary>
        void ShowPopupWindow(View view, ViewGroup parent)
        {
            int headerIndex = parent.IndexOfChild(view);

            popupHeader = new PopupWindow(Activity);
            LayoutInflater layoutInflater = (LayoutInflater)Activity.GetSystemService(Context.LayoutInflaterService);
            View popupView = layoutInflater.Inflate(Resource.Layout.tablet_table_header_popup_window, null);
            popupView.FindViewById(Resource.Id.btnColSelect).Click += (sender, e) =>
            {
                ShowColumnList();
            };
            View btn_move_up = popupView.FindViewById(Resource.Id.btnColMoveLeft);
            btn_move_up.Click += (sender, e) =>
            {
                MobileMeasurement.RouteReportMoveColumnLeft(Columns[headerIndex].HeaderTitle);
                MoveColumnToLeft(headerIndex);
                // The adapter is notified so the rows redraw with the reordered cells.
                routeListAdapter.NotifyDataSetChanged();
                popupHeader.Dismiss();
            };
            View btn_move_down = popupView.FindViewById(Resource.Id.btnColMoveRight);
            btn_move_down.Click += (sender, e) =>
            {
                MobileMeasurement.RouteReportMoveColumnRight(Columns[headerIndex].HeaderTitle);
                MoveColumnToRight(headerIndex);
                routeListAdapter.NotifyDataSetChanged();
                popupHeader.Dismiss();
            };
            View btn_move = popupView.FindViewById(Resource.Id.btnEditColumnList);
            btn_move.Click += (sender, e) =>
            {
                ShowColumnList();
                popupHeader.Dismiss();
            };
            View btn_collapse = popupView.FindViewById(Resource.Id.btnColCollapse);
            btn_collapse.Click += (sender, e) =>
            {
                MobileMeasurement.RouteReportCollapseColumnClick(Columns[headerIndex].HeaderTitle);
                // At least two columns must stay visible. With two or fewer visible, the tap is
                // ignored and the popup stays open.
                if (Columns.Count(c => c.Visible) <= 2)
                    return;

                CollapseColumn(headerIndex, true);
                Columns[headerIndex].Visible = false;
                routeListAdapter.NotifyDataSetChanged();
                popupHeader.Dismiss();
            };
            if (headerIndex == 0)
            {
                btn_move_up.Visibility = ViewStates.Invisible;
            }
            if (headerIndex >= parent.ChildCount - 1)
            {
                btn_move_down.Visibility = ViewStates.Invisible;
            }
            // Replaces the PopupWindow created above with one that holds the inflated view. It is
            // shown right below the tapped header cell.
            popupHeader = new PopupWindow(popupView, (int)WindowManagerLayoutParams.WrapContent, (int)WindowManagerLayoutParams.WrapContent, true);
            popupHeader.SetBackgroundDrawable(Resources.GetDrawable(Resource.Drawable.popup_background_grey));
            popupHeader.OutsideTouchable = true;
            popupHeader.ShowAsDropDown(view, 0, 0);
        }

        /// <summary>
        /// Casts the parent to ViewGroup, or returns null when the view has no parent.
        /// </summary>
        public static ViewGroup GetParent(View view)
        {
            return (ViewGroup)view.Parent;
        }

        /// <summary>
        /// Detaches the view from its parent if it has one.
        /// </summary>
        public static void removeView(View view)
        {
            ViewGroup parent = GetParent(view);
            if (parent != null)
                parent.RemoveView(view);
        }

        /// <summary>
        /// Reversed comparison gives descending start times. Example: segments starting at 10:00
        /// and 12:00 sort with 12:00 first.
        /// </summary>
        public int Compare(RouteSegment x, RouteSegment y)
        {
            return y.StartTime.CompareTo(x.StartTime);
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The retained instance keeps its fields across configuration changes, so
            // fragmentLayout and the wired views are reused.
            RetainInstance = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The layout is inflated and wired only once; later calls return the cached view.
            if (fragmentLayout == null)
            {
                fragmentLayout = inflater.Inflate(Resource.Layout.tablet_fragment_route_report, container, false);
                SetContent(fragmentLayout);
            }
            return fragmentLayout;
        }

        public override void OnPause()
        {
            base.OnPause();
            // The column order and visibility are saved on every pause.
            SaveColumnOrder();
        }

        public override void OnResume()
        {
            // Vehicle mode with an uninitialized combo box runs the full vehicles chain. Otherwise
            // routes are reloaded only when none are loaded.
            if (!vehiclesComboBox.Initialized && !IsPersonReport)
                GetVehicles();
            else if (Routes == null || Routes.Count == 0)//Already Initialized (and first Called) but no Routes are Available
                GetRoutes();
            OnLandscape();
            SetHeaders();
            base.OnResume();
        }

        /// <summary>
        /// Swaps two children of the same parent. The indexes are captured before either view is
        /// removed. currentView must have the lower index: for [A,B,C,D,E] with B and D, the steps
        /// give [A,C,E], then [A,D,C,E], then [A,D,C,B,E].
        /// </summary>
        public void replaceView(View currentView, View newView)
        {
            ViewGroup parent = GetParent(currentView);
            // A view without a parent leaves the layout unchanged.
            if (parent == null)
                return;

            var index = parent.IndexOfChild(currentView);
            var index2 = parent.IndexOfChild(newView);

            removeView(currentView);
            removeView(newView);

            parent.AddView(newView, index);
            parent.AddView(currentView, index2);
        }

        /// <summary>
        /// Rebuilds the header row from Columns in list order. Hidden columns are collapsed by
        /// index, and a square plus cell is appended at index Columns.Count to open the column
        /// list.
        /// </summary>
        public void SetHeaders()
        {
            tableRowHeader.RemoveAllViews();
            if (Columns != null && Columns.Count > 0)
            {
                //Normal column Header
                for (int i = 0; i < Columns.Count; ++i)
                {
                    Column c = Columns[i];
                    AddHeaderCell(tableRowHeader, c.HeaderTitle, c.ColumnPixelWidth, tableHeaderPixelHeight);

                    if (!c.Visible)
                        tableHeader.SetColumnCollapsed(i, true);
                }

                //Plus column Header
                TableRow.LayoutParams layParams = new TableRow.LayoutParams();
                // The width uses the height value so the cell starts square; its height is then
                // set to MatchParent so it fills the row.
                layParams.Width = tableHeaderPixelHeight;
                layParams.Height = tableHeaderPixelHeight;
                ImageView cell = new ImageView(Activity);
                layParams.Height = ViewGroup.LayoutParams.MatchParent;
                cell.LayoutParameters = layParams;
                cell.SetBackgroundResource(Resource.Drawable.table_header_cell);
                cell.SetImageResource(Resource.Drawable.ic_add_box_white_24dp);

                cell.Click += (sender, e) =>
                {
                    ShowColumnList();
                };
                tableRowHeader.AddView(cell);
            }
        }

        /// <summary>
        /// Checklist adapter over the same Columns list, so its taps change the Visible flags that
        /// the table reads.
        /// </summary>
        public class ColumnsListAdapter : BaseAdapter<Column>
        {
            List<Column> Columns;
            Context mContext;

            public override int Count { get { return Columns.Count; } }

            public ColumnsListAdapter(Context ctx, List<Column> columns)
            {
                mContext = ctx;
                Columns = columns;
            }

            public override Column this[int index]
            {
                get
                {
                    // An index past the end returns null instead of throwing.
                    if (Count <= index)
                        return null;
                    return Columns[index];
                }
            }

            /// <summary>
            /// Counts visible columns; the tap handler uses it to keep at least two checked.
            /// </summary>
            public int GetCheckedCount()
            {
                int count = 0;
                foreach (Column c in Columns)
                    if (c.Visible)
                        count++;
                return count;
            }

            /// <summary>
            /// Returns a snapshot of every column's Visible flag in Columns order, or null for an
            /// empty list.
            /// </summary>
            public bool[] GetCheckedList()
            {
                if (Count <= 0)
                    return null;
                bool[] array = new bool[Count];
                for (int i = 0; i < array.Length; i++)
                    array[i] = GetItem(i).Visible;
                return array;
            }

            // Get the Item object at position  
            public Column GetItem(int position)
            {
                if (Count <= position)
                    return null;
                return Columns[position];
            }

            // Get the row id associated with the specified position in the list  
            public override long GetItemId(int position)
            {
                // Every row id is 0; ids are not used.
                return 0;
            }

            // Get the View for the corresponding position in the Items List  
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                // A ViewHolder is created and the click handler attached only when a row view is
                // first inflated. Recycled views reuse both, and the holder is rebound to the
                // column at the current position.
                ViewHolder holder;

                if (convertView == null)
                {
                    LayoutInflater layoutInflater = (LayoutInflater)mContext.GetSystemService(Context.LayoutInflaterService);
                    convertView = layoutInflater.Inflate(Resource.Layout.item_checked_text_view, parent, false);

                    holder = new ViewHolder();

                    holder.Name = convertView.FindViewById<CheckedTextView>(Resource.Id.checkedTextView);

                    convertView.Click += (object sender, EventArgs e) =>
                    {
                        var checkedTextView = sender as CheckedTextView;
                        int checkedCount = GetCheckedCount();
                        // Unchecking is refused while two or fewer columns are checked. Example:
                        // from three visible, one can be unchecked, then the next uncheck is
                        // ignored.
                        if (checkedTextView.Checked && checkedCount <= 2)
                            return;
                        checkedTextView.Checked = !checkedTextView.Checked;
                        // The handler reads holder.SelectedColumn at click time, so a recycled row
                        // toggles whichever column it is currently bound to.
                        holder.SelectedColumn.Visible = checkedTextView.Checked;
                    };

                    // View.Tag takes a Java object, so the holder derives from Java.Lang.Object.
                    convertView.Tag = (Java.Lang.Object)holder;
                }
                else
                {
                    holder = (ViewHolder)convertView.Tag;
                }

                Column selectedColumn = this[position];
                holder.SelectedColumn = selectedColumn;
                holder.Name.Text = selectedColumn.HeaderTitle;
                holder.Name.Checked = selectedColumn.Visible;

                return convertView;
            }

            /// <summary>
            /// Holds the row's checkbox view and the column it currently shows.
            /// </summary>
            private class ViewHolder : Java.Lang.Object
            {
                public CheckedTextView Name;
                public Column SelectedColumn;
            }
        }
    }
}
