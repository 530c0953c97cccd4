/*
 * Shows the static help layout. A previously inflated view is reused only when it still has a
 * parent, and it is detached from that parent first. In every other case a new view is inflated
 * and replaces the stored one.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using DataObjects;

namespace MyCar.Droid
{
    public class FragmentHelp : BaseFragment
    {
        ScrollView Scroll;
        ViewGroup fragment;
        Person Owner;
        public override string Name { get; set; } = "Pomoc";

        public FragmentHelp() { }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (fragment != null)
            {
                if (fragment.Parent != null)
                {
                    ((ViewGroup)fragment.Parent).RemoveView(fragment);
                    return fragment;
                }
            }
            fragment = (ViewGroup)inflater.Inflate(Resource.Layout.fragment_help, container, false);
            return fragment;
        }
    }
}
