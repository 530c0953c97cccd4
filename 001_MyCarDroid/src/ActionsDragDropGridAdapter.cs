using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using AppsLibrary.Cache;
using AppsLibrary.Communication.MyCarWebService;
using DataObjects;
using System.Collections.Generic;
using System;
using System.Text;
using Android.App;
using Android.Preferences;

namespace MyCar.Droid {
    public class ActionsDragDropGridAdapter:PagedDragDropGridAdapter {
           private static string IconOrderKey = "iconsOrder";

        private Context context;

        public View.IOnClickListener OnItemClick;

        private List<Item> items;
       
        private List<Page> pages = new List<Page>();

        public ActionsDragDropGridAdapter(Context context, PagedDragDropGrid gridview)
        {
            
        }


        public ActionsDragDropGridAdapter(Context context, PagedDragDropGrid gridview, View.IOnClickListener onItemClick) {
			pages = new List<Page> ();

			OnItemClick = onItemClick;

			this.context = context;

			Page page = new Page ();
			items = new List<Item> ();

            if (CacheMgr.GetVehicles().Vehicles.Count > 1) {
                if (CacheMgr.UserPermissions.HasFlag(EPermissions.CurrentPositionView))
                {
                    items.Add(new Item(Resource.Id.fragment_current_position, 1, Resource.String.title_current_position, Resource.Drawable.enum_address, true));
                }
                if (CacheMgr.UserPermissions.HasFlag(EPermissions.CurrentParameterView))
                {
                    items.Add(new Item(Resource.Id.fragment_current_parameters, 3, Resource.String.title_current_parameters, Resource.Drawable.enum_display, true));
                }
            } else {
                if (CacheMgr.UserPermissions.HasFlag(EPermissions.CurrentParameterView))
                {
                    items.Add(new Item(Resource.Id.fragment_current_parameters, 3, Resource.String.title_current_parameters, Resource.Drawable.enum_display, true));
                }
                if (CacheMgr.UserPermissions.HasFlag(EPermissions.CurrentPositionView))
                {
                    items.Add(new Item(Resource.Id.fragment_current_position, 1, Resource.String.title_current_position, Resource.Drawable.enum_address, true));
                }
            }
            if (CacheMgr.UserPermissions.HasFlag(EPermissions.StatusView))
            {
                items.Add(new Item(Resource.Id.fragment_current_status, 2, Resource.String.title_current_status, Resource.Drawable.enum_status, true));
            }

            if (CacheMgr.UserPermissions.HasFlag(EPermissions.TravelsReport))
            {
                items.Add(new Item(Resource.Id.fragment_route_report, 4, Resource.String.title_route_report, Resource.Drawable.enum_routes, true));
            }
#if DEBUG || MYCAR
			if(CacheMgr.UserPermissions.HasFlag(EPermissions.VATReport))
                items.Add(new Item(Resource.Id.fragment_vat_report, 14, Resource.String.title_vat_report,Resource.Drawable.enum_stats, true));
#endif
			if(MyCarWebService.Instance.IsPermitted(EMyCarPermission.ParameterGraph) && CacheMgr.UserPermissions.HasFlag(EPermissions.GraphView))
                items.Add(new Item(Resource.Id.fragment_parameter_graph,5,Resource.String.title_parameter_graph,Resource.Drawable.enum_graph2, true));

            if (MyCarWebService.Instance.IsPermitted(EMyCarPermission.ParameterLimits) && CacheMgr.UserPermissions.HasFlag(EPermissions.LimitGraphView))
                items.Add(new Item(Resource.Id.fragment_limits_graph, 6,Resource.String.title_points_graph, Resource.Drawable.enum_chart, true));

            if (MyCarWebService.Instance.IsPermitted(EMyCarPermission.ConfigureAlarmNotifications) && CacheMgr.UserPermissions.HasFlag(EPermissions.Notifications))
                items.Add(new Item(Resource.Id.fragment_notifications_settings, 7,Resource.String.title_notifications, Resource.Drawable.enum_notifications, true));

			if(CacheMgr.UserPermissions.HasFlag(EPermissions.Help))
                items.Add(new Item(Resource.Id.fragment_help, 8,Resource.String.title_help, Resource.Drawable.enum_help2, true));

            if (MyCarWebService.Instance.IsPermitted(EMyCarPermission.ConfigureVehicles) && CacheMgr.UserPermissions.HasFlag(EPermissions.VehicleEdit))
                items.Add(new Item(Resource.Id.fragment_vehicles_list, 9,Resource.String.title_vehicles, Resource.Drawable.enum_vehicles, true));

        	if(MyCarWebService.Instance.IsPermitted(EMyCarPermission.ManageAccessRestrictions) && CacheMgr.UserPermissions.HasFlag(EPermissions.ManageAreas))
                items.Add(new Item(Resource.Id.fragment_areas_list,10, Resource.String.title_access_restrictions, Resource.Drawable.enum_areas, true));

            if(MyCarWebService.Instance.IsPermitted(EMyCarPermission.ManagePerson) && CacheMgr.UserPermissions.HasFlag(EPermissions.ManagePersons))
                items.Add(new Item(Resource.Id.fragment_person_list,11,Resource.String.title_person_manage, Resource.Drawable.enum_persons, true));

            if (MyCarWebService.Instance.IsPermitted(EMyCarPermission.IOSettings) && CacheMgr.UserPermissions.HasFlag(EPermissions.ManageIOSettings))
                items.Add(new Item(Resource.Id.fragment_parameters_settings, 13, Resource.String.title_parameters_settings, Resource.Drawable.enum_parameters_ios, true));

            if (MyCarWebService.Instance.IsPermitted(EMyCarPermission.EcoDriving) && CacheMgr.UserPermissions.HasFlag(EPermissions.ManageIOSettings))
                items.Add(new Item(Resource.Id.fragment_ecodriving, 15, Resource.String.title_ecodriving, Resource.Drawable.enum_parameters_eco, true));

            items.Add(new Item(Resource.Id.fragment_settings, 12,Resource.String.title_settings, Resource.Drawable.enum_settings, true));
            // The statistics tiles that MainActivity.OnClick and GetFirstFragment open.
            items.Add(new Item(Resource.Id.fragment_statistics, 16, Resource.String.Statistic_Drivers_Title, Resource.Drawable.enum_stats, true));
            items.Add(new Item(Resource.Id.fragment_stats_exceeds_cat2_5, 17, Resource.String.MainMenu_Statistic, Resource.Drawable.enum_chart, true));

            var prefs = PreferenceManager.GetDefaultSharedPreferences(context);
            var itemsInOrder = prefs.GetString(IconOrderKey, "").Split(' ');
            if (itemsInOrder.Length != items.Count)
            {
               foreach (var item in items)
	            {
		            page.addItem(item);
	            }
            }
            else
            {
                try {
                    for (int i = 0; i < itemsInOrder.Length; i++)
                    {
                        page.addItem(items[GetItemPosition(int.Parse(itemsInOrder[i]))]);
                    }
                }
                catch
                {
                    page.Clear();
                    foreach (var item in items)
                    {
                        page.addItem(item);
                    }
                }
            }
			pages.Add (page);
		}

		private int GetItemPosition(int id) {
			for (int i = 0; i < items.Count; i++) {
				if (items [i].GetId () == id) {
					return i;
				}
			}
			throw new Java.Lang.ArrayIndexOutOfBoundsException ();
		}

		public int pageCount() {
			return pages.Count;
		}

		private List<Item> itemsInPage(int page) {
			if (pages.Count > page) {
				return pages [page].GetItems ();
			}
			return null;
		}

		public View view(int page, int index) {
			var item = GetItem (page, index);
            LayoutInflater inflater = LayoutInflater.From(this.context);
            View layout = inflater.Inflate(Resource.Layout.drag_drop_grid_item, null);
            ImageView imageView = (ImageView)layout.FindViewById(Resource.Id.imageView);

            Drawable drawable = this.context.Resources.GetDrawable(item.GetDrawable());
            if(!item.isIsAvailable())
            {
                drawable.SetColorFilter(Color.Rgb(178, 178, 178), PorterDuff.Mode.Multiply);
            }
           
            imageView.SetImageDrawable(drawable);

            TextView textView = (TextView)layout.FindViewById(Resource.Id.textView);
            textView.SetText(item.GetName());
           
            layout.Id = item.GetResId();
            layout.SetOnClickListener(OnItemClick);
            layout.PlaySoundEffect(SoundEffects.Click);
            return layout;
		}

		private Item GetItem(int page, int index) {
			var items = itemsInPage (page);
			return items [index];
		}

		public int rowCount() {
			return 6;
		}

		public int columnCount() {
			return 4;
		}

		public int itemCountInPage(int page) {
			return itemsInPage (page).Count;
		}

		public void printLayout() {
			int page = 0;
			foreach (var pageA in pages) {
				foreach (var item in pageA.GetItems()) {

				}
			}
		}

		private Page getPage(int pageIndex) {
			return pages [pageIndex];
		}

		public void swapItems(int pageIndex, int itemIndexA, int itemIndexB) {
			getPage (pageIndex).swapItems (itemIndexA, itemIndexB);
            SaveOrder();
		}

		public void moveItemToPreviousPage(int pageIndex, int itemIndex) {
			
		}

		public void moveItemToNextPage(int pageIndex, int itemIndex) {


		}
        

        

		public void deleteItem(int pageIndex, int itemIndex) {
			getPage (pageIndex).deleteItem (itemIndex);
		}

		 public int deleteDropZoneLocation()
	    {
            return DragDropGrid.BOTTOM;
        }

		public bool showRemoveDropZone()
	    {
            return false;
        }

		
		public int getPageWidth(int page) {
			return 0;
		}

		public Java.Lang.Object getItemAt(int page, int index) {
			return getPage (page).GetItems ()[index];
		}

		public bool disableZoomAnimationsOnChangePage() {
			return true;
		}


        private void SaveOrder()
        {
            var newOrder = new StringBuilder();
            for (int i = 0; i < pages[0].GetItems().Count; i++)
            {
                newOrder.Append(pages[0].GetItems()[i].GetId());
                newOrder.Append(" ");
            }

            var prefs = PreferenceManager.GetDefaultSharedPreferences(context);
            prefs.Edit().PutString(IconOrderKey, newOrder.ToString().Trim()).Commit();
        }

        public Fragment GetFirstFragment() {
			foreach (var item in itemsInPage(0)) {
				switch (item.GetResId ()) {
				case Resource.Id.fragment_route_report:
					return new FragmentRouteReport ();
                case Resource.Id.fragment_vat_report:
					return new FragmentVATReport ();
				case Resource.Id.fragment_parameter_graph:
					return new FragmentParametersGraph2 ();
				case Resource.Id.fragment_notifications_settings:
					return new FragmentNotificationsSettings ();
				case Resource.Id.fragment_current_position:
					return new FragmentCurrentPosition ();
				case Resource.Id.fragment_current_parameters:
					return new FragmentCurrentParameters ();
				case Resource.Id.fragment_limits_graph:
					return new FragmentLimitsGraph();
				case Resource.Id.fragment_journal:
				case Resource.Id.fragment_statistics:
					return new FragmentStatistics (StatsType.Exploatation);
				case Resource.Id.fragment_stats_exceeds_cat2_5:
					return new FragmentStatistics (StatsType.Exceeding);
				case Resource.Id.fragment_areas_list:
					return new FragmentAreasList();
				case Resource.Id.fragment_person_list:
					return new FragmentPersonList();
				case Resource.Id.fragment_settings:
					return new FragmentSettings();
				case Resource.Id.fragment_help:
					return new FragmentHelp();
				case Resource.Id.fragment_vehicles_list:
					return new FragmentVehiclesList();
				case Resource.Id.action_help:
					return new FragmentHelp();
				case Resource.Id.fragment_ecodriving:
					return new FragmentEcoDriving();
                  case Resource.Id.title_test:
					break;
                case Resource.Id.title_shortage:
					break;
                case Resource.Id.title_alarm:
					break;
                }
			}
			return new FragmentSettings();
		}

        

	}
}
