/*
 * An internal class whose only member is an empty constructor, so it holds no state or behaviour.
 */
using Android.Content;
using Android.Util;
using Android.Views;

namespace MyCar.Droid.CustomViews
{
internal class CircleProgress{
    public CircleProgress(){

    }
}
}
