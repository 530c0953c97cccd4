/*
 * Binds route segments (stops) to list rows, showing the address or area name, a small map, the
 * stop time and how long the stop lasted. Update first sorts by StopTime ascending and writes each
 * stop's duration into IdSegment, then restores the chosen order. GetView passes that IdSegment to
 * the holder's StopTime setter for display. Sort and Update reorder the list reference the caller
 * supplied, using this class as the comparer.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AppsLibrary.Cache;
using DataObjects;
using Math = System.Math;

namespace MyCar.Droid
{
	public class ListAdapterPersonStops : BaseAdapter<DataObjects.RouteSegment>, IComparer<DataObjects.RouteSegment>
	{
		Context mContext;
		List<DataObjects.RouteSegment> StopList;

		public override int Count
		{
			get { return StopList.Count; }
		}

		/// <summary>
		/// Used by Compare; Update switches it to WhenAsc temporarily and then sets it back.
		/// </summary>
		public SortBY SortedBy = SortBY.WhenDesc;

		public ListAdapterPersonStops(Context ctx, List<DataObjects.RouteSegment> stopList)
		{
			mContext = ctx;
			this.StopList = stopList;
		}

		public override DataObjects.RouteSegment this[int index]
		{
			get { return StopList[index]; }
		}

		public int Compare(RouteSegment x, RouteSegment y)
		{
			switch (SortedBy)
			{
				case SortBY.WhenAsc: return x.StopTime.CompareTo(y.StopTime);
				case SortBY.WhenDesc: return y.StopTime.CompareTo(x.StopTime);
				// Address ordering uses string CompareTo, which compares by the current culture.
				case SortBY.WhereDesc: return x.AddressStop.CompareTo(y.AddressStop);
				case SortBY.WhereAsc: return y.AddressStop.CompareTo(x.AddressStop);
				default: return 0;
			}
		}

		public override long GetItemId(int position)
		{
			return 0;
		}

		public override Android.Views.View GetView(int position, Android.Views.View convertView, ViewGroup parent)
		{
			ViewHolder vholder;
			RouteSegment viewItem;
			if (convertView == null)
			{
				LayoutInflater layout = (LayoutInflater)mContext.GetSystemService(Context.LayoutInflaterService);
				convertView = layout.Inflate(Resource.Layout.AreaPersonStopListItem, parent, false);
				vholder = new ViewHolder();

				vholder.Avatar = (ImageView)convertView.FindViewById(Resource.Id.IconIn);
				vholder.AreaFrame = (ImageView)convertView.FindViewById(Resource.Id.WorkAreaFrame);
				vholder.Name = (TextView)convertView.FindViewById(Resource.Id.WorkAreaName);
				vholder.Name.SetSingleLine();
				vholder.Name.Ellipsize = TextUtils.TruncateAt.End;

				vholder.Desc = (TextView)convertView.FindViewById(Resource.Id.WorkAreaDesc);
				vholder.Time = (TextView)convertView.FindViewById(Resource.Id.WorkAreaTime);
				vholder.Time.Visibility = ViewStates.Visible;

				convertView.Tag = vholder;
			}
			else
			{
				vholder = (ViewHolder)convertView.Tag;
			}

			if (position % 2 == 0)
			{
				convertView.SetBackgroundResource(Resource.Drawable.MainGradientColor);
				vholder.AreaFrame.SetImageResource(Resource.Color.transparent);
			}
			else
			{
				convertView.SetBackgroundResource(Resource.Drawable.BoxSolid);
				vholder.AreaFrame.SetImageResource(Resource.Color.alpha);
			}

			viewItem = StopList[position];
			vholder.Content = viewItem;
			// IdSegment here holds the stop duration computed in Update, not an id; rows show
			// correct durations only after Update has run.
			vholder.StopTime = viewItem.IdSegment;
			return convertView;
		}

		public void Sort()
		{
			StopList.Sort(this);
			this.NotifyDataSetChanged();
		}

		public void Update(List<DataObjects.RouteSegment> routes)
		{
			StopList = routes;
			var prevSort = SortedBy;
			// Durations need chronological order, since each stop is measured up to the start of
			// the following segment.
			SortedBy = SortBY.WhenAsc;
			StopList.Sort(this);
			for (int i = 0; i < StopList.Count; i++)
			{
				// The last stop is measured to the current time. For other stops, StopTime 1000
				// with a next StartTime of 1600 gives 600, shown as 00 godz. 10 min 00 sek.
				if (i == StopList.Count - 1)
					StopList[i].IdSegment = DateTime.UtcNow.ToMyCarTime() - StopList[i].StopTime;
				else
					StopList[i].IdSegment = StopList[i + 1].StartTime - StopList[i].StopTime;
			}

			// Re-sorts only when the caller's order differs from WhenAsc, then notifies once for
			// both steps.
			if (SortedBy != prevSort)
			{
				SortedBy = prevSort;
				StopList.Sort(this);
			}
			this.NotifyDataSetChanged();
		}

		public enum SortBY
		{
			WhereAsc,
			WhereDesc,
			WhenAsc,
			WhenDesc,
		}

		class ViewHolder : Java.Lang.Object
		{
			public ImageView Avatar;
			public ImageView AreaFrame;
			public TextView Name;
			public TextView Desc;
			public TextView Time;

			public RouteSegment Content
			{
				set
				{
					// The address is the default name; a cached area replaces it with the area
					// name in quotes.
					Name.Text = value.AddressStop;
					Desc.Text = DateFormat(value.StopTime.FromMyCarTime().ToLocalTime());
					Avatar.SetImageBitmap(null);
					// Stops without an area (IdArea of 0 or less), or whose area is not cached,
					// show a map built from the stop's coordinates.
					if (value.IdArea > 0)
					{
						var area = CacheMgr.GetArea(value.IdArea);
						if (area != null)
						{
							Avatar.SetImageBitmap(CacheMgr.GetSmallMap(area));
							Name.Text = "\"" + area.Name + "\"";
						}
						else
							Avatar.SetImageBitmap(CacheMgr.GetSmallMapForStops(value.LatitudeStop, value.LongitudeStop));
					}
					else
						Avatar.SetImageBitmap(CacheMgr.GetSmallMapForStops(value.LatitudeStop, value.LongitudeStop));

				}

			}

			public int StopTime
			{
				set
				{
					Time.Text = TimeFormat(value);
				}
			}

			private string DateFormat(DateTime date)
			{
				return date.ToString("dd.MM.yyy'r. godz 'HH:mm");
			}

			private string TimeFormat(int time)
			{
				// Splits seconds into hours, minutes and seconds: 3725 gives 1, 2 and 5, shown as
				// Czas: 01 godz. 02 min 05 sek; for a negative value only the hours keep the minus
				// sign.
				int h = time / 3600;
				int min = (time % 3600) / 60;
				int sec = (time % 3600) % 60;
				return String.Format("Czas: {0:00} godz. {1:00} min {2:00} sek", h, Math.Abs(min), Math.Abs(sec));
			}
		}
	}
}
