using Android.Widget;

namespace MyCar.Droid
{
    public partial class FragmentVehiclesList
    {
        /// <summary>
        /// Like the other lists: a fling towards the top restores the bars, a fling down gives the
        /// list the full screen. Direction is judged against the first visible row recorded at the
        /// previous scroll-state change.
        /// </summary>
        void VehiclesListView_ScrollStateChanged(object sender, AbsListView.ScrollStateChangedEventArgs e)
        {
            if (e.ScrollState == ScrollState.Fling)
            {
                if (LastVisiblePosition > VehiclesListView.FirstVisiblePosition)
                {
                    (Activity as MainActivity).Minimalize();
                }
                else if (VehiclesListView.FirstVisiblePosition > LastVisiblePosition)
                {
                    (Activity as MainActivity).Fullscreen();
                }
            }
            LastVisiblePosition = VehiclesListView.FirstVisiblePosition;
        }
    }
}
