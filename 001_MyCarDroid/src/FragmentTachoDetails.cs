using Android.OS;
using Android.Views;
using Android.Widget;
using MyCar.ViewModels;

namespace MyCar.Droid
{
    /// <summary>
    /// Tachograph details of one vehicle: its name and state, then a TachoStatsView for each
    /// occupied card slot. The views follow the slot models, which the list keeps updating.
    /// </summary>
    public class FragmentTachoDetails : BaseFragment
    {
        TachoViewModel ViewModel;

        public override string Name { get; set; } = "Tachograf";

        public FragmentTachoDetails() { }

        public FragmentTachoDetails(TachoViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var fragment = inflater.Inflate(Resource.Layout.fragment_tacho_details, container, false);
            fragment.FindViewById<HeaderView>(Resource.Id.Header).Title = ViewModel.VehicleName;
            fragment.FindViewById<TextView>(Resource.Id.lblTachoState).Text = $"{ViewModel.Address}\n{ViewModel.CurrentStateTime}";
            AddSlot(fragment.FindViewById<LinearLayout>(Resource.Id.layoutSlot1), ViewModel.Slot1Model);
            AddSlot(fragment.FindViewById<LinearLayout>(Resource.Id.layoutSlot2), ViewModel.Slot2Model);
            return fragment;
        }

        // An empty slot hides its part of the layout; an occupied one gets the slot's statistics under its title.
        void AddSlot(LinearLayout layout, TachoSlotViewModel slot)
        {
            if (slot.IsEmpty)
                layout.Visibility = ViewStates.Gone;
            else
                layout.AddView(new TachoStatsView(Activity, slot, ViewModel.IdVehicle));
        }
    }
}
