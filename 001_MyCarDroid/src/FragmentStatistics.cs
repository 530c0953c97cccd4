/*
 * Shows a per-driver statistics list for a chosen time range and can email it as one tall image.
 * OnResume calls GetStatistics, which fetches ClientDriversStats through the cache once;
 * GetStatisticsListComplete stores them and binds a ListAdapterStatistics to the three-month
 * stats. The range radio group swaps SelectedStats and pushes it into the same adapter through
 * ShowStatistics. SendEmail renders the header snapshot plus every adapter row into a PNG on a
 * BackgroundWorker, then hands a reused SendMailRequest to the mail dialog. StatsType decides the
 * header text, the highlighted description words and how the adapter sorts and fills rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using AndroidX.Fragment.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Util;
using System.ComponentModel;
using Android.Graphics;
using AppsLibrary.Communication.MyCarWebService;

using Autolog.Requests;
using DataObjects;
using Android.Text;
using Android.Text.Style;

namespace MyCar.Droid
{
    public class FragmentStatistics : BaseFragment
    {
        public override string Name { get; set; } = "Statystyki";

        private TextView Desc;
        private HeaderView HeaderV;
        private int LastVisiblePosition;
        private SendMailRequest MailRequest;
        private RadioGroup Range;
        private ClientDriversStats StatisticsList;
        private ListView StatisticsListView;
        private ListAdapterStatistics StatisticsListViewAdapter;
        private View StatSnapshot;

        /// <summary>
        /// Chosen at construction and read by SetContent and by every adapter this fragment
        /// creates; the parameterless constructor leaves it at the enum's default value.
        /// </summary>
        public StatsType Type;

        /// <summary>
        /// The stats for the currently selected range; it survives resumes, so the rebuilt adapter
        /// keeps the user's choice.
        /// </summary>
        private List<DriverStat> SelectedStats = new List<DriverStat>();

        public FragmentStatistics()
        {
        }

        public FragmentStatistics(StatsType type)
        {
            Type = type;
        }

        /// <summary>
        /// Returns true only for a non-empty string that matches Android's built-in email address
        /// pattern.
        /// </summary>
        private bool EmailCheck(string email)
        {
            if (email != "" && Android.Util.Patterns.EmailAddress.Matcher(email).Matches())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The first call shows the busy indicator and loads asynchronously. Once StatisticsList is
        /// cached, later calls, such as from OnResume, rebind a fresh adapter to SelectedStats
        /// without a network round trip.
        /// </summary>
        private void GetStatistics()
        {
            if (StatisticsList == null)
            {
                (Activity as MainActivity).ShowIndicator();
                AppsLibrary.Cache.CacheMgr.GetStatisticsAsync(GetStatisticsListComplete);
            }
            else
            {
                StatisticsListViewAdapter = new ListAdapterStatistics(Activity, SelectedStats, Type);
                StatisticsListView.Adapter = StatisticsListViewAdapter;
            }
        }

        /// <summary>
        /// Runs on the UI thread because it replaces the adapter and shows dialogs. A timeout or a
        /// non-OK result offers a retry that calls GetStatistics again, which reloads because
        /// StatisticsList is still null.
        /// </summary>
        private void GetStatisticsListComplete(AppsLibrary.Request request)
        {
            Activity.RunSafeOnUiThread(() =>
            {
                (Activity as MainActivity).HideIndicator();
                AppsLibrary.Cache.CacheRequest result = request as AppsLibrary.Cache.CacheRequest;
                if (request.RequestResult == AppsLibrary.ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout");
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), GetStatistics);
                    return;
                }

                if (request.ResultCode == ResultCodes.OK)
                {
                    StatisticsList = result.RequestReply as ClientDriversStats;
                    // Three months is the default range after loading.
                    SelectedStats = StatisticsList.ThreeMonth.Stats;
                    StatisticsListViewAdapter = new ListAdapterStatistics(Activity, StatisticsList.ThreeMonth.Stats, Type);
                    StatisticsListView.Adapter = StatisticsListViewAdapter;

                    // Compares the first visible row with the one seen at the previous
                    // scroll-state event: a smaller index while touch-scrolling calls Minimalize,
                    // a larger one calls Fullscreen, and equal indexes change nothing.
                    StatisticsListView.ScrollStateChanged += (s, e) =>
                    {
                        if (e.ScrollState == ScrollState.TouchScroll)
                        {
                            if (LastVisiblePosition > StatisticsListView.FirstVisiblePosition)
                            {
                                (Activity as MainActivity).Minimalize(null);
                            }
                            else if (StatisticsListView.FirstVisiblePosition > LastVisiblePosition)
                            {
                                (Activity as MainActivity).Fullscreen(null);
                            }
                        }
                        // Updated on every state change, not only touch scrolls, so the next
                        // comparison starts from where the list settled.
                        LastVisiblePosition = StatisticsListView.FirstVisiblePosition;
                    };
                }
                else
                {
                    MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), GetStatistics);
                }
            });
        }

        /// <summary>
        /// With no rows to send, it only shows a message. Otherwise the request is built on the
        /// first send from the header title and reused afterwards, so a later send keeps that
        /// subject and attachment name.
        /// </summary>
        private void SendEmail()
        {
            if (SelectedStats != null && SelectedStats.Count > 0)
            {
                if (MailRequest == null)
                {
                    MailRequest = new SendMailRequest();
                    MailRequest.Subject = HeaderV.Title;
                    MailRequest.AttachmentName = HeaderV.Title.Trim() + ".jpg".Translate(Activity);
                    MailRequest.MailBody = HeaderV.Title;
                }
                // The header's right button, which starts this method, stays hidden until the
                // worker completes, whatever the result.
                HeaderV.RightBtnVisible = false;
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += (s, e) =>
                {
                    // Runs on the worker thread; a null bitmap leaves e.Result null, and the
                    // completion handler then skips the mail dialog.
                    Bitmap bmp = GetWholeListViewItemsToBitmap();
                    if (bmp == null)
                    {
                        e.Result = null;
                        return;
                    }
                    byte[] bitmapdata;
                    using (var stream = new MemoryStream())
                    {
                        // PNG is lossless, so Android ignores the quality argument of 0 here.
                        bmp.Compress(Bitmap.CompressFormat.Png, 0, stream);
                        bitmapdata = stream.ToArray();
                    }
                    e.Result = bitmapdata;
                };
                // RunWorkerCompleted is where the button and indicator are restored.
                worker.RunWorkerCompleted += (s, e) =>
                {
                    if (e.Result != null)
                    {
                        MailRequest.Attachment = e.Result as byte[];
                        MessageCenter.ShowSendEmailMessage(Activity, MailRequest, SendEmailComplete);
                    }
                    HeaderV.RightBtnVisible = true;
                    (Activity as MainActivity).HideIndicator();
                };
                (Activity as MainActivity).ShowIndicator();
                worker.RunWorkerAsync();
            }
            else
            {
				MessageCenter.ShowMessage(Activity, "Brak statystyk do wysłania.");
			}
        }

        /// <summary>
        /// Timeouts and non-OK results offer to retry, and the retry repeats SendEmail from the
        /// start, rebuilding the image.
        /// </summary>
        private void SendEmailComplete(AppsLibrary.Request request)
        {
            Activity.RunSafeOnUiThread(() =>
            {
                AppsLibrary.Cache.CacheRequest result = request as AppsLibrary.Cache.CacheRequest;
                if (request.RequestResult == AppsLibrary.ReqResult.Timeout)
                {
                    MainActivity.Log("Timeout");
                    MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), SendEmail);
                    return;
                }

                if (request.ResultCode == ResultCodes.OK)
                {
                    MessageCenter.ShowMessage(Activity, "Wiadomość wysłana");
                }
                else
                {
                    MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), SendEmail);
                }
                (Activity as MainActivity).HideIndicator();
            });
        }

        /// <summary>
        /// Binds views and wires handlers once per inflated layout; the handlers read fields set
        /// later, so they do nothing useful until statistics are loaded.
        /// </summary>
        private void SetContent(View fragmentLayout)
        {
            HeaderV = fragmentLayout.FindViewById<HeaderView>(Resource.Id.Header);
            StatSnapshot = fragmentLayout.FindViewById(Resource.Id.StatSnapshot);
            Range = fragmentLayout.FindViewById<RadioGroup>(Resource.Id.Range);
            StatisticsListView = fragmentLayout.FindViewById<ListView>(Resource.Id.StatisticsListView);
            StatisticsListView.EmptyView = fragmentLayout.FindViewById(Resource.Id.empty_list_view);
            StatisticsListView.EmptyView.Visibility = ViewStates.Gone;
            Desc = fragmentLayout.FindViewById<TextView>(Resource.Id.Desc);
            // Each branch sets the header and colours two parts of the description. If "20" first
            // appears at index 10, characters 10 to 16 turn green.
            if (Type == StatsType.Exceeding)
            {
                HeaderV.SetText(Resource.String.MainMenu_Statistic);
                string fulltext = Activity.GetString(Resource.String.Statistic_Menu_Desc);
                // The description string must contain "20" and "50": the span starts at the first
                // occurrence of each and is always 7 characters long.
                int findIndex = fulltext.IndexOf("20");
                SpannableString str = new SpannableString(fulltext);
                str.SetSpan(new ForegroundColorSpan(Activity.Resources.GetColor(Resource.Color.green)), findIndex, findIndex + 7, SpanTypes.InclusiveInclusive);
                findIndex = fulltext.IndexOf("50");
                str.SetSpan(new ForegroundColorSpan(Activity.Resources.GetColor(Resource.Color.red)), findIndex, findIndex + 7, SpanTypes.InclusiveInclusive);
                Desc.TextFormatted = str;
            }
            else
            {
                HeaderV.SetText(Resource.String.Statistic_Drivers_Title);
                string fulltext = Activity.GetString(Resource.String.Statistic_Drivers_Desc);
                string phrase = Activity.GetString(Resource.String.Driver);
                // Here the spans cover exactly the Driver and drivers resource phrases, each at
                // its first occurrence in the description.
                int findIndex = fulltext.IndexOf(phrase);
                SpannableString str = new SpannableString(fulltext);
                str.SetSpan(new ForegroundColorSpan(Activity.Resources.GetColor(Resource.Color.green)), findIndex, findIndex + phrase.Length, SpanTypes.InclusiveInclusive);
                phrase = Activity.GetString(Resource.String.drivers);
                findIndex = fulltext.IndexOf(Activity.GetString(Resource.String.drivers));
                str.SetSpan(new ForegroundColorSpan(Activity.Resources.GetColor(Resource.Color.red)), findIndex, findIndex + phrase.Length, SpanTypes.InclusiveInclusive);
                Desc.TextFormatted = str;
            }
            HeaderV.RightBtnClick += (sender, e) =>
            {
                SendEmail();
            };
            // Taps do nothing without the DriversMenage permission. The row is read from the
            // adapter's own sorted, filtered list, so the position matches the row shown.
            StatisticsListView.ItemClick += (sender, e) =>
            {
                if (MyCarWebService.Instance.IsPermitted(EMyCarPermission.DriversMenage))
                {
                    DriverStat stat = StatisticsListViewAdapter.StatisticsList[e.Position];
                    Person person = AppsLibrary.Cache.CacheMgr.GetPerson(stat.IdPerson, -1L);
                    // With no cached person, a minimal Person holding only the stat's RFID and
                    // IdPerson is passed on so the details screen still opens.
                    if (person == null)
                    {
                        person = new Person()
                        {
                            RFID = stat.RFID,
                            IdPerson = stat.IdPerson,
                        };
                    }
                    (Activity as MainActivity).ReplaceFragment(new FragmentPersonDetails(person), true, false);
                }
            };

            Range.CheckedChange += (sender, e) =>
            {
                // Ignores range changes made before the first successful load, when no adapter
                // exists yet.
                if (StatisticsList == null)
                    return;
                switch (e.CheckedId)
                {
                    case Resource.Id.Yestarday:
                        SelectedStats = StatisticsList.Yestarday.Stats;
                        break;

                    case Resource.Id.Week:
                        SelectedStats = StatisticsList.Week.Stats;
                        break;

                    case Resource.Id.Month:
                        SelectedStats = StatisticsList.Month.Stats;
                        break;

                    case Resource.Id.Quartile:
                        SelectedStats = StatisticsList.ThreeMonth.Stats;
                        break;

                    // An unknown id keeps the previous selection but still refreshes the adapter.
                    default:
                        break;
                }
                ShowStatistics();
            };
        }

        private void ShowStatistics()
        {
            StatisticsListViewAdapter.SetPeriod(SelectedStats);
        }

        /// <summary>
        /// Stacks the StatSnapshot header's drawing cache on top of every adapter row rendered
        /// off-screen. For a 120 px header and three 80 px rows the bitmap is 360 px tall, with
        /// rows drawn at 120, 200 and 280.
        /// </summary>
        public Bitmap GetWholeListViewItemsToBitmap()
        {
            ListView listview = StatisticsListView;
            int itemscount = StatisticsListViewAdapter.Count;
            int allitemsheight = 0;
            List<Bitmap> bmps = new List<Bitmap>();
            StatSnapshot.DrawingCacheEnabled = true;
            bmps.Add(StatSnapshot.DrawingCache);
            allitemsheight += bmps[0].Height;

            for (int i = 0; i < itemscount; i++)
            {
                // Passing null as convertView inflates a new row each time, so no on-screen view
                // is reused or disturbed.
                View childView = StatisticsListViewAdapter.GetView(i, null, listview);
                // Width is forced to the list's width; height is unconstrained, so each row takes
                // its natural height.
                childView.Measure(View.MeasureSpec.MakeMeasureSpec(listview.Width, MeasureSpecMode.Exactly), View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
                childView.Layout(0, 0, childView.MeasuredWidth, childView.MeasuredHeight);
                childView.DrawingCacheEnabled = true;
                childView.BuildDrawingCache();

                bmps.Add(childView.DrawingCache);
                allitemsheight += childView.MeasuredHeight;
            }
            try
            {
                Bitmap bigbitmap = Bitmap.CreateBitmap(listview.MeasuredWidth, allitemsheight, Bitmap.Config.Argb8888);
                bigbitmap.EraseColor(Color.White);
                Canvas bigcanvas = new Canvas(bigbitmap);
                Paint paint = new Paint();
                int iHeight = 0;

                for (int i = 0; i < bmps.Count; i++)
                {
                    Bitmap bmp = bmps[i];
                    bigcanvas.DrawBitmap(bmp, 0, iHeight, paint);
                    iHeight += bmp.Height;
                    // Each part is recycled right after it is drawn, so only the combined bitmap
                    // stays alive.
                    bmp.Recycle();
                    bmp = null;
                }
                StatSnapshot.DestroyDrawingCache();
                return bigbitmap;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var fragmentLayout = inflater.Inflate(Resource.Layout.FragmentStatistics, container, false);
            SetContent(fragmentLayout);
            return fragmentLayout;
        }

        public override void OnResume()
        {
            // Called before base.OnResume, so the load, or the rebind from cached data, starts on
            // each resume.
            GetStatistics();
            base.OnResume();
        }
    }
}
