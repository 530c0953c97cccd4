/*
 * Displays a scrollable report as two aligned Android tables: a header row in one TableLayout, and
 * data rows plus an optional bold summary row in another, all inside this horizontal scroller.
 * Content comes either from a ReportTableViewAdapter<T> through the Adapter setter, or from plain
 * string lists through PopulateTable. PopulateTable also resets ColumnOrder, the list that maps
 * each display position to an index in Columns. When reordering is allowed, tapping a header opens
 * a popup whose buttons swap views and ColumnOrder entries, or open a checklist that hides and
 * shows columns by collapsing the same index in both tables. Taps on editable cells and on edit
 * cells are reported through CellClick.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;

namespace MyCar.Droid
{

    public class ReportTableView<T> : HorizontalScrollView
    {
        /// <summary>
        /// Maps each display position to an index in Columns. It starts as the identity in
        /// PopulateTable, and entries are swapped as columns move, so Columns[ColumnOrder[i]] is
        /// the column shown at position i.
        /// </summary>
        private List<int> ColumnOrder;

        /// <summary>
        /// Column definitions in the order passed to PopulateTable. Their Visible flags are kept in
        /// step with which display positions are collapsed.
        /// </summary>
        private List<Column> Columns;

        /// <summary>
        /// Menu popup opened from a header tap, kept in a field so that its button handlers can
        /// dismiss it.
        /// </summary>
        private PopupWindow headerPopup;

        /// <summary>
        /// The single row of header views inside HeadersTable. A header's child index here is the
        /// display position that the header popup acts on.
        /// </summary>
        private TableRow Headers;

        private TableLayout HeadersTable;

        /// <summary>
        /// Checklist adapter built in PopulateTable and again each time the column list opens. Its
        /// visible-column count gates the remove-column button.
        /// </summary>
        private RouteListAdapter mAdapter;

        private PopupWindow PopupColumnList;

        private LockableScrollView Scroll;

        /// <summary>
        /// Body table holding one TableRow per data row, followed by the summary row when one is
        /// added.
        /// </summary>
        private TableLayout Table;

        private ReportTableViewAdapter<T> TableAdapter;

        /// <summary>
        /// Enables the header popup. In PopulateTable it also enables the initial collapsing of
        /// columns whose Visible is false.
        /// </summary>
        public bool AllowReordering;

        public bool IsScrolling;

        /// <summary>
        /// Raised for taps on editable cells and on trailing edit or action cells. Listeners tell
        /// the two apart by AdditionalCell and find the cell through RowIndex and ColumnIndex.
        /// </summary>
        public event EventHandler<CellEventArgs> CellClick;

        public ReportTableViewAdapter<T> Adapter
        {
            get => this.TableAdapter;
            // Rebuilds both tables from the adapter: one header cell per column, one row per
            // record with click handlers on editable cells, then the adapter's summary row. This
            // path leaves Columns and ColumnOrder as they were.
            set
            {
                this.TableAdapter = value;
                this.Table.RemoveAllViews();
                this.Headers.RemoveAllViews();
                for (int i = 0; i < this.TableAdapter.ColumnsCount; i++)
                    this.Headers.AddView(this.TableAdapter.GetHeaderCell(i, this.RowHeight));
                for (int j = 0; j < this.TableAdapter.RowsCount; j++)
                {
                    TableRow row = this.TableAdapter.GetRow(this, j, this.RowHeight);
                    // Children are matched to TableAdapter.Columns by position k, so this relies
                    // on the row's cells being in the same order as the adapter's columns.
                    for (int k = 0; k < row.ChildCount; k++)
                    {
                        if (this.TableAdapter.Columns[k].Edditable)
                        {
                            View cell = row.GetChildAt(k);
                            cell.Click += delegate (object sender, EventArgs args)
                            {
                                if (this.CellClick != null)
                                {
                                    // Indices come from the view Ids the adapter assigns. A cell
                                    // whose Id equals the last child index is flagged as
                                    // AdditionalCell; for example, with 5 cells, the cell with Id
                                    // 4.
                                    this.CellClick(sender, new CellEventArgs { ColumnIndex = cell.Id, RowIndex = row.Id, ColumnName = this.TableAdapter.Columns[cell.Id].HeaderTitle, AdditionalCell = cell.Id == row.ChildCount - 1 });
                                }
                            };
                        }
                    }
                    this.Table.AddView(row);
                }
                // The summary row is appended after all data rows, so data rows keep child
                // positions 0 to RowsCount-1, which UpdateRow uses as its index.
                this.Table.AddView(this.TableAdapter.GetSummaryRow(this.RowHeight));
            }
        }

        private Android.Graphics.Color HeadersColor = Android.Graphics.Color.Rgb(96, 205, 181);

        /// <summary>
        /// Checked by ShowColumnListPopupWindow before it opens the checklist; starts true.
        /// </summary>
        private bool IsContentReady = true;

        /// <summary>
        /// Row height in dp. It is converted with DpToPx wherever this class needs pixels, but
        /// passed unconverted to the adapter.
        /// </summary>
        private int RowHeight = 35;

        /// <summary>
        /// When true, PopulateTable rows get a trailing edit icon and the summary row gets a
        /// matching blank cell.
        /// </summary>
        public bool AddEditCell = true;

        /// <summary>
        /// Each constructor runs Init, which uses RowHeight; field initializers have already run by
        /// then, so it is 35.
        /// </summary>
        public ReportTableView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Init();
        }

        public ReportTableView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public ReportTableView(Context context) : base(context)
        {
            Init();
        }

        /// <summary>
        /// Adds one body cell. index is the display position and also selects the Column for
        /// editability; it equals the column index while ColumnOrder is still the identity set by
        /// PopulateTable. Editable cells change background and report the position and column title
        /// through CellClick.
        /// </summary>
        private void AddCell(TableRow row, string content, int width, int height, int index, bool listed)
        {
            var cell = GetCellView(row, content, width, height, index, listed);
            if (Columns[index].Edditable)
            {
                cell.SetBackgroundResource(listed ? Resource.Color.odd_row : Resource.Drawable.cell_shape);
                cell.Click += delegate (object sender, EventArgs e)
                {
                    if (CellClick != null)
                        CellClick(cell, new CellEventArgs { ColumnIndex = index, RowIndex = row.Id, ColumnName = Columns[index].HeaderTitle });

                };
            }
            row.AddView(cell);
        }

        /// <summary>
        /// Styles a header cell as white, ellipsized text on the header colour. The popup looks up
        /// the tapped view's index in Headers when it opens, so after columns move it still reports
        /// the header's present position.
        /// </summary>
        private void AddHeaderCell(TableRow row, string content, int width, int height, int index)
        {
            TextView textView = GetCellView(row, content, width, height, index, false);
            textView.TextSize = 14;
            textView.Gravity = GravityFlags.Center;
            textView.Ellipsize = TextUtils.TruncateAt.End;
            textView.SetBackgroundResource(Resource.Color.header_background);
            textView.SetTextColor(Android.Graphics.Color.White);
            textView.SetPadding(0, 1, 0, 0);
            if (AllowReordering)
            {
                textView.Click += delegate (object sender, EventArgs e)
                {
                    
                        ShowHeaderPopupWindow(sender as Android.Views.View, Headers);
                };
            }
            row.AddView(textView);
        }

        /// <summary>
        /// Appends the edit icon cell. Height -1 is MATCH_PARENT, so it fills the row, and the 1 px
        /// margins match the text cells. Its click sets only RowIndex and AdditionalCell, leaving
        /// ColumnIndex at 0.
        /// </summary>
        private void AddLastCell(TableRow row, int width, int height, bool listed)
        {
            ImageView image = new ImageView(base.Context);
            image.SetBackgroundResource(listed ? Resource.Color.odd_row : Resource.Color.even_row);
            image.SetImageResource(Resource.Drawable.ic_action_edit);
            TableRow.LayoutParams layoutParams = new TableRow.LayoutParams();
            layoutParams.Width = width;
            layoutParams.Height = -1;
            layoutParams.LeftMargin = 1;
            layoutParams.BottomMargin = 1;
            image.LayoutParameters = layoutParams;
            image.Click += delegate (object sender, EventArgs e)
            {
                if (CellClick != null)
                    CellClick(image, new CellEventArgs { AdditionalCell = true, RowIndex = row.Id });

            };
            row.AddView(image);
        }

        /// <summary>
        /// Appends a menu icon to the header row, sized the same way as AddLastCell.
        /// </summary>
        private void AddLastHeader(int width, int height)
        {
            TableRow.LayoutParams layoutParams = new TableRow.LayoutParams();
            layoutParams.Width = width;
            layoutParams.Height = -1;
            layoutParams.LeftMargin = 1;
            layoutParams.BottomMargin = 1;
            ImageView image = new ImageView(base.Context);
            image.LayoutParameters = layoutParams;
            image.SetBackgroundResource(Resource.Color.header_background);
            image.SetImageResource(Resource.Drawable.ic_menu);
            Headers.AddView(image);
        }

        /// <summary>
        /// Same styling and popup behaviour as AddHeaderCell, but the text is top-aligned and the
        /// cell always goes into Headers.
        /// </summary>
        private void AddLastHeaderCell(string content, int width, int height, int index)
        {
            TextView textView = GetCellView(Headers, content, width, height, index, false);
            textView.TextSize = 14;
            textView.Gravity = GravityFlags.Top;
            textView.Ellipsize = TextUtils.TruncateAt.End;
            textView.SetBackgroundResource(Resource.Color.header_background);
            textView.SetTextColor(Android.Graphics.Color.White);
            textView.SetPadding(0, 1, 0, 0);
            if (AllowReordering)
            {
                textView.Click += delegate (object sender, EventArgs e)
                {
                        ShowHeaderPopupWindow(sender as Android.Views.View, Headers);
                };
            }
            Headers.AddView(textView);
        }
        /// <summary>
        /// Builds one data row with WRAP_CONTENT (-2) sizing; its Id is the row index that
        /// CellClick reports as RowIndex. Position i shows values[ColumnOrder[i]] at that column's
        /// width, so values needs one entry per column, in Columns order.
        /// </summary>
        private void AddRow(TableLayout table, List<string> values, int index, bool listed = false)
        {
            TableRow row = new TableRow(base.Context)
            {
                LayoutParameters = new TableLayout.LayoutParams(-2, -2),
                BaselineAligned = false,
                Id = index
                
            };
            for (int i = 0; i < values.Count; i++)
            {
                this.AddCell(row, values[ColumnOrder[i]], this.DpToPx(this.Columns[ColumnOrder[i]].ColumnPixelWidth), this.DpToPx(this.RowHeight), i, listed);
            }
            row.Click += delegate (object sender, EventArgs e)
            {
            };
            if (AddEditCell)
            {
                AddLastCell(row, DpToPx(60), DpToPx(RowHeight), listed);
            }
            table.AddView(row);
        }

        /// <summary>
        /// Builds the bold totals row from values laid out like a data row. Every cell gets the
        /// given index as its Id. The blank trailing cell is 70 dp wide, the same width as the
        /// Edytuj header from SetHeaders.
        /// </summary>
        private void AddSummaryRow(TableLayout table, List<string> values, int index)
        {

            TableRow tableRow = new TableRow(base.Context)
            {
                LayoutParameters = new TableLayout.LayoutParams(-2, -2),
                BaselineAligned = false
            };
            for (int i = 0; i < values.Count; i++)
            {
                TextView cellView = this.GetCellView(tableRow, values[ColumnOrder[i]], this.DpToPx(this.Columns[ColumnOrder[i]].ColumnPixelWidth), this.DpToPx(this.RowHeight), index, false);
                cellView.SetTypeface(null, TypefaceStyle.Bold);
                tableRow.AddView(cellView);
            }
            if (AddEditCell)
                tableRow.AddView(this.GetCellView(tableRow, "", this.DpToPx(70), DpToPx(this.RowHeight), 0, false));
            table.AddView(tableRow);
        }

        /// <summary>
        /// Collapses or restores the same index in the body and header tables so they stay aligned;
        /// passing true hides the column.
        /// </summary>
        private void CollapseColumn(int index, bool visible)
        {
            Table.SetColumnCollapsed(index, visible);
            HeadersTable.SetColumnCollapsed(index, visible);
        }

        /// <summary>
        /// Converts dp to pixels, rounding to the nearest pixel. At density 1.5, 35 dp gives 52.5 +
        /// 0.5 = 53 px; at density 2, 35 dp gives 70.5, which truncates to 70.
        /// </summary>
        private int DpToPx(int dp)
        {
            return (int)((float)dp * this.Resources.DisplayMetrics.Density + 0.5f);
        }

        /// <summary>
        /// Creates a centered 12sp text cell of at most two lines. The layout adds 10 px to the
        /// given width and height, the 1 px left and bottom margins leave gaps between cells, and
        /// index becomes the view Id.
        /// </summary>
        private TextView GetCellView(TableRow row, string content, int width, int height, int index, bool listed)
        {
            TextView textView = new TextView(base.Context)
            {
                TextSize = 12

            };
            textView.SetBackgroundResource(listed ? Resource.Color.odd_row : Resource.Color.even_row);
            textView.Gravity = GravityFlags.Center;
            TableRow.LayoutParams layoutParams = new TableRow.LayoutParams();
            layoutParams.Width = width + 10;
            layoutParams.Height = height + 10;
            layoutParams.LeftMargin = 1;
            layoutParams.BottomMargin = 1;
            textView.LayoutParameters = layoutParams;
            textView.Text = content;
            textView.SetMaxLines(2);
            textView.Id = index;
            return textView;
        }

        /// <summary>
        /// Inflates the table layout into this view and looks up the body table, header table and
        /// vertical scroller, which every other method uses. The header row is created once here;
        /// later builds only clear and refill its children.
        /// </summary>
        private void Init()
        {

            View.Inflate(base.Context, Resource.Layout.ReportTableView, this);

            Table = FindViewById<TableLayout>(Resource.Id.Table);
            HeadersTable = FindViewById<TableLayout>(Resource.Id.HeaderTable);
            HeadersTable.LayoutParameters = new TableLayout.LayoutParams(DpToPx(RowHeight), -2);

            Headers = new TableRow(base.Context);
            Headers.LayoutParameters = new TableLayout.LayoutParams(DpToPx(RowHeight), -2);
            Headers.BaselineAligned = false;
            HeadersTable.AddView(Headers);
            Scroll = this.FindViewById<LockableScrollView>(Resource.Id.VScroll);
        }

        /// <summary>
        /// Swaps the column at columnIndex with the nearest visible column to its left, skipping
        /// collapsed ones. The swap happens in every body row (summary row included), in the header
        /// row and in ColumnOrder. Example: with position 1 collapsed, moving position 2 left swaps
        /// it with 0 and returns 0.
        /// </summary>
        private int MoveColumnToLeft(int columnIndex)
        {
            int num = -1;
            for (int i = columnIndex - 1; i >= 0; i--)
            {
                if (!this.Table.IsColumnCollapsed(i))
                {
                    num = i;
                    break;
                }
            }
            // With no visible column to the left, or with an index past the last Column (as for
            // the trailing Edytuj header), nothing moves and the position is returned unchanged.
            if (num < 0 || columnIndex >= this.Columns.Count)
            {
                return columnIndex;
            }
            for (int j = 0; j < this.Table.ChildCount; j++)
            {
                TableRow tableRow = (TableRow)this.Table.GetChildAt(j);
                View childAt = tableRow.GetChildAt(columnIndex);
                View childAt2 = tableRow.GetChildAt(num);
                // The left view is passed first, which is the order replaceView's index arithmetic
                // is traced for.
                this.replaceView(childAt2, childAt);
            }
            View childAt3 = this.Headers.GetChildAt(columnIndex);
            View childAt4 = this.Headers.GetChildAt(num);
            this.replaceView(childAt4, childAt3);
            this.ReorderColumn(columnIndex, num);
            return num;
        }

        /// <summary>
        /// Mirror of MoveColumnToLeft, returning the new position, or columnIndex when there is no
        /// visible column to the right. The search stops before Columns.Count, so the trailing edit
        /// column is never a swap target.
        /// </summary>
        private int MoveColumnToRight(int columnIndex)
        {
            int num = -1;
            for (int i = columnIndex + 1; i < this.Columns.Count; i++)
            {
                if (!this.Table.IsColumnCollapsed(i))
                {
                    num = i;
                    break;
                }
            }
            if (num < 0)
            {
                return columnIndex;
            }
            for (int j = 0; j < this.Table.ChildCount; j++)
            {
                TableRow tableRow = (TableRow)this.Table.GetChildAt(j);
                View childAt = tableRow.GetChildAt(columnIndex);
                View childAt2 = tableRow.GetChildAt(num);
                this.replaceView(childAt, childAt2);
            }
            View childAt3 = this.Headers.GetChildAt(columnIndex);
            View childAt4 = this.Headers.GetChildAt(num);
            this.replaceView(childAt3, childAt4);
            ReorderColumn(columnIndex, num);
            return num;
        }

        /// <summary>
        /// Swaps two ColumnOrder entries so the list still names the column shown at each position
        /// after its views are swapped. The checklist, remove-column and visibility code all read
        /// columns through it.
        /// </summary>
        private void ReorderColumn(int a,int b)
        {
           var temp = ColumnOrder[a];
           ColumnOrder[a] = ColumnOrder[b];
           ColumnOrder[b] = temp;
        }

        /// <summary>
        /// Swaps two positions in every body row only; unlike the move methods, it leaves headers
        /// and ColumnOrder unchanged.
        /// </summary>
        private void ReplaceColumns(int first, int second)
        {
            for (int i = 0; i < this.Table.ChildCount; i++)
            {
                TableRow tableRow = (TableRow)this.Table.GetChildAt(i);
                View childAt = tableRow.GetChildAt(first);
                View childAt2 = tableRow.GetChildAt(second);
                this.replaceView(childAt, childAt2);
            }
        }

        /// <summary>
        /// Shows a checklist of columns in display order, built on a fresh RouteListAdapter that
        /// shares Columns and ColumnOrder. Ticking items changes Column.Visible right away, but the
        /// tables are collapsed or restored only when the close button is tapped.
        /// </summary>
        private void ShowColumnListPopupWindow()
        {
            if (!this.IsContentReady)
            {
                return;
            }
            LayoutInflater layoutInflater = (LayoutInflater)base.Context.GetSystemService(Context.LayoutInflaterService);
            Android.Views.View view = layoutInflater.Inflate(Resource.Layout.RouteListPopup, null);
            ListView listView = (ListView)view.FindViewById(Resource.Id.RouteListView);
            mAdapter = new RouteListAdapter(base.Context, Columns, ColumnOrder);
            listView.ItemClick += delegate (object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
            {
               
            };
            TextView textView = (TextView)view.FindViewById(Resource.Id.popupTitle);
            textView.SetText(Resource.String.titlePopup);
            View imgClosePopUp = view.FindViewById(Resource.Id.close);
            imgClosePopUp.Click += delegate (object sender, EventArgs e)
            {
                var checkedCount = mAdapter.GetCheckedList();
                // A null list means there are no columns, so there is nothing to apply.
                if (checkedCount == null)
                {
                    PopupColumnList.Dismiss();
                    return;
                }
                
                // The checklist is indexed by display position, which is also the table column
                // index, while Visible is written back to the underlying Column through
                // ColumnOrder.
                for (var i = 0; i < checkedCount.Length; i++)
                {
                    if (checkedCount[i])
                    {
                        Table.SetColumnCollapsed(i, false);
                        HeadersTable.SetColumnCollapsed(i, false);
                        Columns[ColumnOrder[i]].Visible = true;
                    }
                    else
                    {
                        Table.SetColumnCollapsed(i, true);
                        HeadersTable.SetColumnCollapsed(i, true);
                        Columns[ColumnOrder[i]].Visible = false;
                    }
                }
                PopupColumnList.Dismiss();
            };
            listView.Adapter = mAdapter;
            PopupColumnList = new PopupWindow(view, -2, -2, true);
            PopupColumnList.SetBackgroundDrawable(Resources.GetDrawable(Resource.Drawable.popup_route_list));
            PopupColumnList.OutsideTouchable = true;
            // Centered over this view's parent, so that parent must be a ViewGroup for GetParent's
            // cast.
            PopupColumnList.ShowAtLocation(GetParent(this), GravityFlags.Center, -2, -2);
        }
        /// <summary>
        /// Opens the menu for one header, anchored below it. headerIndex is the header's child
        /// position when the popup opens, and every button acts on that position.
        /// </summary>
        private void ShowHeaderPopupWindow(Android.Views.View view, ViewGroup parent)
        {

            var headerIndex = parent.IndexOfChild(view);
            headerPopup = new PopupWindow(base.Context);
            LayoutInflater layoutInflater = (LayoutInflater)base.Context.GetSystemService(Context.LayoutInflaterService);

            Android.Views.View view2 = layoutInflater.Inflate(Resource.Layout.HeaderPopup, null);
            Android.Views.View buttonEdit = view2.FindViewById(Resource.Id.buttonEditColumn);
            buttonEdit.Click += delegate (object sender, EventArgs e)
            {
                this.ShowColumnListPopupWindow();
            };
            Android.Views.View btnMoveLeft = view2.FindViewById(Resource.Id.buttonMoveLeft);
            btnMoveLeft.Click += delegate (object sender, EventArgs e)
            {
                MoveColumnToLeft(headerIndex);
                headerPopup.Dismiss();
            };
            Android.Views.View btnMoveRight = view2.FindViewById(Resource.Id.buttonMoveRight);
            btnMoveRight.Click += delegate (object sender, EventArgs e)
            {
                MoveColumnToRight(headerIndex);
                headerPopup.Dismiss();
            };
            Android.Views.View buttonSelectColumns = view2.FindViewById(Resource.Id.buttonSelectColumns);
            buttonSelectColumns.Click += delegate (object sender, EventArgs e)
            {
                this.ShowColumnListPopupWindow();
                headerPopup.Dismiss();
            };

            Android.Views.View removeColumn = view2.FindViewById(Resource.Id.removeColumn);

            removeColumn.Click += delegate (object sender, EventArgs e)
            {
                // Removal is refused when two or fewer columns are visible, the same floor the
                // checklist keeps. It is also refused for the trailing Edytuj header, whose
                // position equals Columns.Count.
                if (mAdapter.GetCheckedCount() <= 2 || headerIndex >= Columns.Count)
                    return;
                CollapseColumn(headerIndex, true);
                Columns[ColumnOrder[headerIndex]].Visible = false;
                headerPopup.Dismiss();
            };
            // At the ends the move arrows are made invisible, so they still take up their space:
            // no left move from position 0, and no right move from the last child of the header
            // row.
            if (headerIndex == 0)
            {
                btnMoveLeft.Visibility = global::Android.Views.ViewStates.Invisible;
            }
            if (headerIndex >= parent.ChildCount - 1)
            {
                btnMoveRight.Visibility = global::Android.Views.ViewStates.Invisible;
            }
            // Sized to its content (-2 is WRAP_CONTENT) and focusable; OutsideTouchable lets a tap
            // outside close it.
            headerPopup = new PopupWindow(view2, -2, -2, true);
            headerPopup.SetBackgroundDrawable(this.Resources.GetDrawable(Resource.Drawable.popup_header));
            headerPopup.OutsideTouchable = true;
            
            headerPopup.ShowAsDropDown(view, 0, 0);
        }

        /// <summary>
        /// Returns the view's parent cast to ViewGroup, or null when the view is detached.
        /// </summary>
        public static ViewGroup GetParent(View view)
        {
            return (ViewGroup)view.Parent;
        }

        /// <summary>
        /// Detaches a view from its parent; a view that is already detached is left as is.
        /// </summary>
        public static void removeView(View view)
        {
            ViewGroup parent = ReportTableView<T>.GetParent(view);
            if (parent == null)
            {
                return;
            }
            parent.RemoveView(view);
        }

        /// <summary>
        /// Lets cells built by an adapter raise CellClick on this view, as the VAT adapter's edit
        /// and delete icons do.
        /// </summary>
        public void CallCellClick(object sender, CellEventArgs args)
        {
            this.CellClick(sender, args);
        }

        /// <summary>
        /// Empties the header row and the body table, keeping Columns, ColumnOrder and the header
        /// row itself.
        /// </summary>
        public void ClearTable()
        {
            this.Headers.RemoveAllViews();
            this.Table.RemoveAllViews();
        }

        /// <summary>
        /// Rebuilds the table from rows of strings, each listing its values in Columns order. It
        /// resets ColumnOrder to 0..n-1, rebuilds the headers and body, and appends the summary row
        /// when one is given. With reordering on, it then collapses columns whose Visible is
        /// already false. Finally it sets the host Activity's orientation to follow the sensor, so
        /// Context must be an Activity.
        /// </summary>
        public void PopulateTable(List<List<string>> routes, List<Column> columns, List<string> summary = null)
        {
            this.Columns = columns;
            this.ColumnOrder = new List<int>();
            for (var i = 0; i < columns.Count; i++)
            {
                this.ColumnOrder.Add(i);
            }
            this.mAdapter = new RouteListAdapter(base.Context, this.Columns, this.ColumnOrder);
            this.SetHeaders();
            this.Table.RemoveAllViews();
            int row_index = 0;
            // Every data row is built with listed set to true, and row_index advances with i, so
            // each row's Id is its position in routes.
            for (int i = 0; i < routes.Count; i++)
            {
                AddRow(this.Table, routes[i], row_index, true);
                row_index++;
            }
            if (summary != null)
            {
                AddSummaryRow(this.Table, summary, 0); ;
            }
            if (AllowReordering)
            {
                var checkedCount = mAdapter.GetCheckedList();
                if (checkedCount == null)
                {
                    PopupColumnList?.Dismiss();
                    return;
                }
                // ColumnOrder is still the identity here, so checklist position i is column i.
                for (var i = 0; i < checkedCount.Length; i++)
                {
                    if (!checkedCount[i])
                    {
                        Table.SetColumnCollapsed(i, true);
                        HeadersTable.SetColumnCollapsed(i, true);
                    }
                }
            }
            (this.Context as global::Android.App.Activity).RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Sensor;
        }

        /// <summary>
        /// Swaps two siblings of the same parent by removing both and re-adding each at the other's
        /// old index. Both move methods pass the left view as currentView. For example, in A B C D
        /// E with B at 1 and D at 3, the removals leave A C E, adding D at 1 gives A D C E, and
        /// adding B at 3 gives A D C B E.
        /// </summary>
        public void replaceView(View currentView, View newView)
        {
            ViewGroup parent = ReportTableView<T>.GetParent(currentView);
            if (parent == null)
            {
                return;
            }
            int index = parent.IndexOfChild(currentView);
            int newIndex = parent.IndexOfChild(newView);
            ReportTableView<T>.removeView(currentView);
            ReportTableView<T>.removeView(newView);
            parent.AddView(newView, index);
            parent.AddView(currentView, newIndex);
        }

        /// <summary>
        /// Rebuilds the header row in display order: each header is RowHeight+5 dp tall at its
        /// column's width, followed by the 70 dp Edytuj header. Nothing is added when Columns is
        /// null or empty.
        /// </summary>
        public void SetHeaders()
        {
            this.Headers.RemoveAllViews();
            if (this.Columns != null && this.Columns.Count > 0)
             {
                for (int i = 0; i < this.Columns.Count; i++)
                  {
                        Column column = this.Columns[ColumnOrder[i]];
                        AddHeaderCell(this.Headers, column.HeaderTitle, this.DpToPx(column.ColumnPixelWidth), this.DpToPx(this.RowHeight + 5), i);
                    
                 }
                    // The trailing header's Id is Columns.Count-1, the same as the last real
                    // column's; the popup works from child index, not Id.
                    AddHeaderCell(this.Headers, "Edytuj", DpToPx(70), DpToPx(RowHeight + 5), Columns.Count -1);
                
            }
            
           
        }

        /// <summary>
        /// Replaces the row at child position index with a fresh row from Adapter and puts it back
        /// at the same position. Editable cells are wired the same way as in the Adapter setter.
        /// </summary>
        public void UpdateRow(int index, List<string> stringRow, bool listed = false)
        {
            TableRow oldRow = (TableRow)this.Table.GetChildAt(index);
            Table.RemoveView(oldRow);

            var newRow = Adapter.GetRow(this, index, RowHeight);
            for (int i = 0; i < newRow.ChildCount; i++)
            {
                if (this.TableAdapter.Columns[i].Edditable)
                {
                    View cell = newRow.GetChildAt(i);
                    cell.Click += delegate (object sender, EventArgs args)
                    {
                        if (this.CellClick != null)
                        {
                            this.CellClick(sender, new CellEventArgs { ColumnIndex = cell.Id, RowIndex = newRow.Id, ColumnName = this.TableAdapter.Columns[cell.Id].HeaderTitle, AdditionalCell = cell.Id == newRow.ChildCount - 1 });
                        }
                    };
                }

            }
            this.Table.AddView(newRow,index);
        }

        /// <summary>
        /// Click data for CellClick. AdditionalCell marks a trailing edit or action cell,
        /// ColumnIndex and ColumnName identify an editable cell, and RowIndex is the row's Id.
        /// </summary>
        public class CellEventArgs : EventArgs
        {
            public bool AdditionalCell;
            public int ColumnIndex;
            public string ColumnName;
            public int RowIndex;
        }

        /// <summary>
        /// Lists Columns in ColumnOrder sequence for the checklist popup. It holds the same List
        /// instances as the table view, so swaps and Visible changes made there show up here.
        /// </summary>
        public class RouteListAdapter : BaseAdapter<Column>
        {
            private List<int> ColumnOrder;

            private List<Column> Columns;

            private Context mContext;

            public override int Count
            {
                get
                {
                    return this.Columns.Count;
                }
            }

            public RouteListAdapter(Context ctx, List<Column> columns, List<int> columnOrder)
            {
                this.mContext = ctx;
                this.Columns = columns;
                this.ColumnOrder = columnOrder;
            }

            public override Column this[int index]
            {
                get
                {
                    // Returns null when the order entry points past the end of Columns.
                    return ((this.Count > this.ColumnOrder[index]) ? this.Columns[ColumnOrder[index]] : null);
                }
            }

            /// <summary>
            /// Counts the visible columns in all of Columns, whatever the order. Both the checklist
            /// and the remove button use this count to keep at least two columns visible.
            /// </summary>
            public int GetCheckedCount()
            {
                int accu = 0;
                foreach (Column column in this.Columns)
                {
                    if (column.Visible)
                    {
                        accu++;
                    }
                }
                return accu;
            }

            /// <summary>
            /// Returns visibility per display position, or null when there are no columns. For
            /// example, with ColumnOrder [2,0,1], entry 0 is Columns[2].Visible.
            /// </summary>
            public bool[] GetCheckedList()
            {
                if (Count <= 0)
                    return null;
                bool[] checklist = new bool[this.Count];
                for (var i = 0; i < checklist.Length; i++)
                    checklist[i] = GetItem(i).Visible;
                return checklist;
            }

            public Column GetItem(int position)
            {
                return ((this.Count > this.ColumnOrder[position]) ? this.Columns[this.ColumnOrder[position]] : null);
            }

            /// <summary>
            /// Every item reports Id 0.
            /// </summary>
            public override long GetItemId(int position)
            {
                return 0L;
            }

            /// <summary>
            /// Reuses row views through a ViewHolder stored in Tag. The click handler is attached
            /// once per inflated view but reads holder.SelectedColumn at click time, and each bind
            /// reassigns it, so a tap toggles the column the row currently shows.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                RouteListAdapter.ViewHolder holder;
                if (convertView == null)
                {
                    LayoutInflater layoutInflater = (LayoutInflater)this.mContext.GetSystemService(Context.LayoutInflaterService);
                    convertView = layoutInflater.Inflate(Resource.Layout.RouteListAdapterItem, parent, false);
                    holder = new RouteListAdapter.ViewHolder();
                    holder.Name = (CheckedTextView)convertView.FindViewById(Resource.Id.itemName);
                    convertView.Click += delegate (object sender, EventArgs e)
                    {
                        var clicked = sender as CheckedTextView;
                        var checkedCount = GetCheckedCount();
                        // Unchecking is refused while two or fewer columns are visible; for
                        // example, with exactly two visible, tapping a checked one does nothing.
                        if (clicked.Checked && checkedCount <= 2)
                            return;
                        clicked.Checked = !clicked.Checked;
                        holder.SelectedColumn.Visible = clicked.Checked;
                    };
                    convertView.Tag = holder;
                }
                else
                {
                    holder = (RouteListAdapter.ViewHolder)convertView.Tag;
                }
                Column column = this[position];
                holder.SelectedColumn = column;
                holder.Name.Text = column.HeaderTitle;
                holder.Name.Checked = column.Visible;
                return convertView;
            }

            /// <summary>
            /// Derives from Java.Lang.Object so that it can be stored in View.Tag.
            /// </summary>
            private class ViewHolder : Java.Lang.Object
            {
                public CheckedTextView Name;

                public Column SelectedColumn;
            }
        }
    }
}
