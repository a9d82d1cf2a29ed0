/*
 * Waits for typing in a filter text box to pause, then filters either a DataGridView, by hiding
 * rows, or a DataView, by rewriting its RowFilter. Each text change restarts a one-shot timer.
 * When the timer fires on a thread-pool thread, its work is passed to Global.InvokeIfRequired with
 * the text box. That work tints the box with the progNone theme colours while filtering and the
 * main colours afterwards. Escape and the clear button empty the box, which raises TextChanged and
 * so refilters through the same timer. The constructor used picks the mode, since each one sets
 * only the grid or only the view.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using PoliteMangadexDL.UIElements;

using static PoliteMangadexDL.Forms.MainForm;

namespace PoliteMangadexDL
{
	public class DgvFilterBox
	{
		readonly TextBox _tb;
		readonly RoundedButton _btnClear;
		readonly DataGridView _dgv;
		readonly int _dgvFilterCol;
		readonly ShowRowTest _dgvTest;
		readonly DataView _dv;
		readonly BindingSource _bs;
		readonly string _dvColName;

		/// <summary>
		/// Decides row visibility for a custom grid filter; it receives the lowercased filter text
		/// and returns true to show the row.
		/// </summary>
		public delegate bool ShowRowTest(string filter, DataGridViewRow row);
		private System.Threading.Timer _filterTimer;
		private const int SEARCH_DELAY_MS = 500;
		private DataGridViewAutoSizeColumnMode[] _normStates;
		private DataGridViewCell _cell;
		/// <summary>
		/// Fixed part of the RowFilter, ANDed ahead of the typed text; blank means no fixed part.
		/// </summary>
		private string _dvFilterPfx = "";

		// DataGridView filter constructor
		public DgvFilterBox(TextBox tbFilter, RoundedButton btnClear, DataGridView dgv, int filterCol, ShowRowTest test = null)
		{
			_tb = tbFilter;
			_btnClear = btnClear;
			_dgv = dgv;
			_dgvFilterCol = filterCol;
			_dgvTest = test;
			_normStates = Global.GetNormalDgvColumnStates(dgv);
			_filterTimer = new System.Threading.Timer(_filterTimerCb);
			constructorCommon();
		}

		// DataView filter constructor
		public DgvFilterBox(TextBox tbFilter, RoundedButton btnClear, DataView dv, BindingSource bs, string colName, string filterPfx="")
		{
			_tb = tbFilter;
			_btnClear = btnClear;
			_dv = dv;
			_bs = bs;
			_dvColName = colName;
			_dvFilterPfx = filterPfx;
			_filterTimer = new System.Threading.Timer(_filterTimerCb);
			constructorCommon();
			// The base filter is put (back) on the view: binding the view to a BindingSource clears
			// its RowFilter under Mono.
			_updateDvFilter();
		}

		private void constructorCommon()
		{
			_tb.KeyDown += _tb_KeyDown;
			_tb.TextChanged += _tb_TextChanged;
			_btnClear.Click += _btnClear_Click;
		}

		private void _btnClear_Click(object sender, EventArgs e)
		{
			_tb.Text = "";
		}

		private void _filterTimerCb(object state)
		{
			Global.InvokeIfRequired(_tb, delegate
			{
				if (Global.theme != null)
				{
					_tb.ForeColor = Global.theme[eThemeItems.progNone].fg;
					_tb.BackColor = Global.theme[eThemeItems.progNone].bg;
					_tb.Refresh();
				}

				if (_dgv != null)
				{
					// The current cell is saved and cleared first so that no row being hidden
					// holds it; it is put back only if its row is still visible afterwards.
					_cell = _dgv.CurrentCell;
					_dgv.CurrentCell = null;
					Global.PauseDgvUpdates(_dgv);

					if (string.IsNullOrWhiteSpace(_tb.Text))
					{
						foreach (DataGridViewRow r in _dgv.Rows)
						{
							r.Visible = true;
						}
					}
					else
					{
						string filter = _tb.Text.ToLower();

						if (_dgvTest != null)
						{
							foreach (DataGridViewRow r in _dgv.Rows)
							{
								r.Visible = _dgvTest(filter, r);
							}
						}
						else
						{
							foreach (DataGridViewRow r in _dgv.Rows)
							{
								// Rows whose filter cell holds no string, whether null or a
								// non-string value, stay visible whatever the filter.
								string val = r.Cells[_dgvFilterCol].Value as string;
								if (val == null)
								{
									r.Visible = true;
								}
								else
								{
									r.Visible = val.Contains(filter, StringComparison.CurrentCultureIgnoreCase);
								}
							}
						}
					}

					if (_normStates != null)
					{
						Global.ResumeDgvUpdates(_dgv, _normStates);
					}
					if (_cell != null && _cell.Visible)
					{
						_dgv.CurrentCell = _cell;
					}
				}
				else if (_dv != null)
				{
					_updateDvFilter();
				}

				if (Global.theme != null)
				{
					_tb.ForeColor = Global.theme[eThemeItems.main].fg;
					_tb.BackColor = Global.theme[eThemeItems.main].bg;
				}
			}
			);
		}

		/// <summary>
		/// Replaces the fixed prefix and reapplies the view filter at once, without the typing
		/// delay; in grid mode nothing happens, because _updateDvFilter returns early.
		/// </summary>
		public void SetDvFilterPfx(string pfx)
		{
			_dvFilterPfx = pfx;
			_updateDvFilter();
		}

		private void _updateDvFilter()
		{
			if (_dv == null || _bs == null)
			{
				return;
			}

			Global.InvokeIfRequired(_tb, delegate
			{				
				object cur = _bs.Current;
				// Quotes are doubled, and LIKE wildcards and brackets are wrapped in brackets, so
				// typed text matches literally: it's 50% becomes it''s 50[%], giving colName LIKE
				// '%it''s 50[%]%'.
				string nameFilter = System.Text.RegularExpressions.Regex.Replace(_tb.Text.Replace("'", "''"), @"[\[\]*%]", "[$0]");

				var filters = new List<string>();
				if (!string.IsNullOrWhiteSpace(_dvFilterPfx))
				{
					filters.Add(_dvFilterPfx);
				}
				if (!string.IsNullOrWhiteSpace(nameFilter))
				{
					filters.Add(_dvColName + " LIKE '%" + nameFilter + "%'");
				}

				// With both parts the filter reads prefix AND column LIKE; with neither it is an
				// empty string, which shows every row.
				_dv.RowFilter = string.Join(" AND ", filters);

				// Don't let the current row change on build/change filter unless it's off the screen. (For changing categories after check for updates.)
				if (cur != null)
				{
					int c = _bs.IndexOf(cur);
					if (c >= 0)
					{
						_bs.Position = c;
					}
				}
			}
			);
		}

		private void _tb_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode != Keys.Escape) return;
			_tb.Text = "";
			// SuppressKeyPress keeps the Escape key from reaching the box after the text is
			// cleared.
			e.SuppressKeyPress = true;
		}

		private void _tb_TextChanged(object sender, EventArgs e)
		{
			// Each keystroke pushes the single firing 500 ms further out, so filtering runs once
			// after typing pauses; a period of 0 makes the timer fire only once.
			_filterTimer.Change(SEARCH_DELAY_MS, 0);
		}
	}
}
