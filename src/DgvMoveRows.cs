/*
 * Lets the user drag one row, or the selected rows together, to a new place in a DataGridView.
 * MouseDown records the pressed row, a drag-threshold box around the pointer and the rows to move,
 * and turns AllowDrop on. MouseMove starts the drag once the pointer leaves that box. DragDrop
 * turns the drop point into a row index and calls MoveRows, which can also be called directly.
 * AllowDrop returns to its value at construction on leave, on drop, or on a press off any row, and
 * Dispose unhooks the handlers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PoliteMangadexDL
{
	public class DgvMoveRows : IDisposable
	{
		public delegate void MoveNotify(DataGridViewRow[] rows);

		readonly MoveNotify cb;
		readonly DataGridView dgv;
		readonly bool allowDrop;
		Rectangle dragBox;
		/// <summary>
		/// Rows moved by the current drag, in the order they are reinserted; dragIndex is the
		/// pressed row, or -1 when no drag is armed.
		/// </summary>
		DataGridViewRow[] draggedRows = null;
		int dragIndex = -1;

		public DgvMoveRows(DataGridView dgv, MoveNotify cb)
		{
			this.dgv = dgv;
			this.cb = cb;
			allowDrop = dgv.AllowDrop;

			dgv.MouseMove += _MouseMove;
			dgv.MouseDown += _MouseDown;
			dgv.DragOver += _DragOver;
			dgv.DragDrop += _DragDrop;
			dgv.DragLeave += Dgv_DragLeave;
		}

		public void Dispose()
		{
			dgv.MouseMove -= _MouseMove;
			dgv.MouseDown -= _MouseDown;
			dgv.DragOver -= _DragOver;
			dgv.DragDrop -= _DragDrop;
			dgv.DragLeave -= Dgv_DragLeave;
		}

		private void _MouseMove(object sender, MouseEventArgs e)
		{
			if ((e.Button & MouseButtons.Left) == MouseButtons.Left
				&& dragBox != Rectangle.Empty
				&& dragIndex >= 0
				&& dragBox.Contains(e.X, e.Y) == false
				&& dragIndex < dgv.Rows.Count)
			{
				// DoDragDrop blocks until the drop or cancel ends, so the loop below runs
				// afterwards and reselects the dragged rows still in the grid (Index >= 0).
				dgv.DoDragDrop(dgv.Rows[dragIndex], DragDropEffects.Move);
				if (draggedRows != null)
				{
					foreach (DataGridViewRow r in draggedRows)
					{
						if (r.Index >= 0)
						{
							r.Selected = true;
						}
					}
				}
			}
		}

		private void _MouseDown(object sender, MouseEventArgs e)
		{
			dragIndex = dgv.HitTest(e.X, e.Y).RowIndex;
			if (dragIndex != -1)
			{
				Size dragSize = SystemInformation.DragSize;
				// A box of SystemInformation.DragSize centred on the press point; small moves
				// inside it do not start a drag.
				dragBox = new Rectangle(new Point(e.X - (dragSize.Width / 2), e.Y - (dragSize.Height / 2)), dragSize);

				if (dgv.Rows[dragIndex].Selected)
				{
					// The selected rows are copied in reverse order of SelectedRows; pressing an
					// unselected row moves only that row.
					draggedRows = new DataGridViewRow[dgv.SelectedRows.Count];
					for (int o = 0; o < draggedRows.Length; o++)
					{
						draggedRows[o] = dgv.SelectedRows[draggedRows.Length - o - 1];
					}
				}
				else
				{
					draggedRows = new DataGridViewRow[1] { dgv.Rows[dragIndex] };
				}

				dgv.AllowDrop = true;
			}
			else
			{
				dragBox = Rectangle.Empty;
				dgv.AllowDrop = allowDrop;
			}
		}

		private void Dgv_DragLeave(object sender, EventArgs e)
		{
			dgv.AllowDrop = allowDrop;
			dragIndex = -1;
		}

		private void _DragOver(object sender, DragEventArgs e)
		{
			e.Effect = DragDropEffects.Move;
		}

		private void _DragDrop(object sender, DragEventArgs e)
		{
			dgv.AllowDrop = allowDrop;
			if (dragIndex < 0)
			{
				return;
			}
			dragIndex = -1;

			Point point = dgv.PointToClient(new Point(e.X, e.Y));
			int dropIndex = dgv.HitTest(point.X, point.Y).RowIndex;
			// A drop below the last row or in empty space counts as the end; MoveRows then clamps
			// it so it stays before the new row.
			if (dropIndex < 0)
			{
				dropIndex = dgv.Rows.Count;
			}

			if (e.Effect == DragDropEffects.Move)
			{
				try
				{
					// Reading the data only checks that the payload can be read; if reading
					// throws, the drop is abandoned.
					e.Data?.GetData(typeof(DataGridViewRow));
				}
				catch (Exception)
				{
					return;
				}
				MoveRows(draggedRows, dropIndex);
			}
		}

		/// <summary>
		/// Moves the rows to dropIndex, which is clamped to the range 0 to Rows.Count, or to the
		/// uncommitted new row, which stays last. Any exception is swallowed, which can leave a
		/// move half done.
		/// </summary>
		public void MoveRows(DataGridViewRow[] rows, int dropIndex)
		{
			draggedRows = rows;

			int end = dgv.NewRowIndex >= 0 ? dgv.NewRowIndex : dgv.Rows.Count;
			if (dropIndex > end)
			{
				dropIndex = end;
			}
			if (dropIndex < 0)
			{
				dropIndex = 0;
			}

			if (rows == null)
			{
				return;
			}

			try
			{
				// Remove rows being dragged
				foreach (DataGridViewRow r in rows)
				{
					// Each moved row above the drop point shifts it up by one once that row is
					// removed: moving rows 1 and 2 to index 5 inserts them at 3, directly above
					// the row that was at 5.
					if (r.Index < dropIndex)
					{
						dropIndex--;
					}
					dgv.Rows.Remove(r);
				}
				dgv.Rows.InsertRange(dropIndex, rows);
				dgv.ClearSelection();
				dgv.CurrentCell = dgv[0, dropIndex]; // To avoid measuring all rows
				for (int o = 0; o < rows.Length; o++)
				{
					// The inserted rows occupy dropIndex onward in array order, and they are
					// reselected before the callback receives them.
					dgv.Rows[o + dropIndex].Selected = true;
				}
				cb?.Invoke(rows);
			}
			catch (Exception)
			{
			}
		}
	}
}
