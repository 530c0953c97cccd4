/*
 * Shows a table of string rows in an Android list, building each row in code as a RelativeLayout
 * of TextView cells chained left to right. The column list sets each cell's width and visibility
 * and is indexed in step with each row's strings, so ReorderColumn swaps a column together with
 * the matching entry in every row. UpdateRoutes replaces the rows and asks the list to redraw, and
 * the last row is drawn in bold as a total.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using DataObjects;
using Java.Lang;


namespace MyCar.Droid {
	public class RouteListAdapter : BaseAdapter<List<string>> {

		Context context;
		List<List<string>> rows;
		List<Column> columns;


		public override List<string> this[int position] => rows?[position];
		public override int Count => rows?.Count ?? 0;

		int rowPixelHeight = DisplayDimens.dpToPx(35);

		public RouteListAdapter(Context context, List<Column> columns, List<List<string>> rows) {
			this.context = context;
			this.columns = columns;
			this.rows = rows;
		}


		public override long GetItemId(int position) {
			return position;
		}

		public override View GetView(int position, View convertView, ViewGroup parent) {
			if (convertView == null) {
				var rootView = new RelativeLayout(context);
				rootView.LayoutParameters = new AbsListView.LayoutParams(ViewGroup.LayoutParams.WrapContent, rowPixelHeight);
				rootView.SetPadding(1, 0, 0, 1);
				rootView.SetBackgroundResource(Resource.Color.gray_backing);
				var holder = new ViewHolder();

				// Cells get ids 1 to columns.Count so each can be placed right of the one before;
				// with three columns the ids are 1, 2 and 3, and the extra cell gets id 4, sits
				// after them and is as wide as the row is high.
				for (int i = 0; i < columns.Count; i++) {
					var column = columns[i];
					TextView camCell = GetCellView(i + 1, column.ColumnPixelWidth);
					rootView.AddView(camCell);
					holder.Cells.Add(camCell);
				}
				var dateView = GetCellView(columns.Count + 1, rowPixelHeight);
				rootView.AddView(dateView);
				convertView = rootView;
				convertView.Tag = holder;
			}
			// Width and visibility are reapplied on every bind, because a recycled row may have
			// been built while the columns had another order or width.
			var holders = (ViewHolder)convertView.Tag;
			var row = rows[position];
			var total = position == Count - 1;

			for (int i = 0; i < row.Count; i++) {
				var cell = holders.Cells[i];
				cell.Text = row[i];
				cell.Visibility = columns[i].Visible ? ViewStates.Visible : ViewStates.Gone;
				(holders.Cells[i].LayoutParameters as ViewGroup.MarginLayoutParams).Width = columns[i].ColumnPixelWidth;
				(holders.Cells[i]).RequestLayout();

				cell.SetTypeface(null, total ? TypefaceStyle.Bold : TypefaceStyle.Normal);
			}
			return convertView;
		}

		private class ViewHolder : Java.Lang.Object {
			public List<TextView> Cells = new List<TextView>();
		}

		private TextView GetCellView(int id, int width) {
			var rv = new TextView(context);
			rv.Id = id;
			rv.TextSize = 12;
			rv.SetMaxLines(2);
			rv.Ellipsize = TextUtils.TruncateAt.End;
			rv.SetBackgroundResource(Resource.Color.whiteSmoke);
			rv.Gravity = GravityFlags.Center;
			rv.LayoutParameters = GetCellLayoutParameters(id, width);
			rv.Text = "";
			return rv;
		}

		/// <summary>
		/// The first cell aligns to the parent's left edge and every later one sits right of id -
		/// 1; the 1-pixel right margin and the row's padding leave gaps where the gray row
		/// background shows as grid lines.
		/// </summary>
		private static RelativeLayout.LayoutParams GetCellLayoutParameters(int id, int width) {
			var rv = new RelativeLayout.LayoutParams(width, ViewGroup.LayoutParams.MatchParent);
			rv.RightMargin = 1;
			if (id > 1) {
				rv.AddRule(LayoutRules.RightOf, id - 1);
			} else {
				rv.AddRule(LayoutRules.AlignParentLeft);
			}
			return rv;
		}

		public void UpdateRoutes(List<List<string>> routes) {
			rows = routes;
			NotifyDataSetChanged();
		}

		/// <summary>
		/// Swaps columns a and b in place in both the column list and every row, so cell i still
		/// matches column i; rows must not be null here.
		/// </summary>
		public void ReorderColumn(int a, int b) {
			var temp = columns[a];
			columns[a] = columns[b];
			columns[b] = temp;

			foreach (var row in rows) {
				var rowTemp = row[a];
				row[a] = row[b];
				row[b] = rowTemp;
			}
		}
	}
}
