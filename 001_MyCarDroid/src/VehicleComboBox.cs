/*
 * Hosts an Android spinner that lists vehicles through a private adapter and remembers the user's
 * pick in the default shared preferences under "vehicle". The spinner has no adapter until
 * Initialize runs; that method sorts the list and builds the adapter, and its overload first reads
 * the stored id so the last choice is preselected. Item selection is copied into the adapter's
 * SelectedIndex and CurrentVehicle before VehicleSelected is raised. SetActiveCars updates the
 * archived flags, re-sorts and reselects the same vehicle.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Preferences;
using Android.Util;
using Android.Views;
using Android.Widget;
using DataObjects;
using MyCar.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using TTools.Log;

namespace MyCar.Droid
{
    public class VehicleComboBox : Spinner
    {
        VehicleListAdapter ListAdapter = null;

        /// <summary>
        /// Raised after every item selection the handler in Init does not skip, once the adapter's
        /// current vehicle has been updated.
        /// </summary>
        public EventHandler<EventArgs> VehicleSelected;

        public bool HaveAnyVehicle
        {
            get
            {
                return ListAdapter != null;
            }
        }

        public bool Initialized
        {
            get
            {
                return ListAdapter != null;
            }
        }

        /// <summary>
        /// Null before Initialize; afterwards it is the adapter's CurrentVehicle.
        /// </summary>
        public Vehicle SelectedVehicle
        {
            get
            {
                if (ListAdapter is null)
                    return null;

                return ListAdapter.CurrentVehicle;
            }
        }
        /// <summary>
        /// When false, the next ItemSelected event is skipped and the flag is set back to true.
        /// </summary>
        bool UserSelection = true;

        public VehicleComboBox(Context ctx) : base(ctx)
        {
            Init();
        }

        public VehicleComboBox(Context ctx, IAttributeSet attrs) : base(ctx, attrs)
        {
            Init();
        }

        public VehicleComboBox(Context ctx, IAttributeSet attrs, int defStyle) : base(ctx, attrs, defStyle)
        {
            Init();
        }

        private void Init()
        {
            ItemSelected += (sender, e) =>
            {
                // Consumes exactly one selection event, so that event changes neither the adapter
                // nor the preferences and does not raise VehicleSelected.
                if (!UserSelection)
                {
                    UserSelection = true;
                    return;
                }

                if (ListAdapter != null)
                {
                    ListAdapter.SetSelection(e.Position);

                    // Only positive ids are stored, so the -3 placeholder from Initialize is never
                    // written to preferences.
                    if(ListAdapter.CurrentVehicle.IdMeasureObject > 0)
                        PreferenceManager.GetDefaultSharedPreferences(Context).Edit().PutInt("vehicle", ListAdapter.CurrentVehicle.IdMeasureObject).Commit();
                }

                if (VehicleSelected != null)
                    VehicleSelected(this, new EventArgs());
            };
        }


        /// <summary>
        /// Searches the full Vehicles list, not the filtered one, and returns a new empty Vehicle
        /// instead of null when no id matches.
        /// </summary>
        public Vehicle GetVehicle(int idVehicle)
        {
           foreach(var vehicle in ListAdapter.Vehicles)
            {
                if (vehicle.IdMeasureObject == idVehicle)
                    return vehicle;
            }

            return new Vehicle();
        }


        /// <summary>
        /// Mutates the caller's list: it may append a placeholder and it sorts the list in place.
        /// </summary>
        public void Initialize(List<Vehicle> vehicles, int idVehicle)
        {
            // The adapter constructor reads FilteredVehicles[SelectedIndex], so it needs at least
            // one item. With an empty list, a placeholder with id -3 is added instead.
            if (vehicles.Count == 0)
            {
                vehicles.Add(new Vehicle { UniqName = "Brak pojazdów", IdMeasureObject = -3 });
                // In this branch the spinner's Adapter and ListAdapter are two separate instances,
                // and no SetSelection call follows.
                Adapter = new VehicleListAdapter(Context, vehicles, idVehicle);
                ListAdapter = new VehicleListAdapter(Context, vehicles, idVehicle);
                return;
            }

            vehicles.Sort(new VehicleComparer());

            ListAdapter = new VehicleListAdapter(Context, vehicles, idVehicle);
            Adapter = ListAdapter;
            // Moves the spinner to the preselected row. If idVehicle matched nothing,
            // SelectedIndex stays 0 and the first sorted vehicle is shown.
            this.SetSelection(ListAdapter.SelectedIndex);

        }

        public void Initialize(List<Vehicle> vehicles, List<int> activeCars = null)
        {
            // Falls back to -1 when no vehicle has been saved yet. No id matches -1, so the first
            // vehicle is selected.
            int idVehicle = PreferenceManager.GetDefaultSharedPreferences(Context).GetInt("vehicle", -1);

            Initialize(vehicles, idVehicle);
        }




        public void SetActiveCars(List<int> activeCars)
        {
            try
            {
                // The new list takes effect in NotifyDataSetChanged, which recomputes Archived for
                // every vehicle. The spinner is then moved to the selected vehicle's new index.
                ListAdapter.ActiveCars = activeCars;
                ListAdapter.NotifyDataSetChanged();
                this.SetSelection(ListAdapter.SelectedIndex);
            }
            catch (Exception ex)
            {
                // The message includes SelectedIndex so a failed reselection can be traced in the
                // logs.
                Logs.Log(Logs.LogLevel.Error, ex, $"SetActiveCars(), SelectedIndex={ListAdapter.SelectedIndex}");
            }
        }

        /// <summary>
        /// Serves rows from FilteredVehicles rather than from ArrayAdapter's own item storage.
        /// Count and both view methods read FilteredVehicles.
        /// </summary>
        private class VehicleListAdapter : ArrayAdapter<Vehicle>
        {
            Context Ctx;

            public List<int> ActiveCars;
            public Vehicle CurrentVehicle;
            public int SelectedIndex;
            public List<Vehicle> FilteredVehicles = new List<Vehicle>();
            public List<Vehicle> Vehicles = new List<Vehicle>();

            public override int Count
            {
                get
                {
                    return FilteredVehicles.Count;
                }
            }

            /// <summary>
            /// The base adapter is created with no items, so the Count override is the only source
            /// of the row count.
            /// </summary>
            public VehicleListAdapter(Context ctx, List<Vehicle> vehicles, int idVehicle, List<int> activeCars = null) : base(ctx, Resource.Id.SimpleTextView)
            {
                Ctx = ctx;

                Vehicles = vehicles;
                ActiveCars = activeCars;
                vehicles.Sort(new VehicleComparer());
                // Copies every vehicle into FilteredVehicles. If several vehicles share idVehicle,
                // the last match becomes SelectedIndex.
                for (int i = 0; i < Vehicles.Count; i++)
                {
                    FilteredVehicles.Add(Vehicles[i]);
                    if (Vehicles[i].IdMeasureObject == idVehicle)
                    {
                        SelectedIndex = i;
                    }
                }

                CurrentVehicle = FilteredVehicles[SelectedIndex];

            }

            public override View GetDropDownView(int position, View convertView, ViewGroup parent)
            {

                ViewHolder holder;
                if (convertView == null)
                {
                    LayoutInflater inflater = (LayoutInflater)Ctx.GetSystemService(Context.LayoutInflaterService);
                    convertView = inflater.Inflate(Resource.Layout.VehicleListItem_Drop, parent, false);
                    convertView.SetBackgroundColor(Color.White);
                    holder = new ViewHolder();
                    holder.VehicleName = convertView.FindViewById<TextView>(Resource.Id.SimpleTextView); //Etiquetas de cada vista
                    holder.RegNum = convertView.FindViewById<TextView>(Resource.Id.List_Item_RegistrationNumber);

                    convertView.Tag = holder;
                }
                else
                {
                    holder = (ViewHolder)convertView.Tag;
                }

                Vehicle vehicle = FilteredVehicles[position];
                // Puts the registration number first when the name does not already contain it.
                // For example, "Van" with "AB123" becomes "AB123 Van", while "AB123 Van" is left
                // unchanged.
                holder.VehicleName.Text = (!vehicle.UniqName.Contains(vehicle.RegistrationNr) ? vehicle.RegistrationNr + " " : "") + vehicle.UniqName;
                holder.RegNum.Text = vehicle.RegistrationNr;

                holder.VehicleName.SetTextColor(vehicle.Archived ? Color.LightGray : Color.Black);

                // Recycled views may carry the selector background from another row, so every row
                // sets its background explicitly.
                if (SelectedIndex == position)
                {
                    convertView.SetBackgroundResource(Resource.Drawable.cell_selector); ;
                }
                else
                {
                    convertView.SetBackgroundColor(Color.White);
                }

                return convertView;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {

                ViewHolder holder;
                if (convertView == null)
                {
                    LayoutInflater inflater = (LayoutInflater)Ctx.GetSystemService(Context.LayoutInflaterService);
                    convertView = inflater.Inflate(Resource.Layout.VehicleListItem_Simple, parent, false);
                    holder = new ViewHolder();
                    holder.VehicleName = convertView.FindViewById<TextView>(Resource.Id.SimpleTextView); //Etiquetas de cada vista
                    convertView.Tag = holder;
                }
                else
                {
                    holder = (ViewHolder)convertView.Tag;
                }

                Vehicle vehicle = FilteredVehicles[position];
                holder.VehicleName.Text = (!vehicle.UniqName.Contains(vehicle.RegistrationNr)?vehicle.RegistrationNr + " ":"") + vehicle.UniqName;
                holder.VehicleName.SetTextColor(vehicle.Archived?Color.LightGray:Color.Black);

                return convertView;
            }

            /// <summary>
            /// Holds the selected vehicle before re-sorting so the selection still points at the
            /// same vehicle afterwards.
            /// </summary>
            public override void NotifyDataSetChanged()
            {
                try
                {
                    var vehicle = FilteredVehicles[SelectedIndex];

                    // A null ActiveCars list leaves every vehicle unarchived. Otherwise, any
                    // vehicle whose id is not in the list is archived. FilteredVehicles holds the
                    // same objects, so its rows see these flags.
                    foreach (var v in Vehicles)
                        v.Archived = ActiveCars != null && !ActiveCars.Contains(v.IdMeasureObject);

                    FilteredVehicles.Sort(new VehicleComparer());
                    base.NotifyDataSetChanged();
                    // Restores the selection by the vehicle object itself, not by its old index.
                    // Any failure in this block is caught and logged.
                    SetSelection(FilteredVehicles.IndexOf(vehicle));
                }
                catch (Exception ex)
                {
                    Logs.Log(Logs.LogLevel.Error, ex, "base.NotifyDataSetChanged()");
                }
            }

            /// <summary>
            /// The position is not range-checked. Callers pass the spinner's item position or an
            /// index taken from FilteredVehicles.
            /// </summary>
            public void SetSelection(int position)
            {
                CurrentVehicle = FilteredVehicles[position];
                SelectedIndex = position;
            }

            /// <summary>
            /// Derives from Java.Lang.Object so it can be stored in View.Tag and reused when a row
            /// view is recycled.
            /// </summary>
            private class ViewHolder : Java.Lang.Object
            {
                public TextView VehicleName { get; set; }

                /// <summary>
                /// Only set in drop-down rows. Views from GetView leave it null.
                /// </summary>
                public TextView RegNum { get; set; }
            }
        }
    }
}
