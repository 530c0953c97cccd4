/*
 * Builds the TableRow views of a report table from a list of items: a header row from the column
 * titles, one row per item, and a bold row for a separate summary item. Subclasses supply
 * GetStringRow, which turns an item into cell texts, and IsListed, which picks the row background.
 * Every row has exactly ColumnsCount cells, and missing strings become empty text. Cell widths
 * come from each Column's pixel width and heights from a dp row height, and 1-pixel left and
 * bottom margins leave gaps between cells.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace MyCar.Droid
{
	/// <typeparam name="T">Source item type</typeparam>
	public abstract class ReportTableViewAdapter<T>
	{
		/// <summary>
		/// Row height in dp; header cells get 5 dp more.
		/// </summary>
		public const int DefaultRowHeight = 35;
		public Context Context;
		public List<T> DataSource;
		public T SummaryRow;
		public List<Column> Columns;


		/// <summary>
		/// Returns one string per column; fewer strings than columns leave the trailing cells
		/// empty, and extra strings are ignored.
		/// </summary>
		public abstract List<string> GetStringRow(T source, int rowIndex);
		/// <summary>
		/// True selects the odd-row cell backgrounds and false the normal ones.
		/// </summary>
		public abstract bool IsListed(int rowIndex);


		public virtual int ColumnsCount
		{
			get { return Columns.Count; }
		}

		public ReportTableViewAdapter(Context ctx, List<T> dataSource, List<Column> columns, T summaryRow)
		{
			Context = ctx;
			Columns = columns;
			DataSource = dataSource;
			SummaryRow = summaryRow;
		}

		public virtual int RowsCount
		{
			get { return DataSource.Count; }
		}

		public virtual T this[int rowIndex]
		{
			get { return DataSource[rowIndex]; }
		}


		/// <summary>
		/// Rounds to the nearest pixel: 10 dp at density 1.5 gives 15.5, which truncates to 15.
		/// </summary>
		public int DpToPx(int dp)
		{
			float density = Context.Resources.DisplayMetrics.Density;
			return (int)(dp * density + 0.5f);
		}

		public virtual View GetCell(ReportTableView<T> reportTable, int columnIndex, int rowIndex, string content, int rowHeight = DefaultRowHeight)
		{
			TextView tv = new TextView(Context);
			tv.TextSize = 12;
			tv.SetBackgroundResource(IsListed(rowIndex)?Resource.Drawable.selectable_odd_cell_shape:Resource.Drawable.selectable_normal_cell_shape);
			tv.Gravity = GravityFlags.Center;

			TableRow.LayoutParams p = new TableRow.LayoutParams();
			p.Width = Columns[columnIndex].ColumnPixelWidth;
			p.Height = DisplayDimens.dpToPx(rowHeight);
			p.LeftMargin = 1;
			p.BottomMargin = 1;
			tv.LayoutParameters = p;

			tv.Text = content;
			tv.SetMaxLines(2);
			// Cell ids repeat in every row, and the row's own id holds the row index.
			tv.Id = columnIndex;
			// Editable columns swap the selectable background for the editable one and keep the
			// odd or normal choice.
			if (Columns[columnIndex].Edditable)
			{
				tv.SetBackgroundResource(IsListed(rowIndex) ? Resource.Drawable.editable_odd_cell_shape : Resource.Drawable.editable_normal_cell_shape);
			}
			return tv;
		}

		public virtual View GetHeaderCell(int columnIndex, int rowHeight = DefaultRowHeight)
		{
			TextView tv = new TextView(Context);
			tv.TextSize = 14;
			tv.SetBackgroundResource(Resource.Drawable.header_cell_shape);
			tv.SetTextColor(Android.Graphics.Color.White);
			tv.Ellipsize = Android.Text.TextUtils.TruncateAt.End;
			tv.SetPadding(0, 1, 0, 0);
			tv.Gravity = GravityFlags.Center;

			TableRow.LayoutParams p = new TableRow.LayoutParams();
			p.Width = Columns[columnIndex].ColumnPixelWidth;
			p.Height = DisplayDimens.dpToPx(rowHeight + 5);
			p.LeftMargin = 1;
			p.BottomMargin = 1;
			tv.LayoutParameters = p;

			tv.Text = Columns[columnIndex].HeaderTitle;
			tv.SetMaxLines(2);
			tv.Id = columnIndex;
			return tv;
		}

		public virtual TableRow GetHeaderRow(int rowHeight = DefaultRowHeight)
		{
			TableRow tr = new TableRow(Context);

			for (int i = 0; i < ColumnsCount; i++)
			{
				// Each header cell is sized from DefaultRowHeight, whatever rowHeight is passed
				// in.
				tr.AddView(GetHeaderCell(i, DefaultRowHeight));
			}

			return tr;
		}

		public virtual TableRow GetRow(ReportTableView<T> reportTable, int rowIndex, int rowHeight = DefaultRowHeight)
		{
			TableRow tr = new TableRow(Context);
			tr.BaselineAligned = false;

			var strings = GetStringRow(DataSource[rowIndex], rowIndex);
			for (int columnIndex = 0; columnIndex < ColumnsCount; columnIndex++)
			{
				var s = columnIndex < strings.Count ?
					strings[columnIndex] : "";
				// Cells here also get DefaultRowHeight rather than the rowHeight argument.
				tr.AddView(GetCell(reportTable, columnIndex, rowIndex, s, DefaultRowHeight));
			}

			tr.Id = rowIndex;
			return tr;
		}

		public virtual TableRow GetSummaryRow(int rowHeight = DefaultRowHeight)
		{
			var tr = new TableRow(Context);
			tr.LayoutParameters = new TableLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			tr.BaselineAligned = false;

			// The summary item is converted with rowIndex equal to RowsCount, one past the last
			// data row.
			var strings = GetStringRow(SummaryRow, RowsCount);
			for (int columnIndex = 0; columnIndex < ColumnsCount; columnIndex++)
			{
				// Summary cells are built here rather than by GetCell, so GetCell overrides do not
				// reach them; they use the plain background and bold text.
				TextView tv = new TextView(Context);
				tv.TextSize = 12;
				tv.SetBackgroundResource(Resource.Drawable.normal_cell_shape);
				tv.Gravity = GravityFlags.Center;

				TableRow.LayoutParams p = new TableRow.LayoutParams();
				p.Width = Columns[columnIndex].ColumnPixelWidth;
				p.Height = DisplayDimens.dpToPx(rowHeight);
				p.LeftMargin = 1;
				p.BottomMargin = 1;
				tv.LayoutParameters = p;

				tv.Text = columnIndex < strings.Count ? strings[columnIndex] : "";
				tv.SetMaxLines(2);
				tv.Id = columnIndex;
				tv.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);

				tr.AddView(tv);
			}
			return tr;
		}

		/// <summary>
		/// Decided by column alone; rowIndex is unused here, but overrides can decide per cell.
		/// </summary>
		public virtual bool IsEditable(int columnIndex, int rowIndex)
		{
			return Columns[columnIndex].Edditable;
		}
	}
}
