/*
 * Binds a list of EcoListObject entries to Android list rows, each showing a person's name, photo
 * and two rating bars. GetView inflates a row layout, caches its child views in a ViewHolder kept
 * in the view's Tag, then fills them from the entry at that position, looking the person up in the
 * cache by the entry's Id.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using DataObjects;
using Java.Lang;

namespace MyCar.Droid {

	internal class ListAdapterPersonEcoDriving : BaseAdapter<EcoListObject> {

		private Context mContext;
		public List<EcoListObject> StatisticsList;
		/// <summary>
		/// Holds the looked-up child views of one row so a recycled row skips FindViewById; it
		/// derives from Java.Lang.Object so it can be stored in View.Tag.
		/// </summary>
		private class ViewHolder : Java.Lang.Object {

			public ImageView Avatar;
			public ImageView AvatarFrame;
			public EcoBar EcoBar;
			public TextView Name;
			public EcoBar SafeBar;

		}

		public override int Count {
			get {

				if (StatisticsList != null) {
					return StatisticsList.Count;
				}

				return 100;
			}
		}

		public ListAdapterPersonEcoDriving(Context ctx, List<EcoListObject> statisticsList) {
			mContext = ctx;
			StatisticsList = statisticsList;
		}

		public override EcoListObject this[int index] {
			get {
				return StatisticsList[index];
			}

		}

		public override long GetItemId(int position) {
			return this[position]?.Id ?? 0;
		}

		public override View GetView(int position, View convertView, ViewGroup parent) {
			ViewHolder holder;
			if (convertView == null) {

				LayoutInflater inflater = (LayoutInflater)mContext.GetSystemService(Context.LayoutInflaterService);
				convertView = inflater.Inflate(Resource.Layout.LayoutListPersonEcoDriving, parent, false);
				holder = new ViewHolder();

				holder.EcoBar = convertView.FindViewById<EcoBar>(Resource.Id.barGreen);

				// The safe bar's title, color and background are set only when the row is first
				// built, because they are the same for every position.
				holder.SafeBar = convertView.FindViewById<EcoBar>(Resource.Id.barBlue);
				holder.SafeBar.Title = "Safe";
				holder.SafeBar.BarColor = Resource.Color.blueBar1;
				holder.SafeBar.BarBackground = Resource.Drawable.progressbar_blueTH;


				holder.Name = (TextView)convertView.FindViewById(Resource.Id.tvName);
				holder.Avatar = (ImageView)convertView.FindViewById(Resource.Id.ivAvatar);
				holder.AvatarFrame = (ImageView)convertView.FindViewById(Resource.Id.ImgAvatarFrame);
				convertView.Tag = holder;
			} else {
				holder = (ViewHolder)convertView.Tag;
			}

			// Even positions (0, 2, ...) get whiteSmoke and PersonFrame, odd ones lightCyan and
			// PersonFrame2; both branches set both values so a recycled row never keeps the look
			// of its previous position.
			if (position % 2 == 0) {
				convertView.SetBackgroundResource(Resource.Color.whiteSmoke);
				holder.AvatarFrame.SetImageResource(Resource.Drawable.PersonFrame);
			} else {
				convertView.SetBackgroundResource(Resource.Color.lightCyan);
				holder.AvatarFrame.SetImageResource(Resource.Drawable.PersonFrame2);
			}


			EcoListObject es = StatisticsList[position];

			Person p = AppsLibrary.Cache.CacheMgr.GetPerson(es.Id, -1);
			holder.Name.Text = p.GetFullName(mContext);
			holder.Avatar.GetPersonPhoto(p, es.Id, 0);

			// Adding 0.5 before truncating rounds non-negative ratings to the nearest whole
			// number, e.g. 84.5 becomes 85 and 84.4 becomes 84.
			holder.SafeBar.BarValue = (int)(es.SafeRating + 0.5);
			holder.EcoBar.BarValue = (int)(es.EcoRating1 + 0.5);

			holder.SafeBar.BarMinValue = 70;
			holder.EcoBar.BarMinValue = 70;



			return convertView;
		}



	}
}
