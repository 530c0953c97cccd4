/*
 * Empty placeholder class with only a parameterless constructor.
 */
using AlfaUtils;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Autolog.Requests;

namespace MyCar.Droid
{
    public class Table
    {
        public Table()
        {
        }
    }
}
