using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Widget;
using AppsLibrary.Cache;
using DataObjects;
using MyCar.Shared;

namespace MyCar.Droid
{
    /// <summary>
    /// Vehicle selector of the map: "Wszystkie pojazdy" (id -2) and then the vehicles by name.
    /// ItemSelected is raised once by Initialize and then on every change of the selection.
    /// </summary>
    public class CurrentPositionSearchBar : Spinner
    {
        /// <summary>
        /// Id of the entry that stands for all vehicles.
        /// </summary>
        public const int AllVehiclesId = -2;

        List<Vehicle> Vehicles = new List<Vehicle>();

        public new event EventHandler ItemSelected;

        public Vehicle SelectedVehicle { get; private set; }

        public CurrentPositionSearchBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            init();
        }

        private void init()
        {
            // The spinner's own event also comes when the selection is set in code; only a change
            // of the vehicle is passed on.
            base.ItemSelected += (sender, e) =>
            {
                if (e.Position < 0 || e.Position >= Vehicles.Count || Vehicles[e.Position] == SelectedVehicle)
                    return;
                SelectedVehicle = Vehicles[e.Position];
                ItemSelected?.Invoke(this, EventArgs.Empty);
            };
        }

        /// <summary>
        /// Fills the list from the cache and selects the vehicle with the given id, or all
        /// vehicles when there is none.
        /// </summary>
        public void Initialize(int idVehicle)
        {
            var vehicles = CacheMgr.GetVehicles().Vehicles.ToList();
            vehicles.Sort(new VehicleComparer());
            Vehicles = new List<Vehicle> { new Vehicle { IdMeasureObject = AllVehiclesId, UniqName = "Wszystkie pojazdy", RegistrationNr = "" } };
            Vehicles.AddRange(vehicles);

            Adapter = new ArrayAdapter<string>(Context, Android.Resource.Layout.SimpleSpinnerDropDownItem, Vehicles.Select(v => v.UniqName).ToList());
            int position = Math.Max(0, Vehicles.FindIndex(v => v.IdMeasureObject == idVehicle));
            SelectedVehicle = Vehicles[position];
            SetSelection(position);
            ItemSelected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The listed vehicle with this id; an unknown id gives the cache's vehicle, or an empty one.
        /// </summary>
        public Vehicle GetVehicle(int idVehicle)
        {
            return Vehicles.FirstOrDefault(v => v.IdMeasureObject == idVehicle) ?? CacheMgr.GetVehicle(idVehicle) ?? new Vehicle { UniqName = "", RegistrationNr = "" };
        }
    }
}
