using System;
using System.Windows.Forms;

namespace PoliteMangadexDL
{
	/// <summary>
	/// Typing in a grid jumps to the first row whose column starts with what was typed; the typed
	/// text shows in the label. A pause of TypeDelayMs starts a new search.
	/// </summary>
	public class DgvTypeSearch
	{
		public const int TypeDelayMs = 1000;

		private readonly DataGridView _dgv;
		private readonly int _col;
		private readonly Label _lbl;
		private string _typed = "";
		private DateTime _lastKey = DateTime.MinValue;

		public DgvTypeSearch(DataGridView dgv, int columnIndex, Label lbl)
		{
			_dgv = dgv;
			_col = columnIndex;
			_lbl = lbl;
			_lbl.Text = "";
			_dgv.KeyPress += _dgv_KeyPress;
		}

		private void _dgv_KeyPress(object? sender, KeyPressEventArgs e)
		{
			// Tab, Space, Enter and other control keys keep their meaning in the grid.
			if (char.IsControl(e.KeyChar) && e.KeyChar != '\b' || (e.KeyChar == ' ' && _typed.Length == 0))
				return;

			if ((DateTime.Now - _lastKey).TotalMilliseconds > TypeDelayMs)
				_typed = "";
			_lastKey = DateTime.Now;

			_typed = e.KeyChar == '\b' ? (_typed.Length > 0 ? _typed.Substring(0, _typed.Length - 1) : "") : _typed + e.KeyChar;
			_lbl.Text = _typed;
			e.Handled = true;
			if (_typed.Length == 0)
				return;

			foreach (DataGridViewRow row in _dgv.Rows)
			{
				if (row.Visible && row.Cells[_col].Value is string s && s.StartsWith(_typed, StringComparison.CurrentCultureIgnoreCase))
				{
					_dgv.ClearSelection();
					_dgv.CurrentCell = row.Cells[_col];
					row.Selected = true;
					return;
				}
			}
		}
	}
}
