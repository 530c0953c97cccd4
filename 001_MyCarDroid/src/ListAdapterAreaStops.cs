/*
 * Binds a list of area entries to list rows and sorts them. The adapter keeps a reference to the
 * caller's list, so Sort and Update reorder that list in place. They use this class itself as the
 * comparer, with the ordering chosen by SortedBy, and then notify the view. GetView reuses rows
 * through a ViewHolder stored in the row's Tag and alternates the row backgrounds. The holder then
 * fills in the person, vehicle and time, looked up in the cache.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Telephony;
using Android.Text;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AppsLibrary.Cache;
using DataObjects;
using Math = System.Math;

namespace MyCar.Droid
{
	public class ListAdapterAreaStops : BaseAdapter<DataObjects.AreaEnter>, IComparer<DataObjects.AreaEnter>
	{
		Context mContext;
		List<DataObjects.AreaEnter> StopList;

		public override int Count
		{
			get { return StopList.Count; }
		}

		/// <summary>
		/// Read by Compare on each comparison; changing it has no effect until Sort or Update runs.
		/// The default puts the newest RouteEnd first.
		/// </summary>
		public SortBY SortedBy = SortBY.WhenDesc;

		public ListAdapterAreaStops(Context ctx, List<DataObjects.AreaEnter> stopList)
		{
			mContext = ctx;
			this.StopList = stopList;
		}

		public override DataObjects.AreaEnter this[int index]
		{
			get { return StopList[index]; }
		}

		public int Compare(DataObjects.AreaEnter x, DataObjects.AreaEnter y)
		{
			switch (SortedBy)
			{
				// The When values order by RouteEnd and the Where values by RFID; for example,
				// WhenDesc places a RouteEnd of 200 before one of 100.
				case SortBY.WhenAsc: return x.RouteEnd.CompareTo(y.RouteEnd);
				case SortBY.WhenDesc: return y.RouteEnd.CompareTo(x.RouteEnd);
				case SortBY.WhereDesc: return x.RFID.CompareTo(y.RFID);
				case SortBY.WhereAsc: return y.RFID.CompareTo(x.RFID);
				default: return 0;
			}
		}

		public override long GetItemId(int position)
		{
			// Every row reports id 0, so row ids cannot tell items apart.
			return 0;
		}

		public override global::Android.Views.View GetView(int position, global::Android.Views.View convertView, ViewGroup parent)
		{
			ViewHolder vholder;
			AreaEnter viewItem;
			// A new row is inflated and its views are looked up once; recycled rows reuse the
			// holder kept in Tag.
			if (convertView == null)
			{
				LayoutInflater layout = (LayoutInflater)mContext.GetSystemService(Context.LayoutInflaterService);
				convertView = layout.Inflate(Resource.Layout.AreaStopListItem, parent, false);
				vholder = new ViewHolder();

				vholder.Avatar = (ImageView)convertView.FindViewById(Resource.Id.IconOut);
				vholder.AvatarFrame = (ImageView)convertView.FindViewById(Resource.Id.AvatarFrame);
				vholder.Name = (TextView)convertView.FindViewById(Resource.Id.Name);
				vholder.Name.SetSingleLine();
				vholder.Name.Ellipsize = TextUtils.TruncateAt.End;
				vholder.Desc = (TextView)convertView.FindViewById(Resource.Id.Desc);
				vholder.Time = (TextView)convertView.FindViewById(Resource.Id.WorkTime);
				vholder.Time.Visibility = ViewStates.Visible;

				convertView.Tag = vholder;
			}
			else
			{
				vholder = (ViewHolder)convertView.Tag;
			}

			// Even positions get the gradient and a transparent frame, odd ones the solid box and
			// an alpha frame, so rows 0, 2 and 4 look alike.
			if (position % 2 == 0)
			{
				convertView.SetBackgroundResource(Resource.Drawable.MainGradientColor);
				vholder.AvatarFrame.SetImageResource(Resource.Color.transparent);
			}
			else
			{
				convertView.SetBackgroundResource(Resource.Drawable.BoxSolid);
				vholder.AvatarFrame.SetImageResource(Resource.Color.alpha);
			}

			viewItem = StopList[position];
			vholder.Content = viewItem;
			return convertView;
		}

		public void Sort()
		{
			// Sorts the list held by reference, so the caller's list object is reordered too.
			StopList.Sort(this);
			this.NotifyDataSetChanged();
		}

		public void Update(List<DataObjects.AreaEnter> routes)
		{
			// The new list replaces the old one without copying and is sorted with the current
			// SortedBy.
			StopList = routes;
			Sort();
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
			public ImageView AvatarFrame;
			public TextView Name;
			public TextView Desc;
			public TextView Time;

			public AreaEnter Content
			{
				set
				{
					// Falls back to a Person built from the entry's RFID and IdPerson when the
					// cache has none, so the photo and name calls below still get an object.
					var person = CacheMgr.GetPerson(value.IdPerson, -1);
					if (person == null) person = new Person { RFID = value.RFID, IdPerson = value.IdPerson };
					Avatar.GetPersonPhoto(person, value.IdPerson, value.RFID);
					Name.Text = person.GetFullName();
					Time.Text = CacheMgr.GetVehicle(value.IdVehicle).UniqName;
					// RouteEnd is converted from the app's time format to local time before
					// formatting.
					Desc.Text = DateFormat(value.RouteEnd.FromMyCarTime().ToLocalTime());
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
				int h = time / 3600;
				int min = (time % 3600) / 60;
				int sec = (time % 3600) % 60;
				return String.Format("Czas: {0:00} godz. {1:00} min {2:00} sek", h, Math.Abs(min), Math.Abs(sec));
			}
		}
	}
}
