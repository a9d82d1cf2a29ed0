/*
 * Keeps the shared settings object in step with the option controls, and builds and maintains the
 * series grid. Most option handlers copy their control's value into Global.settings when settings
 * exist. Some also reschedule the next favorites check, keep paired minimum and maximum values
 * ordered, or parse a name template before storing it. InitSeries builds the series grid once: a
 * DataTable keyed by series id, viewed through a DataView and BindingSource, with helper objects
 * for filtering, type search and sorting. Grid edits write back to the Series, save it and update
 * the download queue, and selecting a row starts 200 ms timers that load chapters and the cover.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using static PoliteMangadexDL.RTLog;

using PoliteMangadexDL.UIElements;

namespace PoliteMangadexDL.Forms;

public partial class MainForm : Form
{
	/// <summary>
	/// Callback for the scheduled favorites check. It does nothing when no database is loaded.
	/// Otherwise it resets _nextFindTime to Global.NoTime and logs the run. If the second jiggle
	/// option is on and the window is in the normal state, it repositions the form. The move goes
	/// through Global.InvokeIfRequired, so the form is touched by way of that helper rather than
	/// directly from this callback. The search itself comes last.
	/// </summary>
	private void _scheduleCb(object state)
	{
		if(Global.db == null) return;
		_nextFindTime = Global.NoTime;

		Log.Append(ELevel.NORMAL, "Running scheduled check");

		// Bring to front.
		if(Global.settings != null && Global.settings.winJiggle2 && WindowState == FormWindowState.Normal)
		{
			_noticeMove = false;
			// Apply gets the jiggle flag and the sizes 800 and 400. Inside the delegate, settings
			// is read again with ?. because the delegate is a separate piece of code from the
			// check above.
			Global.InvokeIfRequired(this, delegate
							{
								Global.settings?.formPos.Apply(this,
									Global.settings.winJiggle2, 800, 400);
							}
						);
			_noticeMove = true;
		}

		_dlQueue.FindNewFavorites(true);
	}

	/// <summary>
	/// The combo's index is cast straight to Settings.eStart, so the item order in the combo must
	/// match the enum's value order.
	/// </summary>
	private void cbStartup_SelectedIndexChanged(object sender, EventArgs e)
	{if(Global.settings != null) Global.settings.start = (Settings.eStart)cbStartup.SelectedIndex;}
	/// <summary>
	/// The flag is stored before _scheduleNextFind runs, so the rescheduling sees the new value.
	/// The hours handler below uses the same order.
	/// </summary>
	private void cbSchedule_CheckedChanged(object sender, EventArgs e)
	{
		if(Global.settings != null) Global.settings.doSchedule = cbSchedule.Checked;
		_scheduleNextFind();
	}
	private void udScheduleHours_ValueChanged(object sender, EventArgs e)
	{
		if(Global.settings != null) Global.settings.scheduleHours = (int)udScheduleHours.Value;
		_scheduleNextFind();
	}
	/// <summary>
	/// Keeps delayMin &lt;= delayMax by raising the maximum. For example, with max 5, setting min
	/// to 10 makes both 10. Writing udDelayMax.Value fires that control's handler, which then finds
	/// max &gt;= min and changes nothing more.
	/// </summary>
	private void UdMinDelay_ValueChanged(object sender, EventArgs e)
	{
		if(Global.settings != null) Global.settings.delayMin = (int)udDelayMin.Value;
		if(Global.settings != null && Global.settings.delayMin > Global.settings.delayMax)
		{
			Global.settings.delayMax = Global.settings.delayMin;
			udDelayMax.Value = Global.settings.delayMax;
		}
	}
	/// <summary>
	/// Mirror of the minimum handler. With min 10, setting max to 4 lowers both to 4, and the
	/// nested minimum handler stops because the values now agree.
	/// </summary>
	private void UdMaxDelay_ValueChanged(object sender, EventArgs e)
	{
		if(Global.settings != null) Global.settings.delayMax = (int)udDelayMax.Value;
		if(Global.settings != null && Global.settings.delayMax < Global.settings.delayMin)
		{
			Global.settings.delayMin = Global.settings.delayMax;
			udDelayMin.Value = Global.settings.delayMin;
		}
	}
	private void udNewPri_ValueChanged(object sender, EventArgs e)
	{if(Global.settings != null) Global.settings.newPri = (int)udNewPri.Value;}
	private void udNewPriH_ValueChanged(object sender, EventArgs e)
	{if(Global.settings != null) Global.settings.newPriH = (int)udNewPriH.Value;}
	private void cbJiggleWindow1_CheckedChanged(object sender, EventArgs e)
	{if(Global.settings != null) Global.settings.winJiggle1 = cbJiggleWindow1.Checked;}
	private void cbJiggleWindow2_CheckedChanged(object sender, EventArgs e)
	{if(Global.settings != null) Global.settings.winJiggle2 = cbJiggleWindow2.Checked;}
	/// <summary>
	/// When the two controls cross, their values are swapped. Each assignment fires a ValueChanged
	/// handler, which finds the pair ordered and only stores its own side. For example, min 30 and
	/// max 20 end as min 20 and max 30, and both settings get stored. The maximum handler below
	/// works the same way.
	/// </summary>
	private void udJiggleMin_ValueChanged(object sender, EventArgs e)
	{
		if(udJiggleMin.Value > udJiggleMax.Value)
			(udJiggleMin.Value, udJiggleMax.Value) = (udJiggleMax.Value, udJiggleMin.Value);
		if(Global.settings != null) Global.settings.winJiggleMin = (int)udJiggleMin.Value;
	}
	private void udJiggleMax_ValueChanged(object sender, EventArgs e)
	{
		if(udJiggleMin.Value > udJiggleMax.Value)
			(udJiggleMin.Value, udJiggleMax.Value) = (udJiggleMax.Value, udJiggleMin.Value);
		if(Global.settings != null) Global.settings.winJiggleMax = (int)udJiggleMax.Value;
	}

	private void cbPmdUpdate_CheckedChanged(object sender, EventArgs e)
	{if(Global.settings != null) Global.settings.pmdUpdate = cbPmdUpdate.Checked;}
	private void cbGetOldChapters_CheckedChanged(object sender, EventArgs e)
	{if(Global.settings != null) Global.settings.getOldChapters = cbGetOldChapters.Checked;}
	private void cbRetryErrors_CheckedChanged(object sender, EventArgs e)
	{if(Global.settings != null) Global.settings.retryErrors = cbRetryErrors.Checked;}
	private void udRetryTimes_ValueChanged(object sender, EventArgs e)
	{if(Global.settings != null) Global.settings.retryTimes = (int)udRetryTimes.Value;}

	/// <summary>
	/// The H and one-shot cover options can only be changed while covers are shown, but their
	/// stored values are left as they are.
	/// </summary>
	private void cbCovers_CheckedChanged(object sender, EventArgs e)
	{
		if(Global.settings != null) Global.settings.showCovers = cbShowCovers.Checked;
		cbShowCoversH.Enabled = cbShowCovers.Checked;
		cbShowCoversOneshot.Enabled = cbShowCovers.Checked;
	}
	private void cbShowCoversH_CheckedChanged(object sender, EventArgs e)
	{if(Global.settings != null) Global.settings.showCoversH = cbShowCoversH.Checked;}
	private void cbShowCoversOneshot_CheckedChanged(object sender, EventArgs e)
	{if(Global.settings != null) Global.settings.showCoversOneshot = cbShowCoversOneshot.Checked;}
	private void cbLimitCovers_CheckedChanged(object sender, EventArgs e)
	{if(Global.settings != null) Global.settings.limitCovers = cbLimitCovers.Checked;}
	private void udLimitCoverSize_ValueChanged(object sender, EventArgs e)
	{if(Global.settings != null) Global.settings.limitCoversSize = (int)udLimitCoverSize.Value;}

	/// <summary>
	/// Credentials are trimmed before storing, while the text box keeps exactly what was typed. The
	/// same holds for the password and API fields below.
	/// </summary>
	private void tbUsername_TextChanged(object sender, EventArgs e)
		{if(Global.settings != null) Global.settings.username = tbUsername.Text.Trim();}
	private void tbPassword_TextChanged(object sender, EventArgs e)
		{if(Global.settings != null) Global.settings.password = tbPassword.Text.Trim();}
	private void tbApiKeyName_TextChanged(object sender, EventArgs e)
		{if(Global.settings != null) Global.settings.apiKeyName = tbApiKeyName.Text.Trim();}
	private void tbApiSecret_TextChanged(object sender, EventArgs e)
		{if(Global.settings != null) Global.settings.apiSecret = tbApiSecret.Text.Trim();}

	/// <summary>
	/// The directory is stored untrimmed. The browse button below fills this box, so a chosen
	/// folder reaches settings through this handler.
	/// </summary>
	private void tbDirectory_TextChanged(object sender, EventArgs e)
		{if(Global.settings != null) Global.settings.saveDir = tbDirectory.Text;}
	private void cbNoTilde_CheckedChanged(object sender, EventArgs e)
		{if(Global.settings != null) Global.settings.noTilde = cbNoTilde.Checked;}
	private void cbChapInitialPad_CheckedChanged(object sender, EventArgs e)
		{if(Global.settings != null) Global.settings.chapInitialPad = cbChapInitialPad.Checked;}
	private void cbExecute_CheckedChanged(object sender, EventArgs e)
		{if(Global.settings != null) Global.settings.execute = cbExecute.Checked;}
	/// <summary>
	/// Parses the command template with a fresh NameFormatter. Only a successful parse stores the
	/// text and replaces Global.executeFormatter. A half-typed invalid template keeps the previous
	/// command and formatter, and only the error label changes. lblNameErr is shared with the
	/// save-name handlers, so a successful parse here also clears a message they set.
	/// </summary>
	private void tbExecute_TextChanged(object sender, EventArgs e)
	{
		NameFormatter fmt = new(null);
		try
		{
			fmt.Parse(tbExecute.Text);
			if(Global.settings != null) Global.settings.executeCmd = tbExecute.Text;
			lblNameErr.Text = "";
			Global.executeFormatter = fmt;
		}
		catch(NameFormatter.NameFormatterException ex)
		{
			lblNameErr.Text = ex.Message;
		}
	}
	/// <summary>
	/// The dialog opens at the current saveDir. On OK with a non-blank path, the text box is set
	/// and its TextChanged handler stores the value. Cancelling changes nothing.
	/// </summary>
	private void btnDirectory_Click(object sender, EventArgs e)
	{
		FolderBrowserDialog fbd = new()
		{
			Description = "Choose directory for saved chapters",
			ShowNewFolderButton = true,
			SelectedPath = Global.settings?.saveDir,
		};
		if(fbd.ShowDialog() == DialogResult.OK && !String.IsNullOrWhiteSpace(fbd.SelectedPath))
			tbDirectory.Text = fbd.SelectedPath;
	}
	private void tbHDirectory_TextChanged(object sender, EventArgs e)
		{if(Global.settings != null) Global.settings.saveHDir = tbHDirectory.Text;}
	private void btnHDirectory_Click(object sender, EventArgs e)
	{
		FolderBrowserDialog fbd = new()
		{
			Description = "Choose directory for saved H chapters",
			ShowNewFolderButton = true,
			SelectedPath = Global.settings?.saveHDir,
		};
		if(fbd.ShowDialog() == DialogResult.OK && !String.IsNullOrWhiteSpace(fbd.SelectedPath))
			tbHDirectory.Text = fbd.SelectedPath;
	}
	/// <summary>
	/// Stores the combo's display text, not its index.
	/// </summary>
	private void cbFormat_SelectedIndexChanged(object sender, EventArgs e)
		{if(Global.settings != null) Global.settings.saveFormat = cbFormat.Text;}
	/// <summary>
	/// Same parse-then-commit pattern as the execute template. Settings.saveName and
	/// Global.nameFormatter change only when the template parses.
	/// </summary>
	private void tbName_TextChanged(object sender, EventArgs e)
	{
		NameFormatter fmt = new(null);
		try
		{
			fmt.Parse(tbName.Text);
			if(Global.settings != null) Global.settings.saveName = tbName.Text;
			lblNameErr.Text = "";
			Global.nameFormatter = fmt;
		}
		catch(NameFormatter.NameFormatterException ex)
		{
			lblNameErr.Text = ex.Message;
		}
	}
	private void tbHName_TextChanged(object sender, EventArgs e)
	{
		// Unlike the other two templates, blank text is accepted here and means no separate H
		// naming.
		NameFormatter fmt = new(null);
		try
		{
			// A blank H name clears the H formatter and the stored hSaveName; any error label from
			// before stays as it is.
			if(String.IsNullOrWhiteSpace(tbHName.Text))
			{
				Global.hNameFormatter = null;
				if(Global.settings != null) Global.settings.hSaveName = "";
			}
			else
			{
				fmt.Parse(tbHName.Text);
				if(Global.settings != null) Global.settings.hSaveName = tbHName.Text;
				lblNameErr.Text = "";
				Global.hNameFormatter = fmt;
			}
		}
		catch(NameFormatter.NameFormatterException ex)
		{
			lblNameErr.Text = ex.Message;
		}
	}
	private void cbRenameFolder_CheckedChanged(object sender, EventArgs e)
		{if(Global.settings != null) Global.settings.renameFolder = cbRenameFolder.Checked;}
	private void cbNoNameChanges_CheckedChanged(object sender, EventArgs e)
		{if(Global.settings != null) Global.settings.noNameChanges = cbNoNameChanges.Checked;}
	private void cbSkipGifs_CheckedChanged(object sender, EventArgs e)
		{if(Global.settings != null) Global.settings.skipGifs = cbSkipGifs.Checked;}

	private void cbDontAddToQueue_CheckedChanged(object sender, EventArgs e)
		{if(Global.settings != null) Global.settings.dontAddToQueue = cbDontAddToQueue.Checked;}
	private void cbCheckSeries_CheckedChanged(object sender, EventArgs e)
	{if(Global.settings != null) Global.settings.checkSeries = cbCheckSeries.Checked;}
	private void udCheckSeries_ValueChanged(object sender, EventArgs e)
		{updateCheckSeriesWhen();}
	private void listCheckSeries_SelectedIndexChanged(object sender, EventArgs e)
		{updateCheckSeriesWhen();}
	/// <summary>
	/// Builds checkSeriesWhen as the number, a comma, and one letter of "dwm" picked by the list
	/// index. For example, value 3 with index 1 gives "3,w". calcCheckSeriesDays runs after the
	/// string is stored, so it sees the new value.
	/// </summary>
	private void updateCheckSeriesWhen()
	{
		if(Global.settings != null)
			Global.settings.checkSeriesWhen = $"{udCheckSeries.Value},{"dwm"[listCheckSeries.SelectedIndex]}";
		Global.settings?.calcCheckSeriesDays();
	}

	private void cbSkipLastColor_CheckedChanged(object sender, EventArgs e)
		{if(Global.settings != null) Global.settings.skipLastColor = cbSkipLastColor.Checked;}
	private void udSkipLastColor_ValueChanged(object sender, EventArgs e)
		{if(Global.settings != null) Global.settings.skipLastColorPages = (int)udSkipLastColor.Value;}

	/// <summary>
	/// The link label's own text is the target and is opened through the shell. If that fails, the
	/// error and the address are logged so the user can open it by hand.
	/// </summary>
	private void linkLabelSignup_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e)
	{
		try
		{
			_ = Process.Start(new ProcessStartInfo {FileName = linkLabelSignup.Text, UseShellExecute = true});
		}
		catch(Exception ex)
		{
			Log.Append(ELevel.ERROR, "Can't launch browser: {0}", ex.Message);
			Log.Append(ELevel.NORMAL, "  Go to {0}", linkLabelSignup.Text);
		}
	}

	///////////////////
	// SERIES SUBTAB //
	///////////////////
	private void InitSeries()
	{
		// Builds the series tab once. _initedSeries is also checked by SetSeriesPriority,
		// UpdateSeriesGrid and SelectSeriesAndChapter before they touch _dtSeries, which exists
		// only after this runs.
		if(_initedSeries) return;
		_initedSeries = true;
		if(Global.db != null)
		{
			// lbLog is refreshed so the message is painted before the load below runs on this
			// thread.
			Log.Append(ELevel.NORMAL, $"Loading: {Global.db.GetAllSeriesCount():N0} Series on First View");
			lbLog.Refresh();
		}
		btnClearSeriesFilter.BringToFront();

		SeriesUpdateThemeColors();

		// Set double buffer for series list.
		_ = typeof(DataGridView).InvokeMember("DoubleBuffered",
						BindingFlags.Instance | BindingFlags.NonPublic |
						BindingFlags.SetProperty, null, dgvSeries, [true]);
		// The grid keeps its own predefined columns, such as colSeriesName and colSeriesPriority,
		// instead of adding one for each DataTable column.
		dgvSeries.AutoGenerateColumns = false;
		dgvSeries.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
		dgvSeries.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
		dgvSeries.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.AutoSizeToFirstHeader;
		dgvSeries.AllowUserToResizeRows = false;

		_dtSeries = new DataTable();
		// Id is the primary key, which makes Rows.Find(series.id) work. Adding a second row with
		// the same id raises a ConstraintException.
		_dtSeries.CaseSensitive = false;
		dtSeriesId = _dtSeries.Columns.Add("Id", typeof(string));
		_dtSeries.PrimaryKey = [dtSeriesId];
		// This column holds the Series object itself, so the formatting and edit handlers can get
		// from a grid row back to the series.
		dtSeriesSeries = _dtSeries.Columns.Add("Series", typeof(Database.Series));
		dtSeriesFavorite = _dtSeries.Columns.Add("Favorite", typeof(bool));
		// Priority is a string column. DgvSeries_CellValueChanged parses it back with
		// Int32.TryParse.
		dtSeriesPriority = _dtSeries.Columns.Add("Priority", typeof(string));
		dtSeriesOneshot = _dtSeries.Columns.Add("Oneshot", typeof(bool));
		dtSeriesH = _dtSeries.Columns.Add("H", typeof(bool));
		dtSeriesCustomSave = _dtSeries.Columns.Add("CustomSave", typeof(bool));
		dtSeriesName = _dtSeries.Columns.Add("Name", typeof(string));
		dtSeriesLastUpdate = _dtSeries.Columns.Add("LastUpdate", typeof(DateTime));

		_dvSeries = new DataView(_dtSeries);
		// The view starts with the same filter prefix that is later given to the filter box, so
		// both begin with the same visible rows.
		_dvSeries.RowFilter = _GetSeriesFilterPfx();
		_bsSeries = new BindingSource();
		_bsSeries.DataSource = _dvSeries;
		_bsSeries.Sort = "Name ASC";

		Refresh();          // Doesn't help by itself.
		// The table is filled before it is bound to the grid, so the rows arrive in one step
		// rather than as a series of grid updates.
		_loadSeriesDgv();
		dgvSeries.DataSource = _bsSeries;

		// Setup fonts for series rows.
		_favoriteFont = dgvSeries.Font;
		// The strikeout font is derived from the grid font. CellFormatting uses it for unfavorited
		// rows and for favorited one-shots with a positive priority.
		_unFavoriteFont = new Font(_favoriteFont, FontStyle.Strikeout);

		seriesFilterBox = new DgvFilterBox(tbFilterSeries, btnClearSeriesFilter, _dvSeries, _bsSeries,
							"Name", _GetSeriesFilterPfx());
		seriesTypeSearch = new DgvTypeSearch(dgvSeries, colSeriesName.Index, lblSeriesTypeSearch);
		List<KeyValuePair<DataGridViewColumn, bool>> sortList =
			[
				new KeyValuePair<DataGridViewColumn, bool>(colSeriesName, true)
			];
		// The sorter starts with the name column flagged true.
		seriesSort = new DgvMultiSort(dgvSeries, _bsSeries, null);
		seriesSort.SetSortOrder(sortList);

		// The handlers are attached only after binding and loading, so the initial fill does not
		// fire them.
		dgvSeries.CurrentCellDirtyStateChanged += DgvSeries_CurrentCellDirtyStateChanged;
		dgvSeries.CellValueChanged += DgvSeries_CellValueChanged;
		dgvSeries.CellFormatting += DgvSeries_CellFormatting;
		dgvSeries.Enter += DgvSeries_Enter;
		dgvSeries.Leave += DgvSeries_Leave;

		// Filter
		tbFilterSeries.KeyDown += tbFilterSeries_KeyDown;
	}
	private void btnClearFilter_Click(object sender, EventArgs e)
		{tbFilterSeries.Text = "";}
	/// <summary>
	/// Escape clears the filter, and SuppressKeyPress keeps the key from being processed further by
	/// the box.
	/// </summary>
	private void tbFilterSeries_KeyDown(object? sender, KeyEventArgs e)
	{
		if(e.KeyCode == Keys.Escape)
		{
			tbFilterSeries.Text = "";
			e.SuppressKeyPress = true;
		}
	}

	// This will only update the colors of the grid. The caller needs to handle the tab's colors.
	private void SeriesUpdateThemeColors()
	{
		// Does nothing without a theme. The selection starts with the inactive colors, and Enter
		// and Leave switch between the active and inactive pair.
		if(Global.theme == null) return;

		// Backcolor is for grid cell filling.
		dgvSeries.BackgroundColor = Global.theme[eThemeItems.list].bg;
		dgvSeries.GridColor = Global.theme[eThemeItems.grid].fg;
		dgvSeries.DefaultCellStyle.SelectionForeColor = Global.theme[eThemeItems.inactSelect].fg;
		dgvSeries.DefaultCellStyle.SelectionBackColor = Global.theme[eThemeItems.inactSelect].bg;

		// Colors for header columns
		dgvSeries.EnableHeadersVisualStyles = false;

		// Center.
		_ = AlignedColumnHeaderCell.CenterDgvCbCols(dgvSeries, true, true);

		foreach(DataGridViewColumn col in dgvSeries.Columns)
		{
			col.HeaderCell.Style.ForeColor = Global.theme[eThemeItems.list].fg;
			col.HeaderCell.Style.BackColor = Global.theme[eThemeItems.list].bg;
		}
	}
	
	/// <summary>
	/// Refills the table from the database. Rows.Add takes its values by position, so this list
	/// must follow the column order set up in InitSeries. The priority goes in as a string to match
	/// its column, and CustomSave is true when saveName is not blank. Position 0 selects the first
	/// row of the sorted, filtered view.
	/// </summary>
	private void _loadSeriesDgv()
	{
		_dtSeries.Rows.Clear();
		if(Global.db != null)
		{
			foreach(Database.Series series in Global.db.GetAllSeries())
			{
				_dtSeries.Rows.Add(
						series.id,
						series,
						series.favorite,
						series.priority.ToString(),
						series.oneshot,
						series.h,
						!String.IsNullOrWhiteSpace(series.saveName),
						series.showName,
						series.lastUpdate
					);
			}
			if(_bsSeries.Count > 0) _bsSeries.Position = 0;
		}
	}

	/// <summary>
	/// Chooses colors per cell. An unfavorited series always gets the done colors with strikeout,
	/// whatever its priority. For a favorite, priority 0 gives the list colors, and -2 gives the
	/// low-priority colors. Priority 3 gives the high-priority colors, or, for a one-shot, the grid
	/// colors with strikeout. The priority cell always uses the list colors and keeps the default
	/// font.
	/// </summary>
	private void DgvSeries_CellFormatting(object? sender, DataGridViewCellFormattingEventArgs e)
	{
		if(Global.theme == null || e.RowIndex < 0) return;

		if(dgvSeries.Rows[e.RowIndex].DataBoundItem is not DataRowView drv) return;
		if(drv.Row[dtSeriesSeries.Ordinal] is not Database.Series series) return;

		// Don't care about the priority column.
		if(e.ColumnIndex == colSeriesPriority.Index)
		{
			e.CellStyle.ForeColor = Global.theme[eThemeItems.list].fg;
			e.CellStyle.BackColor = Global.theme[eThemeItems.list].bg;
			return;
		}

		// Set favorites colors, bold, and strikeout.
		if(!series.favorite)
		{
			e.CellStyle.ForeColor = Global.theme[eThemeItems.done].fg;
			e.CellStyle.BackColor = Global.theme[eThemeItems.done].bg;
			e.CellStyle.Font = _unFavoriteFont;
		}
		else
		{
			if(series.priority == 0)
			{
				e.CellStyle.ForeColor = Global.theme[eThemeItems.list].fg;
				e.CellStyle.BackColor = Global.theme[eThemeItems.list].bg;
				e.CellStyle.Font = _favoriteFont;
			}
			else if(series.priority < 0)
			{
				e.CellStyle.ForeColor = Global.theme[eThemeItems.loPri].fg;
				e.CellStyle.BackColor = Global.theme[eThemeItems.loPri].bg;
				e.CellStyle.Font = _favoriteFont;
			}
			else if(series.oneshot)
			{
				e.CellStyle.ForeColor = Global.theme[eThemeItems.grid].fg;
				e.CellStyle.BackColor = Global.theme[eThemeItems.grid].bg;
				e.CellStyle.Font = _unFavoriteFont;
			}
			else
			{
				e.CellStyle.ForeColor = Global.theme[eThemeItems.hiPri].fg;
				e.CellStyle.BackColor = Global.theme[eThemeItems.hiPri].bg;
				e.CellStyle.Font = _favoriteFont;
			}
		}
	}
	private void DgvSeries_Enter(object? sender, EventArgs e)
	{
		// Focusing the grid switches the selection to the active select colors, and leaving it
		// restores the inactive pair.
		if(Global.theme == null) return;
		dgvSeries.DefaultCellStyle.SelectionForeColor = Global.theme[eThemeItems.select].fg;
		dgvSeries.DefaultCellStyle.SelectionBackColor = Global.theme[eThemeItems.select].bg;
	}
	private void DgvSeries_Leave(object? sender, EventArgs e)
	{
		if(Global.theme == null) return;
		dgvSeries.DefaultCellStyle.SelectionForeColor = Global.theme[eThemeItems.inactSelect].fg;
		dgvSeries.DefaultCellStyle.SelectionBackColor = Global.theme[eThemeItems.inactSelect].bg;
	}
	private void DgvSeries_CurrentCellDirtyStateChanged(object? sender, EventArgs e)
	{
		// A priority edit is committed at once, so CellValueChanged fires without leaving the
		// cell. An edit of the CustomSave check box is cancelled, because that value is set only
		// through the dialog in DgvSeries_CellContentClick.
		if(dgvSeries.CurrentCellAddress.X == colSeriesPriority.Index && dgvSeries.IsCurrentCellDirty)
			dgvSeries.CommitEdit(DataGridViewDataErrorContexts.Commit);
		else if(dgvSeries.CurrentCellAddress.X == colSeriesCustomSave.Index && dgvSeries.IsCurrentCellDirty)
			dgvSeries.CancelEdit();
	}
	public void SetSeriesPriority(Database.Series series, int priority)
	{
		// The priority is clamped to -5..5, so 9 becomes 5 and -7 becomes -5. An unchanged
		// priority returns before anything is saved or sent to the queue. The grid row is only
		// updated once the table exists, and it gets the clamped value as a string.
		priority = Math.Min(5, Math.Max(priority, -5));
		if(series.priority == priority) return;

		if(_initedSeries)
		{
			if(_dtSeries.Rows.Find(series.id) is DataRow row)
				row[dtSeriesPriority.Ordinal] = priority.ToString();
		}
		series.priority = priority;
		Global.db?.SaveSeries(series);
		_dlQueue.UpdateSeries(series);
	}

	private void DgvSeries_CellValueChanged(object? sender, DataGridViewCellEventArgs e)
	{
		if(e.RowIndex >= 0)
		{
			if(dgvSeries.Rows[e.RowIndex].DataBoundItem is not DataRowView drv) return;
			if(drv["Series"] is not Database.Series series) return;
			if(e.ColumnIndex == colSeriesPriority.Index)
			{
				// Text that does not parse as an integer leaves the series untouched.
				if(Int32.TryParse((string)drv[dtSeriesPriority.Ordinal], out int pri))
					SetSeriesPriority(series, pri);
			}
			else if(e.ColumnIndex == colSeriesH.Index)
			{
				// The check box value is compared with the stored flag. The rename callback is
				// given the new flag, !series.h, before series.h is flipped, and the change is
				// then saved and sent to the queue.
				bool h = (bool)drv[dtSeriesH.Ordinal];
				if(h != series.h)
				{
					Global.renameSeriesFolder?.Invoke(series, series.showName, !series.h);
					series.h = !series.h;
					Global.db?.SaveSeries(series);
					_dlQueue.UpdateSeries(series);
				}
			}
		}
	}

	private void DgvSeries_CellContentClick(object? sender, DataGridViewCellEventArgs e)
	{
		// Only clicks on a data row in the CustomSave column open the custom save name dialog.
		if(e.ColumnIndex != colSeriesCustomSave.Index) return;
		if(e.RowIndex < 0) return;

		if(dgvSeries.Rows[e.RowIndex].DataBoundItem is not DataRowView drv) return;
		if(drv[dtSeriesSeries.Ordinal] is not Database.Series series) return;

		// Lock to name particularities.
		string? oldName = series.saveName;
		CustomSaveName custName = new(series);

		ApplyColorsToForm(custName);
		Global.CenterForm(this, custName);

		// The save name is stored only when the dialog returns OK with a value different from the
		// one captured before it opened. Cancelling, or confirming the same name, writes nothing.
		if(custName.ShowDialog() == DialogResult.OK && custName.custom != oldName)
		{
			series.saveName = custName.custom;
			drv[dtSeriesCustomSave.Ordinal] = !String.IsNullOrWhiteSpace(custName.custom);
			Global.db?.SaveSeries(series);
		}
		// The click's toggle is dropped so the cell shows the stored state (Mono keeps showing it
		// after CancelEdit while the cell says its edit changed the value).
		if(dgvSeries[e.ColumnIndex, e.RowIndex] is IDataGridViewEditingCell cell) cell.EditingCellValueChanged = false;
		dgvSeries.CancelEdit();
		dgvSeries.InvalidateCell(e.ColumnIndex, e.RowIndex);
	}

	private void _updateSeriesRow(DataRow row)
	{
		// Copies the Series fields into an existing row. The Id and the Series object are left as
		// they are.
		if(row[dtSeriesSeries.Ordinal] is not Database.Series series) return;
		row[dtSeriesFavorite.Ordinal] = series.favorite;
		row[dtSeriesH.Ordinal] = series.h;
		row[dtSeriesPriority.Ordinal] = series.priority;
		row[dtSeriesOneshot.Ordinal] = series.oneshot;
		row[dtSeriesCustomSave.Ordinal] = !String.IsNullOrWhiteSpace(series.saveName);
		row[dtSeriesName.Ordinal] = series.showName;
		row[dtSeriesLastUpdate.Ordinal] = series.lastUpdate;
	}

	private void UpdateSeriesGrid(Database.Series series)
	{
		// Does nothing before the tab is built. Otherwise it updates the matching row, or adds one
		// in the same column order as _loadSeriesDgv for a series not yet listed.
		if(!_initedSeries) return;
		if(_dtSeries.Rows.Find(series.id) is DataRow row) _updateSeriesRow(row);
		else _dtSeries.Rows.Add(
						series.id,
						series,
						series.favorite,
						series.priority.ToString(),
						series.oneshot,
						series.h,
						!String.IsNullOrWhiteSpace(series.saveName),
						series.showName,
						series.lastUpdate
					);
	}

	internal void SelectSeriesAndChapter(Database.Series series, Database.Chapter? chapter)
	{
		bool newFilter = false;

		// Builds the tab on demand, then loosens the filters until the series can be shown.
		if(!_initedSeries) InitSeries();

		// Make sure this series isn't filtered out.
		if(!series.showName.Contains(tbFilterSeries.Text, StringComparison.InvariantCultureIgnoreCase))
		{
			tbFilterSeries.Text = "";
			newFilter = true;
		}
		if(!series.favorite && !cbShowUnfavorited.Checked)
		{
			cbShowUnfavorited.Checked = true;
			newFilter = true;
		}
		if(series.oneshot && !cbShowOneshots.Checked)
		{
			cbShowOneshots.Checked = true;
			newFilter = true;
		}
		// The filter prefix is applied again only when one of the three steps above changed
		// something.
		if(newFilter) seriesFilterBox.SetDvFilterPfx(_GetSeriesFilterPfx());

		// Find the row for this series.
		if(_dtSeries.Rows.Find(series.id) is not DataRow row) return;
		dgvSeries.ClearSelection();
		chapterRows.Clear();
		// The chapter to pick is stored before the row is moved to. The value 2 is passed to
		// SetDgvBsRow.To as it stands.
		_loadChapterSelect = chapter;

		SetDgvBsRow.To(dgvSeries, row, 2);
	}

	private void DgvSeries_SelectionChanged(object? sender, EventArgs e)
	{
		DataGridViewSelectedRowCollection rows = dgvSeries.SelectedRows;
		// With nothing selected, the chapter table is emptied and no cover load is started.
		if(rows.Count == 0)
		{
			_dtChapters.Rows.Clear();
			return;
		}
		if(rows[0].DataBoundItem is DataRowView rv && rv[dtSeriesSeries.Ordinal] is Database.Series series)
		{
			// One timer is created and then reused. Change(200, 0) restarts a single 200 ms
			// countdown with no repeat. For example, moving through three rows 50 ms apart loads
			// chapters only for the third, whose series is the last one written to
			// nextChaptersSeries.
			_loadChapterTimer ??= new System.Threading.Timer(_loadChapterCb);
			nextChaptersSeries = series;
			_ = _loadChapterTimer.Change(200, 0);
		}

		LoadCover();
	}
	/// <summary>
	/// Runs when the chapter timer fires and hands the work to LoadChapters.
	/// </summary>
	private void _loadChapterCb(Object? state)
		{LoadChapters();}

	private void LoadCover()
	{
		// Cover loading is skipped only when settings exist and covers are turned off. With no
		// settings object, the timer still starts. Like the chapter load, each call restarts one
		// 200 ms countdown.
		if(Global.settings != null && !Global.settings.showCovers) return;

		_loadCoverTimer ??= new System.Threading.Timer(_loadCoverCb);
		_ = _loadCoverTimer.Change(200, 0);
	}
}
