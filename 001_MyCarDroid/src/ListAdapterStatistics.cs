/*
 * Binds DriverStat rows to the StatisticItem layout for a ListView. The list is re-sorted and
 * filtered by Sort whenever it is set, in the constructor or through SetPeriod, so indexes always
 * refer to the displayed order. GetView fills a cached ViewHolder with the driver's name, phone,
 * avatar and two counters, each shown as a label plus a progress bar scaled to the largest value
 * in the current list.
 */
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using Android.Views;
using Android.Widget;
using AppsLibrary.Cache;
using AppsLibrary.Communication.MyCarWebService;
using DataObjects;


namespace MyCar.Droid
{
    public class ListAdapterStatistics : BaseAdapter<DriverStat>
    {
        private Context mContext;
        public List<Person> PersonsList;
        public List<DriverStat> StatisticsList;

        public StatsType Type;

        /// <summary>
        /// Treats a null list as empty instead of failing.
        /// </summary>
        public override int Count
        {
            get
            {
                if (StatisticsList != null)
                {
                    return StatisticsList.Count;
                }
                return 0;
            }
        }

        public ListAdapterStatistics(Context ctx, List<DriverStat> data, StatsType type)
        {
            mContext = ctx;
            Type = type;
            StatisticsList = data;
            Sort();
        }

        public override DriverStat this[int index]
        {
            get
            {
                return StatisticsList[index];
            }
        }

        /// <summary>
        /// ToList makes a new list, so RemoveAll never changes the caller's list. For Exceeding,
        /// rows with OverTwentyLimit 3, 0 and 5 and OverFiftyLimit 1, 0 and 0 become 5 then 3, and
        /// the 0/0 row is dropped.
        /// </summary>
        private void Sort()
        {
            if (Type == StatsType.Exceeding)
            {
                StatisticsList = StatisticsList.OrderByDescending(x => x.OverTwentyLimit).ToList();
                StatisticsList.RemoveAll(x => (x.OverFiftyLimit == 0) && (x.OverTwentyLimit == 0));
            }
            else
            {
                // Other types order by Length, largest first, and drop drivers with no routes and
                // no distance.
                StatisticsList = StatisticsList.OrderByDescending(x => x.Length).ToList();
                StatisticsList.RemoveAll(x => (x.RouteCount == 0) && (x.Length == 0));
            }
        }

        /// <summary>
        /// Uses the driver's person id as the row id, or 0 when the row is null.
        /// </summary>
        public override long GetItemId(int position)
        {
            DriverStat item = this[position];
            if (item != null)
                return item.IdPerson;
            return 0L;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder holder;
            // Labels depend only on Type, so they are set once when a row is inflated; recycled
            // rows take their holder from Tag.
            if (convertView == null)
            {
                var inflater = (LayoutInflater)mContext.GetSystemService(Context.LayoutInflaterService);
                convertView = inflater.Inflate(Resource.Layout.StatisticItem, parent, false);
                holder = new ViewHolder();
                holder.RedStatCountLabel = convertView.FindViewById<TextView>(Resource.Id.RedStatCount);
                holder.GreenStatCountLabel = convertView.FindViewById<TextView>(Resource.Id.GreenStatCount);
                holder.Name = convertView.FindViewById<TextView>(Resource.Id.Name);
                holder.Phone = convertView.FindViewById<TextView>(Resource.Id.Phone);
                holder.RedStatName = convertView.FindViewById<TextView>(Resource.Id.RedStatName);
                holder.GreenStatName = convertView.FindViewById<TextView>(Resource.Id.GreenStatName);
                holder.RedProgressBar = convertView.FindViewById<ProgressBar>(Resource.Id.RedProgressBar);
                holder.GreenProgressBar = convertView.FindViewById<ProgressBar>(Resource.Id.GreenProgressBar);
                holder.Avatar = convertView.FindViewById<ImageView>(Resource.Id.avatar);
                holder.AvatarFrame = convertView.FindViewById<ImageView>(Resource.Id.avatarFrame);

                if (Type == StatsType.Exceeding)
                {
                    holder.GreenStatName.Text = "20 km/h";
                    holder.RedStatName.Text = "50 km/h";
                }
                else
                {
                    holder.RedStatName.SetText(Resource.String.Overspeed);
                    holder.GreenStatName.SetText(Resource.String.Time);
                }
                convertView.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)convertView.Tag;
            }

            // Even positions get the light background and the vertical border; odd positions get
            // the card background and the horizontal border.
            if (position % 2 == 0)
            {
                convertView.SetBackgroundResource(Resource.Color.background_light);
                holder.AvatarFrame.SetImageResource(Resource.Drawable.ogloszenia_vert_border);
            }
            else
            {
                convertView.SetBackgroundResource(Resource.Color.cardview_light_background);
                holder.AvatarFrame.SetImageResource(Resource.Drawable.ogloszenia_hor_border);
            }


            DriverStat driver = StatisticsList[position];
            Person person = CacheMgr.GetPerson(driver.IdPerson, -1L);
            holder.Avatar.GetPersonPhoto(person, driver.IdPerson, driver.RFID);

            // Name source by priority: a cached person with a positive id, then an RFID-only
            // driver shown as "ID: " plus the RFID, then the no-person text.
            if (person != null && person.IdPerson > 0)
            {
                holder.Name.Text = person.GetFullName(mContext);
                holder.Phone.Text = person.MobilePhone;
            }
            else if (driver.IdPerson <= 0 && driver.RFID > 0)
            {
                holder.Name.Text = "ID: " + driver.RFID.ToString();
                holder.Phone.Text = "-";
            }
            else
            {
                holder.Name.Text = mContext.GetString(Resource.String.Person_NoPerson);
                holder.Phone.Text = "-";
            }

            if (Type == StatsType.Exceeding)
            {
                holder.GreenStatCountLabel.Text = driver.OverTwentyLimit.ToString() + " razy";
                // Bar maximums are recomputed from the whole list on every GetView call, so all
                // rows share the current range's scale.
                holder.GreenProgressBar.Max = StatisticsList.Max(x => x.OverTwentyLimit);
                holder.GreenProgressBar.Progress = driver.OverTwentyLimit;

                holder.RedStatCountLabel.Text = driver.OverFiftyLimit.ToString() + " razy";
                holder.RedProgressBar.Max = StatisticsList.Max(x => x.OverTwentyLimit);
                holder.RedProgressBar.Progress = driver.OverFiftyLimit;
            }
            else
            {
                holder.RedStatCountLabel.Text = driver.RouteCount.ToString();
                holder.RedProgressBar.Max = StatisticsList.Max(x => x.RouteCount);
                holder.RedProgressBar.Progress = driver.RouteCount;

                // Length appears with one decimal but the bar truncates it: 12.34 shows "12.3"
                // with progress 12.
                holder.GreenStatCountLabel.Text = driver.Length.ToString("F1");
                holder.GreenProgressBar.Max = (int)StatisticsList.Max(x => x.Length);
                holder.GreenProgressBar.Progress = (int)driver.Length;
            }
            return convertView;
        }

        public override void NotifyDataSetChanged()
        {
            base.NotifyDataSetChanged();
        }

        /// <summary>
        /// Sorting happens before the notification so the ListView never reads the unsorted list.
        /// </summary>
        public void SetPeriod(List<DriverStat> list)
        {
            StatisticsList = list;
            Sort();
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Derives from Java.Lang.Object because View.Tag holds a Java object.
        /// </summary>
        private class ViewHolder : Java.Lang.Object
        {
            public ImageView Avatar;
            public ImageView AvatarFrame;
            public ProgressBar GreenProgressBar;
            public TextView GreenStatCountLabel;
            public TextView GreenStatName;
            public TextView Name;
            public TextView Phone;
            public ProgressBar RedProgressBar;
            public TextView RedStatCountLabel;
            public TextView RedStatName;
        }
    }
}
