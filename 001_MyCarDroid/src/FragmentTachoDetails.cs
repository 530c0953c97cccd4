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
            var scroll = new ScrollView(Activity);
            var layout = new LinearLayout(Activity) { Orientation = Orientation.Vertical };
            scroll.AddView(layout);

            var header = new HeaderView(Activity);
            header.Title = ViewModel.VehicleName;
            layout.AddView(header);

            layout.AddView(new TextView(Activity) { Text = $"{ViewModel.Address}\n{ViewModel.CurrentStateTime}" });

            AddSlot(layout, "Karta kierowcy 1", ViewModel.Slot1Model);
            AddSlot(layout, "Karta kierowcy 2", ViewModel.Slot2Model);
            return scroll;
        }

        void AddSlot(LinearLayout layout, string title, TachoSlotViewModel slot)
        {
            if (slot.IsEmpty)
                return;
            layout.AddView(new TextView(Activity) { Text = title, TextSize = 18 });
            layout.AddView(new TachoStatsView(Activity, slot, ViewModel.IdVehicle));
        }
    }
}
