/*
 * Describes one report table column: its id, header text, pixel width, visibility, a type code and
 * an editable flag. Each public typed constructor first chains to the private one, which sets id,
 * header and width (the caller's width or the shared default). It then stores the report column
 * enum as TypeId and, for certain column types, replaces the width with a fixed value. Only the
 * VAT report constructor sets the editable flag.
 */
using System;
using Autolog.Requests;

namespace MyCar.Droid
{
    public class Column
    {
        public int ColumnID;
        public string HeaderTitle;
        public int ColumnPixelWidth;
        /// <summary>
        /// No constructor assigns this, so it starts false until set from outside.
        /// </summary>
        public bool Visible;
        /// <summary>
        /// Integer value of whichever report column enum was passed in; values from the three enums
        /// share this one field, so the number alone does not tell which report it came from.
        /// </summary>
        public int TypeId;
        /// <summary>
        /// Stays false unless the VAT report constructor set it.
        /// </summary>
        public bool Edditable;

        public Column()
        {

        }
        /// <summary>
        /// Shared base of the typed constructors: a null columnPixelWidth falls back to
        /// DefaultColumnPixelWidth (85 dp through dpToPx).
        /// </summary>
        Column(int colID, String headerTitle, int? columnPixelWidth = null)
        {
            ColumnID = colID;
            ColumnPixelWidth = columnPixelWidth ?? DefaultColumnPixelWidth;
            HeaderTitle = headerTitle;
        }

        public Column(int colID, String headerTitle, RouteReportConfig.Columns type, int? columnPixelWidth = null) : this(colID, headerTitle, columnPixelWidth)
        {
            TypeId = (int)type;
            // The fixed width overrides any columnPixelWidth the caller passed: a FromDate column
            // built with 200 still ends at dpToPx(150), while other types keep the caller's or
            // default width.
            switch (type)
            {
                case RouteReportConfig.Columns.FromDate:
                case RouteReportConfig.Columns.ToDate:
                case RouteReportConfig.Columns.TotalWorkTime:
                    ColumnPixelWidth = DisplayDimens.dpToPx(150);
                    break;
            }
        }
        public Column(int colID, String headerTitle, RoutesPersonReportCfg.Columns type, int? columnPixelWidth = null) : this(colID, headerTitle, columnPixelWidth)
        {
            TypeId = (int)type;
            switch (type)
            {
                case RoutesPersonReportCfg.Columns.PersonName:
                case RoutesPersonReportCfg.Columns.FromDate:
                case RoutesPersonReportCfg.Columns.ToDate:
                case RoutesPersonReportCfg.Columns.TotalWorkTime:
                    ColumnPixelWidth = DisplayDimens.dpToPx(150);
                    break;
            }
        }
        public Column(int colID, String headerTitle, VatReportConfig.Columns type,  int? columnPixelWidth = null) : this(colID, headerTitle, columnPixelWidth) 
        {
            TypeId = (int)type;
            // VAT columns start editable; the four Giving* cases below that clear the flag are the
            // read-only ones.
            Edditable = true;
            switch (type)
            {
                case VatReportConfig.Columns.LocationNumber:
                    ColumnPixelWidth = DisplayDimens.dpToPx(70);
                    break;
                case VatReportConfig.Columns.PickerStopTime:
                case VatReportConfig.Columns.GivingStopTime:
                    ColumnPixelWidth = DisplayDimens.dpToPx(130);
                    break;
                case VatReportConfig.Columns.GivingArrTime:
                case VatReportConfig.Columns.PickerArrTime:
                    ColumnPixelWidth = DisplayDimens.dpToPx(100);
                    break;
                case VatReportConfig.Columns.GivingPositionInRoute:
                    ColumnPixelWidth = DisplayDimens.dpToPx(30);
                    Edditable = false;
                    break;
                case VatReportConfig.Columns.GivingSNumber:
                    ColumnPixelWidth = DisplayDimens.dpToPx(80);
                    Edditable = false;
                    break;
                case VatReportConfig.Columns.GivingTypeCode:
                    ColumnPixelWidth = DisplayDimens.dpToPx(70);
                    Edditable = false;
                    break;
                case VatReportConfig.Columns.GivingLocationCode:
                    ColumnPixelWidth = DisplayDimens.dpToPx(60);
                    Edditable = false;
                    break;

            }
        }
        /// <summary>
        /// Static initializer, so the default is computed once, before any constructor can read it.
        /// </summary>
        static int DefaultColumnPixelWidth = DisplayDimens.dpToPx(85);
    }
}
