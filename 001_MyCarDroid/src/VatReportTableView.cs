/*
 * Specializes the report table for VAT records, with an adapter that builds cells for RepVatRecord
 * rows. The adapter appends a trailing Edytuj column and renders it as edit and delete icons. Taps
 * on these icons go through the table's CallCellClick, and listeners tell them apart by
 * ColumnIndex 1 and 2. Row text comes from the VAT report configuration, and the row index equal
 * to RowsCount produces the summary values instead.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using AlfaUtils;
using DataObjects;
using System.Collections.Generic;

namespace MyCar.Droid {
    public class VatReportTableView : ReportTableView<RepVatRecord> {
        public VatReportTableView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
        public VatReportTableView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public VatReportTableView(Context context) : base(context) { }

        public class VatReportAdapter : ReportTableViewAdapter<RepVatRecord> {
            List<Galtavan.Requests.VatReportConfig.Columns> VatColumns;
            /// <summary>
            /// The extra column is added to the base adapter's Columns after base construction. It
            /// is not editable, and its width is already converted to pixels.
            /// </summary>
            public VatReportAdapter(Context ctx, List<RepVatRecord> dataSource, List<Column> columns, RepVatRecord summaryRow, List<Galtavan.Requests.VatReportConfig.Columns> vatColumns) : base(ctx, dataSource, columns, summaryRow) {
                VatColumns = vatColumns;
                Columns.Add( new Column() { HeaderTitle = "Edytuj", ColumnPixelWidth = AlfaUtils.DisplayDimens.dpToPx(70), Visible = true , Edditable = false});
            }

            public override Android.Views.View GetCell(ReportTableView<RepVatRecord> reportTable, int columnIndex, int rowIndex, string content, int rowHeight = 35) {
                // Only the last column, the appended Edytuj column, is built here; all other
                // columns fall through to the base cell builder.
                if (columnIndex == ColumnsCount - 1) {
                    var root = new LinearLayout(Context);
                    root.SetBackgroundResource(IsListed(rowIndex) ? Resource.Color.odd_row : Resource.Color.even_row);
                    TableRow.LayoutParams layoutParams = new TableRow.LayoutParams();
                    layoutParams.Width = Columns[columnIndex].ColumnPixelWidth;
                    // rowHeight arrives in dp, because the table passes its RowHeight unconverted,
                    // so it is converted here.
                    layoutParams.Height = DisplayDimens.dpToPx(rowHeight);
                    layoutParams.LeftMargin = 1;
                    layoutParams.BottomMargin = 1;
                    root.LayoutParameters = layoutParams;
                    root.Orientation = Android.Widget.Orientation.Horizontal;
                    root.Id = columnIndex;


                    var editBtn = new ImageView(Context);

                    editBtn.SetImageResource(Resource.Drawable.ic_action_edit);
                    // A zero width with weight 1 on both icons splits the cell evenly between edit
                    // and delete.
                    LinearLayout.LayoutParams editLp = new LinearLayout.LayoutParams(0, -1);
                    editLp.Weight = 1;
                    editBtn.LayoutParameters = editLp;
                    // ColumnIndex 1 marks the edit action; this args object is built once and
                    // reused on every tap.
                    var args = new ReportTableView<RepVatRecord>.CellEventArgs { ColumnIndex = 1, RowIndex = rowIndex, AdditionalCell = true };
                    
                    editBtn.Click += delegate (object s, System.EventArgs e)
                    {
                        reportTable.CallCellClick(s, args);
                    };
                    var delBtn = new ImageView(Context);
                    delBtn.SetImageResource(Resource.Drawable.ic_delete);

                    LinearLayout.LayoutParams delLp = new LinearLayout.LayoutParams(0, -1);
                    delLp.Weight = 1;
                    delBtn.LayoutParameters = delLp;
                    // Delete is wired only for listed rows; other rows get a greyed icon with no
                    // click handler.
                    if (IsListed(rowIndex))
                    {
                        delBtn.ClearColorFilter();
                        var argsDel = new ReportTableView<RepVatRecord>.CellEventArgs { ColumnIndex = 2, RowIndex = rowIndex, AdditionalCell = true };
                        delBtn.Click += delegate (object s, System.EventArgs e)
                        {
                            reportTable.CallCellClick(s, argsDel);
                        };
                    }
                    else
                        delBtn.SetColorFilter(Context.Resources.GetColor(Resource.Color.secondary_text));
                    root.AddView(editBtn);
                    root.AddView(delBtn);

                    return root;
                 }
               
                return base.GetCell(reportTable, columnIndex, rowIndex, content, rowHeight);
            }

            /// <summary>
            /// The index equal to RowsCount stands for the summary row. Data rows pass a one-based
            /// row number and the worker looked up from the cache by IdWorker.
            /// </summary>
            public override List<string> GetStringRow(RepVatRecord source, int rowindex) {
                if (rowindex == RowsCount)
                    return Galtavan.Requests.VatReportConfig.GetSummaryVaues(VatColumns, SummaryRow);
                return Galtavan.Requests.VatReportConfig.GetColumnsVaues(VatColumns, source, AppsLibrary.Cache.CacheMgr.GetPerson(source.IdWorker, -1), rowindex + 1);
            }

            /// <summary>
            /// A record is listed when its IdEventDesc is positive. This chooses the row background
            /// and decides whether delete is enabled.
            /// </summary>
            public override bool IsListed(int rowIndex) {
                return this[rowIndex].IdEventDesc > 0;
            }
        }

    }
}
