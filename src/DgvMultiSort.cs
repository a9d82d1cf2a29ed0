/*
 * Sorts a DataGridView by an ordered list of columns, the first being the primary key, and builds
 * that list from header clicks. Without a BindingSource it sorts rows itself: each column gets a
 * comparison delegate, CompareRows walks the keys in order, and _SortGrid sorts a copy of the rows
 * and reloads the grid. With a BindingSource it writes the same keys into BindingSource.Sort
 * instead, using mapped names or DataPropertyName. Columns it sorts are switched to Programmatic
 * so the grid does not sort on its own. The earlier modes are kept for Dispose, and column add and
 * remove events keep the comparers in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace PoliteMangadexDL
{
	internal class DgvMultiSort : IDisposable
	{
		// return negative means row1 first, return positive row2 first, return 0 for OK for either order (tie)
		public delegate int ColumnComparer(DataGridViewRow row1, DataGridViewRow row2, int colIndex);

		private readonly DataGridView _dgv;
		private readonly BindingSource _bs;
		private readonly RowComparer _rowComparer;
		/// <summary>
		/// Comparison delegates by column; in grid mode, header clicks and SetSortOrder ignore a
		/// column that has none.
		/// </summary>
		private readonly Dictionary<DataGridViewColumn, ColumnComparer> _comparers = new Dictionary<DataGridViewColumn, ColumnComparer>();
		/// <summary>
		/// Maps columns to the names written into BindingSource.Sort; unmapped columns use their
		/// DataPropertyName.
		/// </summary>
		private readonly Dictionary<DataGridViewColumn, string> _bsColNames = new Dictionary<DataGridViewColumn, string>();

		private class SortColInfo
		{
			public readonly DataGridViewColumn col;
			public bool ascending;
			/// <summary>
			/// Null in BindingSource mode, where the BindingSource does the sorting.
			/// </summary>
			public ColumnComparer comparer;

			public SortColInfo(DataGridViewColumn col, bool ascending, ColumnComparer comparer)
			{
				this.col = col;
				this.ascending = ascending;
				this.comparer = comparer;
			}
		}

		/// <summary>
		/// Sort keys in priority order; index 0 is the primary key and carries the header glyph.
		/// </summary>
		private readonly List<SortColInfo> _sortCols = new List<SortColInfo>();
		/// <summary>
		/// Each column's SortMode before this class changed it, restored by Dispose.
		/// </summary>
		private readonly Dictionary<DataGridViewColumn, DataGridViewColumnSortMode> _nativeSortMode = new Dictionary<DataGridViewColumn, DataGridViewColumnSortMode>();

		public DgvMultiSort(DataGridView dgv, BindingSource bs=null, Dictionary<DataGridViewColumn, string> bsColNames = null)
		{
			_dgv = dgv;
			_bs = bs;
			if (_bs == null)
			{
				// Only grid mode gets a row comparer and default column comparers.
				_rowComparer = new RowComparer(this);
				foreach (DataGridViewColumn col in dgv.Columns)
				{
					_SetStandardComparer(col);
				}
			}
			else
			{
				foreach (DataGridViewColumn col in dgv.Columns)
				{
					if (col.SortMode == DataGridViewColumnSortMode.Automatic) // Automatic sorts (and shows glyph), but ignores comparer (for BindingSource grids)
					{
						_nativeSortMode[col] = col.SortMode;
						col.SortMode = DataGridViewColumnSortMode.Programmatic;
					}
				}
				_bsColNames = bsColNames ?? new Dictionary<DataGridViewColumn, string>();
			}
			_dgv.ColumnAdded += _dgv_ColumnAdded;
			_dgv.ColumnRemoved += _dgv_ColumnRemoved;
			_dgv.ColumnHeaderMouseClick += _dgv_ColumnHeaderMouseClick;
		}

		/// <summary>
		/// Replaces every sort key with the given column and ascending pairs, then sorts. In grid
		/// mode, pairs whose column has no comparer are dropped, but the glyph still follows the
		/// first pair; an empty list clears every glyph, since no column equals null.
		/// </summary>
		public void SetSortOrder(List<KeyValuePair<DataGridViewColumn, bool>> order)
		{
			_sortCols.Clear();
			foreach (KeyValuePair<DataGridViewColumn, bool> kv in order)
			{
				if (kv.Key != null)
				{
					if (_bs != null)
					{
						_sortCols.Add(new SortColInfo(kv.Key, kv.Value, null));
					}
					else
					{
						ColumnComparer comparer;
						if (_comparers.TryGetValue(kv.Key, out comparer))
						{
							_sortCols.Add(new SortColInfo(kv.Key, kv.Value, comparer));
						}
					}
				}
			}

			DataGridViewColumn col = order.Count > 0 ? order[0].Key : null;
			bool asc = order.Count == 0 || order[0].Value;

			foreach (DataGridViewColumn c in _dgv.Columns)
			{
				if (c == col)
				{
					c.HeaderCell.SortGlyphDirection = asc ? SortOrder.Ascending : SortOrder.Descending;
				}
				else
				{
					c.HeaderCell.SortGlyphDirection = SortOrder.None;
				}
			}

			SortGrid(); // will tell BindingSource to sort if there is one, too
		}

		/// <summary>
		/// Scans from the top and inserts the row before the first row it sorts ahead of, so it
		/// lands after rows it ties with; returns the new index. Works in grid mode only.
		/// </summary>
		public int InsertRowFromTop(DataGridViewRow row)
		{
			if (_bs != null)
			{
				throw new InvalidOperationException(_dgv.Name + ": Can't insert DataGridViewRow, DGV has a BindingSource");
			}
			for (int i = 0; i < _dgv.RowCount; i++)
			{
				if (CompareRows(row, _dgv.Rows[i]) < 0)
				{
					_dgv.Rows.Insert(i, row);
					return i;
				}
			}
			_dgv.Rows.Add(row);
			return _dgv.RowCount - 1;
		}

		/// <summary>
		/// Binary search over an already sorted grid. For keys 1, 3, 5 and a new 4: m=1 gives
		/// c&gt;0 so l=2, then m=2 gives c&lt;0 so r=2, and the row goes in at 2. On a tie the row
		/// goes straight in at the tied row's index.
		/// </summary>
		public int InsertRowInSortedGrid(DataGridViewRow row)
		{
			if (_bs != null)
			{
				throw new InvalidOperationException(_dgv.Name + ": Can't insert DataGridViewRow, DGV has a BindingSource");
			}
			int l = 0;
			int r = _dgv.RowCount;
			while (l < r)
			{
				int m = (l + r) / 2;
				int c = CompareRows(row, _dgv.Rows[m]);
				if (c == 0)
				{
					_dgv.Rows.Insert(m, row);
					return m;
				}
				else if (c < 0)
				{
					r = m;
				}
				else
				{
					l = m + 1;
				}
			}
			_dgv.Rows.Insert(l, row);
			return l;
		}

		public void SortGrid()
		{
			Global.InvokeIfRequired(_dgv, _SortGrid);
		}

		/// <summary>
		/// Compares by each visible sort key in turn; the first nonzero result decides and is
		/// negated for descending. A null in either cell ends the comparison as a tie, and keys
		/// without a comparer are skipped.
		/// </summary>
		public int CompareRows(DataGridViewRow row1, DataGridViewRow row2)
		{
			foreach (var colInfo in _sortCols)
			{
				if (colInfo.col.Visible)
				{
					if (row1.Cells[colInfo.col.Index].Value == null || row2.Cells[colInfo.col.Index].Value == null)
					{
						return 0; // Support blank rows in grid like the editing row
					}
					if (colInfo.comparer != null)
					{
						int c = colInfo.comparer(row1, row2, colInfo.col.Index);
						if (c != 0)
						{
							return colInfo.ascending ? c : -c;
						}
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Registers or replaces a column's comparer and updates that column's active sort key, if
		/// it has one, so the next sort uses it; a null column is ignored.
		/// </summary>
		public void SetColumnComparer(DataGridViewColumn column, ColumnComparer comparer)
		{
			if (column == null)
			{
				return;
			}
			_comparers[column] = comparer;
			foreach (SortColInfo info in _sortCols)
			{
				if (info.col == column)
				{
					info.comparer = comparer;
					break;
				}
			}
		}

		/// <summary>
		/// Drops a column's comparer. With setStandard, the type-based default is reapplied; if no
		/// default applies, or setStandard is false, the column also leaves the sort keys.
		/// </summary>
		public void RemoveColumnComparer(DataGridViewColumn column, bool setStandard = true)
		{
			_comparers.Remove(column);
			ColumnComparer c = setStandard ? _SetStandardComparer(column) : null;
			foreach (SortColInfo info in _sortCols.ToList())
			{
				if (info.col == column)
				{
					if (c != null)
					{
						info.comparer = c;
					}
					else
					{
						_sortCols.Remove(info);
					}
					break;
				}
			}
		}

		public void Dispose()
		{
			// Restore native sort modes (this allows using DataGridView.Sort [on the DataSource] which raises an ApplicationException if columns have NotSortable)
			// But DGV with BindingSource will only sort if you set bs.Sort = a comma-separated list of data source columns (that's not handy is it! we have comparers now!)
			foreach (DataGridViewColumn col in _dgv.Columns)
			{
				DataGridViewColumnSortMode sm;
				if (_nativeSortMode.TryGetValue(col, out sm))
				{
					col.SortMode = sm;
				}
			}

			_dgv.ColumnAdded -= _dgv_ColumnAdded;
			_dgv.ColumnRemoved -= _dgv_ColumnRemoved;
			_dgv.ColumnHeaderMouseClick -= _dgv_ColumnHeaderMouseClick;
		}

		#region Standard Comparers

		/// <summary>
		/// Ordinal, case-sensitive comparison; if either cell is not a string, the rows tie.
		/// </summary>
		public static int StandardTextColumnComparer(DataGridViewRow row1, DataGridViewRow row2, int colIndex)
		{
			string s1 = row1.Cells[colIndex].Value as string;
			if (s1 != null)
			{
				string s2 = row2.Cells[colIndex].Value as string;
				if (s2 != null)
				{
					return string.Compare(s1, s2, StringComparison.Ordinal);
				}
			}
			return 0;
		}

		public static int StandardTextColumnReverseComparer(DataGridViewRow row1, DataGridViewRow row2, int colIndex)
		{
			string s1 = row1.Cells[colIndex].Value as string;
			if (s1 != null)
			{
				string s2 = row2.Cells[colIndex].Value as string;
				if (s2 != null)
				{
					return -string.Compare(s1, s2, StringComparison.Ordinal);
				}
			}
			return 0;
		}

		public static int StandardTextColumnLowerCaseComparer(DataGridViewRow row1, DataGridViewRow row2, int colIndex)
		{
			string s1 = row1.Cells[colIndex].Value as string;
			if (s1 != null)
			{
				string s2 = row2.Cells[colIndex].Value as string;
				if (s2 != null)
				{
					return string.Compare(s1.ToLower(), s2.ToLower(), StringComparison.Ordinal);
				}
			}
			return 0;
		}

		/// <summary>
		/// Parses both cells as doubles with the current culture; if either parse fails, they
		/// compare as ordinal strings. This puts 9 before 10, where ordinal order puts 10 first.
		/// </summary>
		public static int StandardTextColumnAsNumberComparer(DataGridViewRow row1, DataGridViewRow row2, int colIndex)
		{
			string s1 = row1.Cells[colIndex].Value as string;
			if (s1 != null)
			{
				string s2 = row2.Cells[colIndex].Value as string;
				if (s2 != null)
				{
					double d1, d2;
					if (!double.TryParse(s1, out d1) || !double.TryParse(s2, out d2))
					{
						// If not numbers then compare as strings
						return string.Compare(s1, s2, StringComparison.Ordinal);
					}
					else
					{
						return d1.CompareTo(d2);
					}
				}
			}
			return 0;
		}

		public static int StandardTextColumnAsNumberReverseComparer(DataGridViewRow row1, DataGridViewRow row2, int colIndex)
		{
			return -StandardTextColumnAsNumberComparer(row1, row2, colIndex);
		}

		/// <summary>
		/// false sorts before true; non-bool values tie.
		/// </summary>
		public static int StandardBoolColumnComparer(DataGridViewRow row1, DataGridViewRow row2, int colIndex)
		{
			object val = row1.Cells[colIndex].Value;
			if (val is bool)
			{
				bool b1 = (bool)val;
				val = row2.Cells[colIndex].Value;
				if (val is bool)
				{
					bool b2 = (bool)val;
					return b1.CompareTo(b2);
				}
			}
			return 0;
		}

		/// <summary>
		/// Unlike the double version, an unparseable value makes the rows tie instead of falling
		/// back to text.
		/// </summary>
		public static int StringFloatComparer(DataGridViewRow row1, DataGridViewRow row2, int colIndex)
		{
			float f1, f2;
			string s1 = row1.Cells[colIndex].Value as string;
			if (s1 != null)
			{
				string s2 = row2.Cells[colIndex].Value as string;
				if (s2 != null)
				{
					if (!float.TryParse(s1, out f1) || !float.TryParse(s2, out f2))
					{
						return 0;
					}
					return f1.CompareTo(f2);
				}
			}
			return 0;
		}

		public static int StringFloatReverseComparer(DataGridViewRow row1, DataGridViewRow row2, int colIndex)
		{
			float f1, f2;
			string s1 = row1.Cells[colIndex].Value as string;
			if (s1 != null)
			{
				string s2 = row2.Cells[colIndex].Value as string;
				if (s2 != null)
				{
					if (!float.TryParse(s1, out f1) || !float.TryParse(s2, out f2))
					{
						return 0;
					}
					return -f1.CompareTo(f2);
				}
			}
			return 0;
		}
		#endregion

		#region Private
		private class RowComparer : System.Collections.IComparer
		{
			private DgvMultiSort _owner;

			public RowComparer(DgvMultiSort owner)
			{
				_owner = owner;
			}

			/// <summary>
			/// Pairs with a null side tie; all others go to the owner's CompareRows.
			/// </summary>
			int System.Collections.IComparer.Compare(object o1, object o2)
			{
				if (o1 == null || o2 == null)
				{
					return 0;
				}
				return _owner.CompareRows((DataGridViewRow)o1, (DataGridViewRow)o2);
			}
		}

		private void _SortGrid()
		{
			if (_bs == null)
			{
				DataGridViewRow[] rows = new DataGridViewRow[_dgv.RowCount];
				int i = 0;
				foreach (DataGridViewRow row in _dgv.Rows)
				{
					rows[i] = _dgv.Rows[i];
					i++;
				}
				// The grid is emptied and refilled with the sorted rows; Array.Sort is not stable,
				// so tied rows may change order.
				Array.Sort(rows, _rowComparer);
				_dgv.Rows.Clear();
				_dgv.Rows.AddRange(rows);
			}
			else
			{
				List<string> l = new List<string>();
				List<bool?> namedColAscending = new List<bool?>();
				string sel, colName;
				foreach (SortColInfo info in _sortCols)
				{
					// Builds the sort string key by key: for Title ascending mapped to Name, then
					// Date descending unmapped, it is Name ASC, Date DESC.
					sel = info.ascending ? "ASC" : "DESC";
					if (_bsColNames.TryGetValue(info.col, out colName))
					{
						namedColAscending.Add(info.ascending);
					}
					else
					{
						colName = info.col.DataPropertyName;
						namedColAscending.Add(null);
					}
					l.Add(colName + " " + sel);
				}

				object cur = _bs.Current;
				_bs.Sort = string.Join(", ", l);

				// The glyph is set again here only when the primary key uses a mapped name.
				if (namedColAscending.Count > 0 && namedColAscending[0] != null)
				{
					_sortCols[0].col.HeaderCell.SortGlyphDirection = (bool)namedColAscending[0] ? SortOrder.Ascending : SortOrder.Descending;
				}

				// The current item is looked up again after sorting so that the same item stays
				// current.
				if (cur != null)
				{
					int i = _bs.IndexOf(cur);
					if (i >= 0)
					{
						_bs.Position = i;
					}
				}
			}
		}

		private void _dgv_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			// A negative column index is ignored.
			if (e.ColumnIndex < 0)
			{
				return;
			}
			// Only Ctrl held on its own counts, not Ctrl combined with other modifiers.
			if (Control.ModifierKeys == Keys.Control)
			{
				SortGrid(); // Refresh sort grid with ctrl click header
			}
			else
			{
				DataGridViewColumn col = _dgv.Columns[e.ColumnIndex];
				if (col.SortMode==DataGridViewColumnSortMode.NotSortable)
				{
					return;
				}

				ColumnComparer comparer = null;
				if (_bs==null && !_comparers.TryGetValue(col, out comparer))
				{
					return; // Only sort grids with comparers
				}

				// Clicking the primary key flips its direction; any other column moves to the
				// front, keeping its earlier direction or starting ascending.
				int pos = _sortCols.FindIndex(sc => sc.col == col);

				bool asc = true;
				if (pos == 0)
				{
					asc = !_sortCols[0].ascending;
					_sortCols[0].ascending = asc;
				}
				else
				{
					if (_sortCols.Count > 0)
					{
						_sortCols[0].col.HeaderCell.SortGlyphDirection = SortOrder.None; // Only sorts on one column if we don't clear this glyph direction
					}
					if (pos > 0)
					{
						asc = _sortCols[pos].ascending; // If the column is already somewhere in the sort columns just move it to the top of sort columns (like Excel?)
						_sortCols.RemoveAt(pos);
					}

					_sortCols.Insert(0, new SortColInfo(col, asc, comparer));
				}

				_sortCols[0].col.HeaderCell.SortGlyphDirection = asc ? SortOrder.Ascending : SortOrder.Descending;

				SortGrid(); // Sort grid after click on header
			}
		}

		/// <summary>
		/// Picks a default comparer by column type and switches those columns to Programmatic.
		/// Text, combo box and link columns compare as text, and check boxes as bools. Button
		/// columns compare as text only when they show the column's text. All other columns get no
		/// comparer and leave the sort keys.
		/// </summary>
		private ColumnComparer _SetStandardComparer(DataGridViewColumn col)
		{
			// Native sorts cause cost of measuring every row // http://stackoverflow.com/questions/3063712/datagridview-sort-is-slow
			// One idea is to hook HeaderMouseClick and implement sorting manually as the user clicks on the header

			_nativeSortMode[col] = col.SortMode;

			if (col.SortMode == DataGridViewColumnSortMode.NotSortable)
			{
				RemoveColumnComparer(col, false); // col.SortMode = NotSortable tells the DataGridView not to sort until a ctrl click in header
				return null;
			}

			if (col is DataGridViewTextBoxColumn || col is DataGridViewComboBoxColumn || col is DataGridViewLinkColumn)
			{
				col.SortMode = DataGridViewColumnSortMode.Programmatic;
				SetColumnComparer(col, StandardTextColumnComparer);
				return StandardTextColumnComparer;
			}
			else if (col is DataGridViewCheckBoxColumn)
			{
				col.SortMode = DataGridViewColumnSortMode.Programmatic;
				SetColumnComparer(col, StandardBoolColumnComparer);
				return StandardBoolColumnComparer;
			}
			else if (col is DataGridViewButtonColumn btnCol)
			{
				if (btnCol.UseColumnTextForButtonValue)
				{
					col.SortMode = DataGridViewColumnSortMode.Programmatic;
					SetColumnComparer(btnCol, StandardTextColumnComparer);
					return StandardTextColumnComparer;
				}
				else
				{
					RemoveColumnComparer(btnCol, false);
					return null;
				}
			}
			else
			{
				RemoveColumnComparer(col, false);
				return null;
			}
		}

		/// <summary>
		/// A removed column loses its comparer and its sort key.
		/// </summary>
		private void _dgv_ColumnRemoved(object sender, DataGridViewColumnEventArgs e)
		{
			RemoveColumnComparer(e.Column, false);
		}

		/// <summary>
		/// Added columns get default comparers in both modes, even with a BindingSource.
		/// </summary>
		private void _dgv_ColumnAdded(object sender, DataGridViewColumnEventArgs e)
		{
			_SetStandardComparer(e.Column);
		}
		#endregion
	}
}
