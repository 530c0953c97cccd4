/*
 * Edits an area's name and address, creating a new area or changing or deleting an existing one
 * depending on Action. In add mode, saving geocodes the typed address and passes the area, with
 * points at that location, to FragmentAreaEdit; in edit mode it saves directly through CacheMgr.
 * Address fields are kept in Area.Info as street, postal code and city joined by '|'. Server calls
 * show the indicator and finish in callbacks that offer to retry the same action on timeout or
 * error.
 */
using System;
using Android.Gms.Common;
using Android.Helpers;
using Android.Views;
using Android.Widget;
using AppsLibrary;
using AppsLibrary.Cache;
using Autolog.Requests;
using DataObjects;
using LogLevel = TTools.Log.Logs.LogLevel;

namespace MyCar.Droid
{
	public class FragmentAreaInfoEdit : BaseFragment
	{
		public override string Name { get; set; } = "Edycja informacji o obszarze";
		/// <summary>
		/// Stays AddArea, the enum's first member, unless the Area constructor sets ModArea.
		/// </summary>
		public ActionType Action;
		public Area Area;
		public bool AreaFromStops;

		private EditText EditCity;
		private EditText EditName;
		private EditText EditPostal;
		private EditText EditStreet;

		/// <summary>
		/// Static, so shared by every instance; SetContent copies AreaFromStops into it, and the
		/// map button skips geocoding while it is true.
		/// </summary>
		public static bool AreaEddited;
		public bool FromStops;

		public FragmentAreaInfoEdit() { }

		/// <summary>
		/// Builds a new area of type 3 from two points: the given position and one with longitude
		/// 0.001 higher. Action stays AddArea.
		/// </summary>
		public FragmentAreaInfoEdit(double lat, double lng, string name, bool fromStops)
		{
			Area = new Area();
			Area.IdAreaType = 3;
			Area.Points.Add(new AreaPointObj(1, lng, lat));
			Area.Points.Add(new AreaPointObj(2, lng + 0.001, lat));

			Area.Name = name;
			AreaFromStops = true;
		}

		public FragmentAreaInfoEdit(Area area)
		{
			Area = area;
			Action = ActionType.ModArea;
		}

		private void CancelClick()
		{
			// A new area has nothing to delete, so cancelling just goes back.
			if (Action == ActionType.AddArea)
			{
				this.Activity.OnBackPressed();
				return;
			}
			
			(Activity as MainActivity).ShowIndicator();
			// For an existing area this deletes it; ModAreaComplete sees a delete request and
			// retries through CancelClick.
			CacheMgr.DelAreasAsync(Area.IdArea, ModAreaComplete);
		}

		private void GetGeocode()
		{
			var request = new Autolog.Requests.GeocodeRequest();

			request.City = EditCity.Text.Trim();
			request.Zip = EditPostal.Text.Trim();
			request.Street = EditStreet.Text.Trim();

			// Takes a trailing house number off the street: whitespace, digits and an optional
			// letter at the end. For "Long Street 12a" the match is " 12a", so StreetNumber
			// becomes "12a" and Street keeps the first 15 - 3 = 12 characters, trimmed to "Long
			// Street".
			var regex = new System.Text.RegularExpressions.Regex(@"\s\d+[a-z|A-Z]?$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			var matches = regex.Matches(EditStreet.Text.Trim());
			
			if (matches.Count > 0)
			{
				
				request.StreetNumber = matches[0].Value.Trim();
				request.Street = request.Street.Substring(0, request.Street.Length - request.StreetNumber.Length).Trim();
			}

			// Given a postal code but no city, the country is set to "Polska".
			if (!string.IsNullOrWhiteSpace(request.Zip) && string.IsNullOrWhiteSpace(request.City))
			{
				request.Country = "Polska";
			}

			CacheMgr.GetGeocodeAsync(request, GetGeocodeComplete);
			(Activity as MainActivity).ShowIndicator();
		}

		private void GetGeocodeComplete(AppsLibrary.Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				(Activity as MainActivity).HideIndicator();
				var cacheRequest = request as CacheRequest;
				if (request.RequestResult == AppsLibrary.ReqResult.Timeout)
				{
					MessageCenter.ShowTryAgainMessage(Activity, LocalizationExtensions.Translate(request.RequestResult.ToString(), Activity), GetGeocode);
				}
				else if (cacheRequest.ResultCode == ResultCodes.OK)
				{
					var reply = (GeocodeReply)cacheRequest.RequestReply;
					// The geocoded point and a second one 0.001 higher in longitude replace the
					// area's points before the map editor opens.
					Area.Points = new System.Collections.Generic.List<AreaPointObj>()
					{
						new AreaPointObj(1, reply.Longitude, reply.Latitude),
						new AreaPointObj(2, reply.Longitude + 0.001, reply.Latitude)
					};
					(Activity as MainActivity).ReplaceFragment(new FragmentAreaEdit(Area));
				}
				else
				{
					MessageCenter.ShowTryAgainMessage(Activity, LocalizationExtensions.Translate(request.ResultCode.ToString(), Activity), GetGeocode);
				}
			});
		}

		private void ModAreaComplete(AppsLibrary.Request request)
		{
			Activity.RunSafeOnUiThread(() =>
			{
				(Activity as MainActivity).HideIndicator();
				var cacheRequest = request as CacheRequest;
				if (request.RequestResult == AppsLibrary.ReqResult.Timeout)
				{
					MainActivity.Log("Timeout", LogLevel.Error);

					if (cacheRequest.RequestType == CacheRequest.CacheRequestType.OperationDel)
						MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), CancelClick);
					else
						MessageCenter.ShowTryAgainMessage(Activity, request.RequestResult.ToString(), SaveClick);
				}
				else if (request.ResultCode == ResultCodes.OK)
				{
					// A saved change pops one back-stack entry; an add or delete pops two.
					if (cacheRequest.RequestType == CacheRequest.CacheRequestType.OperationMod)
					{
						Activity.FragmentManager.PopBackStack();
					}
					else
					{
						Activity.FragmentManager.PopBackStack();
						Activity.FragmentManager.PopBackStack();
					}
				}
				else
				{
					if (cacheRequest.RequestType == CacheRequest.CacheRequestType.OperationDel)
						MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), CancelClick);
					else
						MessageCenter.ShowTryAgainMessage(Activity, request.ResultCode.ToString(), SaveClick);
				}
			});
		}

		private void SaveClick()
		{
			// Only an exactly empty name is rejected.
			if (EditName.Text == "")
			{
				MessageCenter.ShowMessage(Activity, "Podaj nazwę obszaru");
				return;
			}
			Area.Name = this.EditName.Text;

			// Joined in street, postal, city order, matching the indexes SetContent reads back
			// from ParseAddress.
			Area.Info = $"{EditStreet.Text}|{EditPostal.Text}|{EditCity.Text}";

			(Activity as MainActivity).ShowIndicator();
			if (Action == ActionType.AddArea)
			{
				// Adds directly when FromStops is set; otherwise geocoding runs and the save
				// continues in the map editor.
				if (FromStops)
				{
					CacheMgr.AddAreasAsync(Area, ModAreaComplete);
				}
				else
				{
					GetGeocode();
				}
			}
			else
			{
				CacheMgr.ModAreasAsync(Area, ModAreaComplete);
			}
		}

		private void SetContent(View fragmentLayout)
		{
			TextView top = (TextView)fragmentLayout.FindViewById(Resource.Id.top_btn_save);
			TextView bottom = (TextView)fragmentLayout.FindViewById(Resource.Id.bottom_btn_cancel);
			HeaderView header = (HeaderView)fragmentLayout.FindViewById(Resource.Id.header);

			if (Action == ActionType.AddArea)
			{
				top.SetText(Resource.String.save);
				bottom.SetText(Resource.String.cancel);
				header.SetText(Resource.String.top_header_text_add_area);
			}
			EditName = (EditText)fragmentLayout.FindViewById(Resource.Id.editName);
			EditStreet = (EditText)fragmentLayout.FindViewById(Resource.Id.editStreet);
			EditPostal = (EditText)fragmentLayout.FindViewById(Resource.Id.editPostal);
			EditCity = (EditText)fragmentLayout.FindViewById(Resource.Id.editCity);

			top.Click += (sender, e) =>
			{
				SaveClick();
			};
			bottom.Click += (sender, e) =>
			{
				if (Action != ActionType.AddArea)
				{
					MessageCenter.ShowConfirmationMessage(Activity, "Czy na pewno chesz usunąć obszar?", () =>
					{
						CancelClick();
					});
					return;
				}
				CancelClick();
			};

			// The map button is shown only when adding an area.
			header.RightBtnVisible = Action == ActionType.AddArea;
			header.RightBtnClick += (sender, e) =>
			{
				var m = (MainActivity)Activity;
				// The map saves the area itself, so it takes the name and address typed here.
				Area.Name = EditName.Text;
				Area.Info = $"{EditStreet.Text}|{EditPostal.Text}|{EditCity.Text}";

				int queryResult = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(Activity);

				if (queryResult == ConnectionResult.Success)
				{
					// Geocoding is skipped when the area already has an id, came from stops, or no
					// address was typed; the map editor then opens with the current points.
					if (Area.IdArea > 0 || AreaEddited || (string.IsNullOrWhiteSpace(EditCity.Text) && string.IsNullOrWhiteSpace(EditPostal.Text) && string.IsNullOrWhiteSpace(EditStreet.Text)))
					{
						m.ReplaceFragment(new FragmentAreaEdit(Area));
						return;
					}
					GetGeocode();
					
				}
				else
				{
					GoogleApiAvailability.Instance.GetErrorDialog(Activity, queryResult, 0).Show();
				}
			};
			
			// Set on every SetContent so the shared static flag reflects this instance.
			AreaEddited = AreaFromStops;

			// With the parameterless constructor Area is null here; a default two-point area of
			// type 3 is made and the fields stay empty.
			if (Area == null)
			{
				Area = new Area();
				Area.IdAreaType = 3;
				Area.Points.Add(new AreaPointObj(1, 19.155901, 52.184321));
				Area.Points.Add(new AreaPointObj(2, 23.198869, 52.184321));
				return;
			}

			EditName.Text = Area.Name;
			var address = Area.ParseAddress();
			if (address != null)
			{
				EditStreet.Text = address[0];
				EditPostal.Text = address[1];
				EditCity.Text = address[2].Trim();
			}
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
		{
			View fragmentLayout = inflater.Inflate(Resource.Layout.fragment_area_info, container, false);
			SetContent(fragmentLayout);
			return fragmentLayout;
		}

		public enum ActionType
		{
			AddArea,
			ModArea,
			DelArea
		}
	}

}
