/*
 * Shows one vehicle's VAT route report for the From–To range as an editable table, and sends each
 * edit back through CacheMgr. OnCreateView fills the table from the report given to the
 * constructor. A reload through GetVatReport first loads the global config while GlobalConfig is
 * null, which GetGlobalCfgComplete turns into Config and Columns before calling GetVatReport
 * again. Cell, row, person and link edits all write the shared EdditedRequest, EdditedRowIndex and
 * LinkMod fields before calling ModRec; ModRecComplete then patches the row or reloads the report.
 * Every completion callback switches to the UI thread and hides the busy indicator that the
 * sending method showed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AppsLibrary;
using AppsLibrary.Cache;
using static AppsLibrary.Request;
using Autolog.Requests;
using DataObjects;
using MyCar.Classes;

namespace MyCar.Droid
{
    /// <summary>
    /// With RetainInstance set, one instance of this fragment keeps its report, config and cached
    /// layout across activity recreation.
    /// </summary>
    public class FragmentVATReportTable : BaseFragment
    {
        public override string Name { get; set; } = "Raport VAT";

        /// <summary>
        /// Inflated once by OnCreateView and returned on every later call, so the table and its
        /// click handlers are wired only a single time.
        /// </summary>
        private View fragmentLayout;

        /// <summary>
        /// Custom table view; PopulateTable gives it a new adapter on each successful load.
        /// </summary>
        private VatReportTableView ReportTable;

        /// <summary>
        /// Shown instead of the table for an empty report or a failed load, and then carries the
        /// translated result code.
        /// </summary>
        private TextView LblNoData;

        /// <summary>
        /// Built lazily by GetPersons and shared by the person picker and the row editor's spinner;
        /// the picker's search filter stays on it between dialogs.
        /// </summary>
        private ListAdapterPersons adapter;
        /// <summary>
        /// Starts as the config given to the constructor and is replaced with one parsed from
        /// GlobalConfig's XML; its Show/Empty flags decide which report columns exist.
        /// </summary>
        private RepVatCfg Config = new RepVatCfg();
        /// <summary>
        /// The position in this list is the table's column index, which the click handlers use to
        /// read TypeId; both GetGlobalCfgComplete and PopulateTable rebuild it.
        /// </summary>
        private List<Column> Columns;
        private TextView EdditedCell;
        /// <summary>
        /// The modification waiting to be sent; ModRec reads it, retry actions send it again, and a
        /// successful non-reloading edit sets it back to null.
        /// </summary>
        private RepVatModRecRequest EdditedRequest;
        /// <summary>
        /// Period request that SetVatPeriodComplete sends again on retry; set to null once the
        /// server accepts it.
        /// </summary>
        private SetVatPeriodRequest EdditedPeriod;
        /// <summary>
        /// -1 marks that no edit is pending; set together with EdditedRowIndex by the cell and
        /// person editors.
        /// </summary>
        private int EdditedColumnIndex = -1;
        /// <summary>
        /// Index into Report.Records of the row being edited; ModRec and ModRecComplete both read
        /// it, so it must stay valid until the reply arrives.
        /// </summary>
        private int EdditedRowIndex = -1;
        /// <summary>
        /// Start of the report range; passed unchanged to the report and email requests, as is To.
        /// </summary>
        private int From;
        /// <summary>
        /// Null until GetGlobalCfgComplete succeeds, and GetVatReport uses that null to decide
        /// whether to load the config first.
        /// </summary>
        private GlobalConfig GlobalConfig;
        /// <summary>
        /// Description id of the record whose changes are reverted; RepVatDelRec sends only when it
        /// is above zero, so the reset values 0 and -1 send nothing.
        /// </summary>
        private int IdEdditedDesc;
        /// <summary>
        /// True while the pending request links two neighbouring records; ModRec then leaves the
        /// request's fields as LinkRecords filled them, and success reloads the report.
        /// </summary>
        private bool LinkMod;
        /// <summary>
        /// Persons read from the cache; the row editor's spinner position is used as an index into
        /// this list.
        /// </summary>
        private List<Person> PersonsList = new List<Person>();
        /// <summary>
        /// Set to null at the start of every GetVatReport and replaced from the reply, so it is
        /// null while a reload is running.
        /// </summary>
        private RepVatReply Report;
        private int To;
        private int VehicleId;

        /// <summary>
        /// Keeps the given report and config so OnCreateView can fill the table at once, without a
        /// first network round trip.
        /// </summary>
        public FragmentVATReportTable(int vehicleId, int from, int to, RepVatCfg config, RepVatReply report)
        {
            // Lets the instance, and with it fragmentLayout and all edit state, survive the
            // rotations that OnResume allows.
            RetainInstance = true;
            VehicleId = vehicleId;
            Config = config;
            Report = report;
            From = from;
            To = to;
        }

        /// <summary>
        /// Opens a searchable person list for one table cell and sends an operator change for that
        /// row when a person is picked.
        /// </summary>
        private void BtnPersonClick(object cell, int row, int column)
        {
            // Person data comes from the cache synchronously, so the adapter is ready before the
            // list below uses it.
            if (adapter == null)
                GetPersons();

            var tv = cell as TextView;

            // Assigned only after the builder creates the dialog; the lambdas that dismiss it run
            // later, once it is shown.
            AlertDialog DialogList = null;
            var inflater = Activity.LayoutInflater;
            var LayoutList = inflater.Inflate(Resource.Layout.person_picker, null);

            var listView = LayoutList.FindViewById<ListView>(Resource.Id.ListView);
            // While the adapter is empty, the progress view stands in for the list.
            listView.EmptyView = LayoutList.FindViewById(Resource.Id.LoadProgress);

            listView.Adapter = adapter;
            // The item is read from the adapter and not from PersonsList, because the position is
            // within the possibly filtered list.
            listView.ItemClick += (sender, e) =>
            {
                EdditedRequest = new RepVatModRecRequest();
                EdditedRequest.RecDesc = new VatRecDesc();
                // The request carries only the worker id; ModRec adds the row's times, description
                // id and distance, since LinkMod is false here.
                EdditedRequest.ModType = FModRecordType.OperatorChanged;
                EdditedRequest.RecDesc.IdWorker = adapter[e.Position].IdPerson;
                EdditedRowIndex = row;
                EdditedColumnIndex = column;

                ModRec();

                DialogList.Dismiss();
            };

            var search = LayoutList.FindViewById<EditText>(Resource.Id.SearchTxt);
            var clear = LayoutList.FindViewById<View>(Resource.Id.BtnClearFilter);

            // The filter is applied to lowercase text on every keystroke.
            search.TextChanged += (sender, e) => { adapter.PerformSearch(e.Text.ToString().ToLower()); };
            // First press of the clear button empties a non-empty search and keeps the dialog
            // open; a press with the field already empty closes the dialog.
            clear.Click += (sender, e) =>
            {
                if (search.Text.Length > 0)
                {
                    search.Text = "";
                    return;
                }

                DialogList.Dismiss();
            };

            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            builder.SetView(LayoutList);
            DialogList = builder.Create();
            DialogList.Show();
        }

        /// <summary>
        /// Asks the cache for global config type 7, answered in GetGlobalCfgComplete.
        /// </summary>
        private void GetGlobalCfg()
        {
            GlobalCfgReadRequest RReq = new GlobalCfgReadRequest();
            RReq.GlobalConfigType = 7;
            CacheMgr.ReadGlobalCfgAsync(RReq, GetGlobalCfgComplete);

            (Activity as MainActivity).ShowIndicator();
        }

        /// <summary>
        /// Turns the config reply into Config and Columns, then continues to the report request;
        /// timeouts and errors offer a retry of the config read.
        /// </summary>
        private void GetGlobalCfgComplete(Request request)
        {
            Activity.RunSafeOnUiThread(() =>
            {
                CacheRequest Request = (CacheRequest)request;

                // A timeout is tested on RequestResult before the reply's ResultCode is looked at.
                if (request.RequestResult == ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Debug);

                    (Activity as MainActivity).HideIndicator();

                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), () =>
                    {
                        GetGlobalCfg();
                    });
                } else if(Request.ResultCode == ResultCodes.Ok) {
                    // Once stored, GlobalConfig is no longer null, so the GetVatReport call below
                    // skips this load.
                    GlobalConfig = (GlobalConfig) Request.RequestReply;

                    // When the stored XML is empty, the reply's config type is set to 7 before
                    // parsing.
                    if (GlobalConfig.ConfigXml.Equals(""))
                        GlobalConfig.IdConfigType = 7;

                    // A new RepVatCfg is parsed each time, replacing the constructor's config and
                    // any earlier one.
                    Config = new RepVatCfg();
                    Config.FromXml(GlobalConfig.ConfigXml);

                    // Columns follow the declaration order of the enum, with optional ones
                    // skipped; PopulateTable rebuilds this list once a report with records
                    // arrives.
                    var enumValues = Enum.GetValues(typeof(VatReportConfig.Columns)).Cast<VatReportConfig.Columns>().ToList();

                    Columns = new List<Column>();
                    for (int j = 0; j < enumValues.Count; j++)
                    {
                        VatReportConfig.Columns item = enumValues[j];

                        if (item == VatReportConfig.Columns.CounterEndRoute && !Config.ShowCounterEndRoute)
                        {
                            continue;
                        }
                        if (item == VatReportConfig.Columns.Signature && !Config.ShowDriverName)
                        {
                            continue;
                        }

                        // Each column gets its enum position j, a translated title, the enum value
                        // and a width of 150 dp converted to pixels.
                        Columns.Add(new Column(j, item.ToString().Translate(Activity), item, DisplayDimens.dpToPx(150))
                        {
                            Visible = true
                        });
                    }

                    // The indicator stays on; GetVatReportComplete hides it after the report
                    // request.
                    GetVatReport();
                } else {
                    (Activity as MainActivity).HideIndicator();


                    MessageCenter.ShowTryAgainMessage(Activity, Request.ResultCode.ToString().Translate(Activity), () =>
                    {
                        GetGlobalCfg();
                    });
                }
            });
        }

		/// <summary>
		/// Fills PersonsList and builds the shared adapter over it.
		/// </summary>
		private void GetPersons()
		{
			PersonsList = CacheMgr.GetPersons().Persons;

            adapter = new ListAdapterPersons(Activity, PersonsList,false,true);
		}

		/// <summary>
		/// async void so it can wait without blocking; the first call from a new instance always
		/// goes through GetGlobalCfg, because GlobalConfig starts null.
		/// </summary>
		private async void GetVatReport()
		{
			if (GlobalConfig == null || Config == null)
			{
				GetGlobalCfg();
				return;
			}

			// Clearing Report means the handlers see no stale records while the new request is
			// running.
			Report = null;

			RepVatRequest req = new RepVatRequest();
			req.From = From;
			req.To = To;
			req.VehicleId = VehicleId;
			// Locale language codes are lowercase, so a Polish device sends "pl" as "PL".
			req.Lang = Java.Util.Locale.Default.Language.ToUpper();

			(Activity as MainActivity).ShowIndicator();
			// Waits 1100 ms after showing the indicator and before sending the request.
			await Task.Delay(1100);

			CacheMgr.GetRepVatAsync(req, GetVatReportComplete);
		}

		/// <summary>
		/// Decides from the result code whether the reply is drawn, only stored, or replaced by an
		/// error label with a retry.
		/// </summary>
		private void GetVatReportComplete(Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				CacheRequest Request = (CacheRequest)request;

                // Ok and Prolonged_Route are both drawn without a message.
                if (Request.ResultCode == ResultCodes.Ok || Request.ResultCode == ResultCodes.Prolonged_Route)
				{
					LblNoData.Visibility = ViewStates.Gone;
					Report = (RepVatReply) Request.RequestReply;
				    PopulateTable();
				}
                else if(request.ResultCode == ResultCodes.Woa_WoaRelatedToVehicle)
                {
					// For this code the message is shown first and the reply is still drawn.
					MessageCenter.ShowMessage(Activity, request.ResultCode.ToString().Translate(Activity));
					LblNoData.Visibility = ViewStates.Gone;
					Report = (RepVatReply)Request.RequestReply;
					PopulateTable();
				}
                else if(request.ResultCode == ResultCodes.Ready_To_Commit)
                {
                    // The reply is kept but not drawn; the label shows the translated code
                    // instead, and the table keeps its current adapter.
                    Report = (RepVatReply) Request.RequestReply;
                    MessageCenter.ShowMessage(Activity, request.ResultCode.ToString().Translate(Activity));
                    LblNoData.Visibility = ViewStates.Visible;
                    LblNoData.Text = request.ResultCode.ToString().Translate(Activity);
                }else {
					// Any other code empties the table before the label and dialogs are shown.
					ReportTable.ClearTable();
					LblNoData.Visibility = ViewStates.Visible;
					LblNoData.Text = request.ResultCode.ToString().Translate(Activity);

					// Timeout is only checked here, after no known result code matched.
					if (request.RequestResult == ReqResult.Timeout)
					{
						MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), () =>
						{
							GetVatReport();
						});
					}
					else if (request.ResultCode == ResultCodes.Unit_Not_Found)
					{
						Report = (RepVatReply) Request.RequestReply;
						MessageCenter.ShowMessage(Activity, request.ResultCode.ToString().Translate(Activity));
					} else {
                        // The retry hint is added below the translated code already in the label.
                        LblNoData.Text += "\nKliknij aby spróbować ponownie";
						MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), () =>
						{
							GetVatReport();
						});
					}
				}

				(Activity as MainActivity).HideIndicator();
			});
		}

		/// <summary>
		/// Completes EdditedRequest and sends it; it is also the retry action, so sending again
		/// rebuilds the same request from the same row.
		/// </summary>
		private void ModRec()
        {
            // Every modification is tied to this fragment's vehicle.
            EdditedRequest.IdMeasureObject = VehicleId;

            // Plain edits name the record by its start and stop times and its current description
            // id; linked requests were filled by LinkRecords and keep their fields.
            if (!LinkMod)
            {
                EdditedRequest.RecDesc.StartTime = Report.Records[EdditedRowIndex].RouteStart;
                EdditedRequest.RecDesc.StopTime = Report.Records[EdditedRowIndex].RouteStop;
                EdditedRequest.RecDesc.IdDescription = Report.Records[EdditedRowIndex].IdEventDesc;

                // Without DistChanged the row's current distance is sent, so the request always
                // carries a distance.
                if (!(EdditedRequest.ModType.HasFlag(FModRecordType.DistChanged)))
                {
                    EdditedRequest.RecDesc.Distance = Report.Records[EdditedRowIndex].Distance;
                }
            }

            CacheMgr.RepVatModRecAsync(EdditedRequest, ModRecComplete);

			(Activity as MainActivity).ShowIndicator();
		}

        /// <summary>
        /// Applies an accepted modification, either by patching one row in place or by reloading
        /// the whole report.
        /// </summary>
        private void ModRecComplete(Request request)
        {
            // Cast outside the UI lambda, as the reply is needed inside it.
            CacheRequest cRequest = (CacheRequest)request;

            Activity.RunSafeOnUiThread(() =>
            {
                if (request.RequestResult == ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Debug);
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), () =>
                    {
                        ModRec();
                    });
                }
                else if (request.ResultCode == ResultCodes.Ok)
                {
                    if (LinkMod)
                    {
                        // After a link, the whole report is requested again instead of patching
                        // one row.
                        GetVatReport();
                    }
                    else
                    {
                        var Rec = Report.Records[EdditedRowIndex];
                        // The reply is the record's description id, which later shows whether the
                        // row has changes.
                        Rec.IdEventDesc = (int)cRequest.RequestReply;

                        // The flags are checked one by one, so a combined request from the row
                        // editor updates every changed field.
                        if (EdditedRequest.ModType.HasFlag(FModRecordType.TargetChanged))
                        {
                            Rec.RouteTarget = EdditedRequest.RecDesc.RouteTarget;
                        }

                        if (EdditedRequest.ModType.HasFlag(FModRecordType.FromChanged))
                        {
                            Rec.RouteFrom = EdditedRequest.RecDesc.FromDesc;
                        }

                        if (EdditedRequest.ModType.HasFlag(FModRecordType.ToChanged))
                        {
                            Rec.RouteTo = EdditedRequest.RecDesc.ToDesc;
                        }

                        // Distance and operator changes reload the report, and the return skips
                        // the state reset at the end of this branch.
                        if (EdditedRequest.ModType.HasFlag(FModRecordType.DistChanged))
                        {
                            Rec.Distance = EdditedRequest.RecDesc.Distance;
                            GetVatReport();
                            return;
                        }
                        else if (EdditedRequest.ModType.HasFlag(FModRecordType.OperatorChanged))
                        {
                            Rec.IdWorker = EdditedRequest.RecDesc.IdWorker;
                            GetVatReport();
                            return;
						}
                        else
                        {
                            MessageCenter.ShowMessage(Activity, "Wartość zmieniona");

                            // The same column filter as in PopulateTable, so the updated row lines
                            // up with the table's columns.
                            var enumValues = Enum.GetValues(typeof(VatReportConfig.Columns)).Cast<VatReportConfig.Columns>().ToList();

                            if (!Config.ShowCounterEndRoute)
                            {
                                enumValues.Remove(VatReportConfig.Columns.CounterEndRoute);
                            }

                            if (!Config.ShowDriverName)
                            {
                                enumValues.Remove(VatReportConfig.Columns.DriverName);
                            }
                            if (!Config.EmptyColSignature)
                                enumValues.Remove(VatReportConfig.Columns.Signature);

                            // Row numbers start at one: an edit on index 4 redraws the row
                            // numbered 5. The last argument marks the row as changed once it has a
                            // description id.
                            ReportTable.UpdateRow(EdditedRowIndex, VatReportConfig.GetColumnsVaues(enumValues, Rec, CacheMgr.GetPerson(Rec.IdWorker), EdditedRowIndex + 1), Rec.IdEventDesc > 0);
                        }
                    }

                    // Clears the pending edit so the next editor starts from nothing.
                    EdditedRequest = null;
                    EdditedRowIndex = -1;
                    EdditedColumnIndex = -1;
                    IdEdditedDesc = -1;
                    LinkMod = false;
                }
                else
                {
					// The first action sends the same request again; the second clears LinkMod and
					// IdEdditedDesc.
					MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString().Translate(Activity), () =>
					{
						ModRec();
					},
					() =>
					{
						LinkMod = false;
						IdEdditedDesc = -1;
					});
				}

                (Activity as MainActivity).HideIndicator();
            });
        }

        private void OnLandscape()
        {
        }

        /// <summary>
        /// Builds the table from Report; an empty record list only shows the no-data label and
        /// leaves the table as it was.
        /// </summary>
        private void PopulateTable()
        {
            // Report must not be null here, which holds on every path that calls this method.
            if (Report.Records.Count == 0)
            {
                LblNoData.Visibility = ViewStates.Visible;
                return;
            }
            LblNoData.Visibility = ViewStates.Gone;

            var enumValues = Enum.GetValues(typeof(VatReportConfig.Columns)).Cast<VatReportConfig.Columns>().ToList();

            Columns = new List<Column>();
            // Three optional columns are skipped, each by its own flag in Config.
            for (int j = 0; j < enumValues.Count; j++)
            {
                VatReportConfig.Columns item = enumValues[j];

                if (item == VatReportConfig.Columns.CounterEndRoute && !Config.ShowCounterEndRoute)
                {
                    continue;
                }
                if (item == VatReportConfig.Columns.DriverName && !Config.ShowDriverName)
                {
                    continue;
                }
                if (item == VatReportConfig.Columns.Signature && !Config.EmptyColSignature)
                {
                    continue;
                }

                Columns.Add(new Column(j, item.ToString().Translate(Activity), item, DisplayDimens.dpToPx(150))
                {
                    Visible = true
                });
            }

            // enumValues below is filtered by the same three flags, so its order matches the
            // Columns list.
            var data = new List<List<string>>();

            if (!Config.ShowCounterEndRoute)
            {
                enumValues.Remove(VatReportConfig.Columns.CounterEndRoute);
            }

            if (!Config.ShowDriverName)
            {
                enumValues.Remove(VatReportConfig.Columns.DriverName);
            }

            if (!Config.EmptyColSignature)
            {
                enumValues.Remove(VatReportConfig.Columns.Signature);
            }

            for (int i = 0; i < Report.Records.Count; i++)
            {
                // Each record is formatted with its worker looked up from the cache, numbered from
                // 1.
                data.Add(VatReportConfig.GetColumnsVaues(enumValues, Report.Records[i], CacheMgr.GetPerson(Report.Records[i].IdWorker), i + 1));
            }

            var summaryData = new RepVatRecord();
            // The summary row holds only the total distance of all records.
            summaryData.Distance = (float) VatReportConfig.Summary(Report.Records);
            var summary = VatReportConfig.GetSummaryVaues(enumValues, summaryData);

            // The adapter gets the raw records and the filtered column order and formats the rows
            // itself.
            ReportTable.Adapter = new VatReportTableView.VatReportAdapter(Activity, Report.Records, Columns, summaryData, enumValues);
        }

        /// <summary>
        /// Asks the server to remove the stored description of one record, undoing its edits; also
        /// the retry action for that request.
        /// </summary>
        private void RepVatDelRec()
        {
            if (IdEdditedDesc > 0)
            {
                RepVatDelRecRequest req = new RepVatDelRecRequest();
                req.IdDesc = IdEdditedDesc;

                CacheMgr.RepVatDelRecAsync(req, RepVatDelRecComplete);
                (Activity as MainActivity).ShowIndicator();
            }
        }

        /// <summary>
        /// On success, the description id is reset and the report is requested again.
        /// </summary>
        private void RepVatDelRecComplete(Request request)
        {
            Activity.RunSafeOnUiThread(() =>
            {
                CacheRequest Request = (CacheRequest)request;

                if (Request.RequestResult == ReqResult.Timeout)
                {
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), () =>
                    {
                        RepVatDelRec();
                    });
                }
                else
                {
                    if (Request.ResultCode == ResultCodes.Ok)
                    {
                        RepVatDelRecReply reply = (RepVatDelRecReply)Request.RequestReply;

                        // Set to 0, so a later call to RepVatDelRec sends nothing until a new id
                        // is chosen.
                        IdEdditedDesc = 0;

                        GetVatReport();
                        // Returns before HideIndicator; the report reload hides it when it
                        // finishes.
                        return;
                    }
                    else
                    {
                        MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), () =>
                        {
                            RepVatDelRec();
                        });
                    }
                }

                (Activity as MainActivity).HideIndicator();
            });
        }

        /// <summary>
        /// Builds a mail request for the same vehicle, range and language as the report, and lets
        /// MessageCenter's email dialog send it.
        /// </summary>
        private void SendEmail()
        {
            RepVatMailRequest ReqSend = new RepVatMailRequest();
            ReqSend.Lang = Java.Util.Locale.Default.Language.ToUpper();
            ReqSend.From = From;
            ReqSend.To = To;
            ReqSend.VehicleId = VehicleId;

            MessageCenter.ShowSendEmailMessage(Activity, ReqSend, SendEmailComplete);
        }

        /// <summary>
        /// Reports the email result; both timeout and error offer to open the email dialog again.
        /// </summary>
        private void SendEmailComplete(Request request)
        {
            Activity.RunSafeOnUiThread(() =>
            {
                CacheRequest Request = (CacheRequest)request;

                if (request.RequestResult == ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Debug);
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), () =>
                    {
                        SendEmail();
                    });
                }
                else if (Request.ResultCode == ResultCodes.Ok)
                {
                    MessageCenter.ShowMessage(Activity, GetString(Resource.String.email_sent));
                }
                else
                {
                    MessageCenter.ShowTryAgainMessage(Activity, Request.ResultCode.ToString(), () =>
                    {
                        SendEmail();
                    });
                }

                (Activity as MainActivity).HideIndicator();
            });
        }

        /// <summary>
        /// Completion for a period change; on retry it sends EdditedPeriod again with itself as the
        /// callback.
        /// </summary>
        private void SetVatPeriodComplete(Request request)
        {
            Activity.RunSafeOnUiThread(() =>
            {
                CacheRequest Request = (CacheRequest)request;

                if (request.RequestResult == ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout", TTools.Log.Logs.LogLevel.Debug);
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), () =>
                    {
                        CacheMgr.SetVatPeriodAsync(EdditedPeriod, SetVatPeriodComplete);
                    });
                }
                else
                {
                    if (request.ResultCode == ResultCodes.Ok)
                    {
                        // Cleared before the reload, so later retries have no period to send.
                        EdditedPeriod = null;

                        GetVatReport();
                        return;
                    }
                    else
                    {
                        MessageCenter.ShowTryAgainMessage(Activity, Request.ResultCode.ToString(), () =>
                        {
                            CacheMgr.SetVatPeriodAsync(EdditedPeriod, SetVatPeriodComplete);
                        });
                    }
                }

                (Activity as MainActivity).HideIndicator();
            });
        }

        /// <summary>
        /// Edits one cell's text; for TypeId 3 and 4 it also offers joining the route with its
        /// neighbour.
        /// </summary>
        private void ShowCellEdit(object sender, string title, int row, int column)
        {
            AlertDialog dialog = null;

            var tv = sender as TextView;
            var inflater = Activity.LayoutInflater;
            
            var layout = (LinearLayout)inflater.Inflate(Resource.Layout.vat_report_edit_cell, null);
            var label_number = layout.FindViewById<TextView>(Resource.Id.LabelNumber);
            // Plain text input is used for every column, the distance column included.
            label_number.InputType = InputTypes.ClassText;

            if (Columns[column].TypeId == 3 || Columns[column].TypeId == 4)
            {
                // TypeId 3 joins with the previous row and 4 with the next. For row 0 and TypeId 3
                // the index is -1, so no join icon is added.
                int index = Columns[column].TypeId == 3 ? row - 1 : row + 1;

                if (index >= 0 && index < Report.Records.Count)
                {
                    var img = new ImageView(Activity);
                    img.SetScaleType(ImageView.ScaleType.FitCenter);
                    img.SetImageResource(Resource.Drawable.icons8_connect_80);
                    var llparams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.MatchParent);
                    img.LayoutParameters = llparams;

                    img.Click += (s, e) =>
                    {
                        string message = Columns[column].TypeId == 3
                        ? "Czy na pewno chesz usunąć początek wybranej trasy i połaczyć ją z poprzednią trasą?"
                        : "Czy na pewno chesz usunąć koniec wybranej trasy i połaczyć ją z kolejną trasą?";

                        // LinkRecords fills the request and returns false when the records can't
                        // be joined, and then nothing is sent.
                        MessageCenter.ShowConfirmationMessage(Activity, message, () =>
                        {
                            EdditedRequest = new RepVatModRecRequest();

                            if (EdditedRequest.LinkRecords(Report.Records[row], Report.Records[index]))
                            {
                                LinkMod = true;
                                ModRec();
                                dialog.Dismiss();
                            }
                            else
                            {
                                LinkMod = false;
                                MessageCenter.ShowMessage(Activity, "Punkt nie może zostać usunięty, gdyż postój w tym miejscu trwal zbyt długo");
                            }
                        });
                    };

                    layout.AddView(img);
                }
            }

            // The editor starts with the cell's current text.
            label_number.Text = tv.Text;
            label_number.Hint = "";

            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            builder.SetTitle(title);
            builder.SetView(layout);
            // The buttons are created without handlers; the real OK handler goes on the button
            // after Show, so a bad number keeps the dialog open.
            builder.SetPositiveButton(Resource.String.string_ok, (EventHandler<DialogClickEventArgs>)null);
            builder.SetNegativeButton(Resource.String.string_cancel, (EventHandler<DialogClickEventArgs>)null);

            dialog = builder.Create();
            dialog.Show();

            // GetButton returns the button only once the dialog is shown, which is why this
            // follows Show.
            dialog.GetButton((int)DialogButtonType.Positive).Click += (s, e) =>
            {
                // Replaced before the switch, so even the default branch leaves a new empty
                // request here.
                EdditedRequest = new RepVatModRecRequest();
                EdditedRequest.RecDesc = new VatRecDesc();

                // The column type selects both the field and the single flag: 5 distance, 2
                // target, 3 from, 4 to; any other type sends nothing.
                switch (Columns[column].TypeId)
                {
                    case 5:
                        // The parse writes straight into the request field; on failure a message
                        // is shown and the dialog stays open.
                        if(!float.TryParse(label_number.Text, out EdditedRequest.RecDesc.Distance))
                        {
                            MessageCenter.ShowMessage(Activity, "Nieprawidłowy format liczbowy");
                            return;
                        }

                        EdditedRequest.RecDesc.Distance = float.Parse(label_number.Text);
                        EdditedRequest.ModType = FModRecordType.DistChanged;
                        break;

                    case 2: EdditedRequest.RecDesc.RouteTarget = label_number.Text; EdditedRequest.ModType = FModRecordType.TargetChanged; break;
                    case 3: EdditedRequest.RecDesc.FromDesc = label_number.Text; EdditedRequest.ModType = FModRecordType.FromChanged; break;
                    case 4: EdditedRequest.RecDesc.ToDesc = label_number.Text; EdditedRequest.ModType = FModRecordType.ToChanged; break;
                    default: return;
                }

                EdditedRowIndex = row;
                EdditedColumnIndex = column;

                ModRec();

                dialog.Dismiss();
            };
        }

        /// <summary>
        /// Opens an editor for a whole row: target, from, to, distance, person and joins with
        /// either neighbour.
        /// </summary>
        private void ShowRowEdit(int row)
        {
            if (adapter == null)
                GetPersons();
            // The picker may have left the shared adapter filtered; the spinner lists everyone.
            adapter.PerformSearch("");

            // The record is captured once; the OK handler compares against this object to find
            // changed fields.
            var record = Report.Records[row];

            AlertDialog dialog = null;

            View viewInflated = LayoutInflater.From(Activity).Inflate(Resource.Layout.vat_report_record_edit, null);
            var target = viewInflated.FindViewById<TextView>(Resource.Id.Target);
            var fromDesc = viewInflated.FindViewById<TextView>(Resource.Id.FromDesc);
            var toDesc = viewInflated.FindViewById<TextView>(Resource.Id.ToDesc);


            var BtnLinkTop = viewInflated.FindViewById<View>(Resource.Id.BtnLinkCellTop);
            var BtnLinkBottom = viewInflated.FindViewById<View>(Resource.Id.BtnLinkCellBottom);

            var distance = viewInflated.FindViewById<TextView>(Resource.Id.Distance);

            var spinnerPerson = viewInflated.FindViewById<Spinner>(Resource.Id.spinnerPerson);
            spinnerPerson.Adapter = adapter;

            // The join-with-previous button appears only when there is a previous row, and the
            // join-with-next button only when there is a next row.
            BtnLinkTop.Visibility = (row - 1) >= 0 ? ViewStates.Visible : ViewStates.Gone;
            BtnLinkTop.Click += (s, e) =>
            {
                string message = "Czy na pewno chesz usunąć początek wybranej trasy i połaczyć ją z poprzednią trasą?";

                MessageCenter.ShowConfirmationMessage(Activity, message, () =>
                {
                    EdditedRequest = new RepVatModRecRequest();

                    // Same joining flow as in ShowCellEdit, with the neighbour fixed as the row
                    // above.
                    if (EdditedRequest.LinkRecords(Report.Records[row], Report.Records[row - 1]))
                    {
                        LinkMod = true;
                        ModRec();
                        dialog.Dismiss();
                    }
                    else
                    {
                        LinkMod = false;
                        MessageCenter.ShowMessage(Activity, "Punkt nie może zostać usunięty, gdyż postój w tym miejscu trwał zbyt długo");
                    }
                });
            };

            BtnLinkBottom.Visibility = (row + 1) < Report.Records.Count ? ViewStates.Visible : ViewStates.Gone;
            BtnLinkBottom.Click += (s, e) =>
            {
                string message = "Czy na pewno chesz usunąć koniec wybranej trasy i połaczyć ją z kolejną trasą?";

                MessageCenter.ShowConfirmationMessage(Activity, message, () =>
                {
                    EdditedRequest = new RepVatModRecRequest();

                    // Same joining flow, with the row below as the neighbour.
                    if (EdditedRequest.LinkRecords(Report.Records[row], Report.Records[row + 1]))
                    {
                        LinkMod = true;
                        ModRec();
                        dialog.Dismiss();
                    }
                    else
                    {
                        LinkMod = false;
                        MessageCenter.ShowMessage(Activity, "Punkt nie może zostać usunięty, gdyż postój w tym miejscu trwał zbyt długo");
                    }
                });
            };

            // Selects the record's current worker; if no person matches, the spinner keeps its
            // default selection.
            for (int i = 0; i < PersonsList.Count; i++)
            {
                if (PersonsList[i].IdPerson == record.IdWorker)
                {
                    spinnerPerson.SetSelection(i);
                    break;
                }
            }

            target.Text = record.RouteTarget;
            fromDesc.Text = record.RouteFrom;
            toDesc.Text = record.RouteTo;
            // One decimal place is shown, so a distance of 12.345 appears as "12.3".
            distance.Text = record.Distance.ToString("F1");

            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            builder.SetTitle("Edycja trasy");
            builder.SetView(viewInflated);

            builder.SetPositiveButton(Resource.String.string_ok, (EventHandler<DialogClickEventArgs>)null);

            // Reverting is offered only for records that already have a stored description.
            if (record.IdEventDesc > 0)
                builder.SetNeutralButton("Cofnij zmiany", (s, a) =>
                {
                });

            // An empty handler, so Cancel only closes the dialog.
            builder.SetNegativeButton(Resource.String.string_cancel, (s, ev) =>
            {
            });

            dialog = builder.Create();
            dialog.Show();

            // Collects all changed fields into one request with combined flags; with no change,
            // nothing is sent and the dialog just closes.
            dialog.GetButton((int)DialogButtonType.Positive).Click += (sender, e) =>
            {
                EdditedRowIndex = row;
                EdditedRequest = new RepVatModRecRequest();
                EdditedRequest.RecDesc = new VatRecDesc();

                var modType = FModRecordType.NoChange;

                if (!record.RouteTarget.Equals(target.Text))
                {
                    EdditedRequest.RecDesc.RouteTarget = target.Text;
                    modType |= FModRecordType.TargetChanged;
                }

                if (!record.RouteFrom.Equals(fromDesc.Text))
                {
                    EdditedRequest.RecDesc.FromDesc = fromDesc.Text;
                    modType |= FModRecordType.FromChanged;
                }

                if (!record.RouteTo.Equals(toDesc.Text))
                {
                    EdditedRequest.RecDesc.ToDesc = toDesc.Text;
                    modType |= FModRecordType.ToChanged;
                }

                var dist = record.Distance;
                // A non-numeric distance stops the whole save and leaves the dialog open.
                if(!float.TryParse(distance.Text, out dist))
                {
                    MessageCenter.ShowMessage(Activity, "Nieprawidłowy format liczbowy");
                    return;
                }

                // Differences of 0.00001 or less count as unchanged.
                if (Math.Abs(record.Distance - dist) > 0.00001f)
                {
                    EdditedRequest.RecDesc.Distance = dist;
                    modType |= FModRecordType.DistChanged;
                }

                // The spinner index is used on PersonsList. The adapter, its filter cleared above,
                // lists persons in the same order as PersonsList.
                if (!record.IdWorker.Equals(PersonsList[spinnerPerson.SelectedItemPosition].IdPerson))
                {
                    EdditedRequest.RecDesc.IdWorker = PersonsList[spinnerPerson.SelectedItemPosition].IdPerson;
                    modType |= FModRecordType.OperatorChanged;
                }

                EdditedRequest.ModType = modType;

                // ModRec reads EdditedRowIndex, set at the start of this handler.
                if (EdditedRequest.ModType != FModRecordType.NoChange)
                {
                    ModRec();
                }

                dialog.Dismiss();
            };

            // Confirms, then deletes the record's description via RepVatDelRec and closes the
            // editor.
            dialog.GetButton((int)DialogButtonType.Neutral).Click += (sender, e) =>
            {
                MessageCenter.ShowConfirmationMessage(Activity, "Na pewno chesz cofnąć zmiany wprowadzone w tym rekordzie?", () =>
                {
                    IdEdditedDesc = record.IdEventDesc;
                    RepVatDelRec();

                    dialog.Dismiss();
                });
            };
        }

        /// <summary>
        /// Builds the view on the first call only; later calls return the cached layout with its
        /// handlers already attached.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (fragmentLayout == null)
            {
                fragmentLayout = inflater.Inflate(Resource.Layout.vat_report_layout, container, false);

                ReportTable = (VatReportTableView)fragmentLayout.FindViewById(Resource.Id.TableView);
                LblNoData = fragmentLayout.FindViewById<TextView>(Resource.Id.LblNoData);

                var Header = fragmentLayout.FindViewById<HeaderView>(Resource.Id.Header);
                // The header's right button opens the email dialog.
                Header.RightBtnClick += (sender, e) =>
                {
                    SendEmail();
                };

                ReportTable.CellClick += (sender, e) =>
                {
                    // Additional cells are per-row actions: column 1 opens the row editor, any
                    // other one reverts the row after confirmation.
                    if (e.AdditionalCell)
                    {
                        if (e.ColumnIndex == 1)
                        {
                            var tv = sender as View;
                            ShowRowEdit(e.RowIndex);
                        }
                        else
                        {
                            MessageCenter.ShowConfirmationMessage(Activity, "Na pewno chesz cofnąć zmiany wprowadzone w tym rekordzie?", () =>
                            {
                                IdEdditedDesc = Report.Records[e.RowIndex].IdEventDesc;
                                RepVatDelRec();
                            });
                        }
                        return;
                    }
                    // The column's TypeId decides the editor: the driver column opens the person
                    // list, all others the text editor.
                    if (Columns[e.ColumnIndex].TypeId == (int)VatReportConfig.Columns.DriverName)
                    {
                        BtnPersonClick(sender, e.RowIndex, e.ColumnIndex);
                    }
                    else
                    {
                        ShowCellEdit(sender, e.ColumnName, e.RowIndex, e.ColumnIndex);
                    }
                };

                // Draws the report given to the constructor without a new request.
                PopulateTable();
            }

            return fragmentLayout;
        }

        public override void OnPause()
        {
            base.OnPause();
        }

        public override void OnResume()
        {
            base.OnResume();

            // Lets the activity follow the device's rotation while this fragment is shown.
            Activity.RequestedOrientation = ScreenOrientation.Sensor;
            OnLandscape();
        }
    }
}
