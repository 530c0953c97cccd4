/*
 * Backs the persons ListView with a full source list and a filtered copy that every position-based
 * member reads. PerformSearch rebuilds the filtered list from the source, using the name text and
 * the OnlyUsers flag, and then notifies the view. Update swaps the source and filters again. The
 * class is also the LastName comparer used to sort the source.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using AppsLibrary;
using AutologAPIRequests.Requests;
using DataObjects;
using Java.Lang;

namespace MyCar.Droid
{
	public class ListAdapterPersons : BaseAdapter<Person>, IComparer<Person>
	{
		bool IsEventList;
		Context mContext;
		List<Person> PersonsList;

		List<Person> FilteredPersonsList = new List<Person>();

		/// <summary>
		/// The filtered list starts as a copy of all entries, so everything shows before the first
		/// search.
		/// </summary>
		public ListAdapterPersons(Context ctx, List<Person> data)
		{
			mContext = ctx;
			PersonsList = data;
			foreach (var ed in PersonsList)
			{
				FilteredPersonsList.Add(ed);
			}
		}

		/// <summary>
		/// Inserts a leading placeholder into the caller's own list, because the reference is kept,
		/// not copied. It adds IdPerson -1 when eventList and addAllPersons are set, and IdPerson 0
		/// when eventList is false.
		/// </summary>
		public ListAdapterPersons(Context ctx, List<Person> data, bool eventList, bool addAllPersons = true)
		{
			mContext = ctx;
			PersonsList = data;
			if (eventList)
			{
				if (addAllPersons)
				{
					PersonsList.Insert(0, new Person { IdPerson = -1, Name = "Wszystkie", LastName = "Osoby" });
				}
			}
			else
			{
				PersonsList.Insert(0, new Person { IdPerson = 0, Name = "Brak", LastName = "" });
			}
			foreach (var ed in PersonsList)
			{
				FilteredPersonsList.Add(ed);
			}
			IsEventList = true;
		}

		public override Person this[int index] => FilteredPersonsList[index];

		public override int Count
		{
			get
			{
				if (FilteredPersonsList != null)
				{
					return FilteredPersonsList.Count;
				}

				return 0;
			}
		}

		public int Compare(Person x, Person y)
		{
			// Culture-sensitive string comparison. x.LastName must be non-null.
			return x.LastName.CompareTo(y.LastName);
		}

		public override long GetItemId(int position)
		{
			var r = this[position];
			if (r == null)
			{
				return 0;
			}
			// Ids come from the filtered list, so a position maps to the row on screen.
			return r.IdPerson;
		}

		public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
		{
			ViewHolder holder;
			if (convertView == null)
			{
				LayoutInflater inflater = (LayoutInflater)mContext.GetSystemService(Context.LayoutInflaterService);
				convertView = inflater.Inflate(Resource.Layout.PersonListItem, parent, false);

				holder = new ViewHolder();
				holder.Name = (TextView)convertView.FindViewById(Resource.Id.textName);
                holder.Phone = (TextView)convertView.FindViewById(Resource.Id.textPhoneNo);
				holder.Avatar = (ImageView)convertView.FindViewById(Resource.Id.avatar_image);
				holder.AvatarFrame = (ImageView)convertView.FindViewById(Resource.Id.avatar_frame);
				convertView.Tag = holder;
			}
			else
			{
				holder = (ViewHolder)convertView.Tag;
			}

			// Stripes are set again on every bind, because a recycled view may have been used for
			// a row of the other parity.
			if (position % 2 == 0)
			{
				convertView.SetBackgroundResource(Resource.Drawable.pureWhiteEvenItem);
				holder.AvatarFrame.SetImageResource(Resource.Drawable.avatar_frame_even);
			}
			else
			{
				convertView.SetBackgroundResource(Resource.Drawable.myWhiteOddItem);
				holder.AvatarFrame.SetImageResource(Resource.Drawable.avatar_frame_odd);
			}

			var person = FilteredPersonsList[position];
			holder.Name.Text = person.GetFullName();
			holder.Avatar.GetPersonPhoto(person, person.IdPerson, person.RFID);

            if (person.MobilePhone == null)
			{
				holder.Phone.Visibility = ViewStates.Gone;
			}
			else
			{
				// Visibility is set back to Visible, because a recycled row may still be Gone from
				// a person without a phone.
				holder.Phone.Visibility = ViewStates.Visible;
				holder.Phone.Text = person.MobilePhone.ToString();
			}

			return convertView;
		}

		public override void NotifyDataSetChanged()
		{
			base.NotifyDataSetChanged();
		}

        public void PerformSearch(string constraint)
        {
            FilteredPersonsList.Clear();

            foreach (var ed in PersonsList)
            {
                // Case-insensitive substring test on last or first name. For example, the
                // constraint "mi" keeps LastName "Smith". An empty constraint keeps every entry,
                // and a null constraint or name throws.
                if (ed.LastName.ToLower().Contains(constraint.ToString().ToLower()) || ed.Name.ToLower().Contains(constraint.ToString().ToLower()))
                {
                    // Reads as (OnlyUsers && IdUser > 0) || !OnlyUsers. With OnlyUsers off every
                    // match passes; with it on, only IdUser above zero passes.
                    if (OnlyUsers && ed.IdUser > 0 || !OnlyUsers)
                    {
                        FilteredPersonsList.Add(ed);
                    }
                }
            }

            NotifyDataSetChanged();
        }

		public void Update(List<Person> persons, string search)
		{
			this.PersonsList = persons;
			PerformSearch(search);
		}

		public bool OnlyUsers = false;

		/// <summary>
		/// Derives from Java.Lang.Object so it can be stored in View.Tag.
		/// </summary>
		class ViewHolder : Java.Lang.Object
		{
			public ImageView Avatar { get; set; }
			public ImageView AvatarFrame { get; set; }
            public TextView Name { get; set; }
			public TextView Phone { get; set; }

		}
	}
}
