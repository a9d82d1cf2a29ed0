/*
 * Handles the Authors tab, the Chapters grid of the Series tab, and the site events that update
 * them. Author rows keep the Author object in an "Author" column; ignore and favorite are kept
 * mutually exclusive in cell edits and menu actions, and each change is saved. InitChapters builds
 * the chapters table once, with hidden numeric sort columns behind a DataView, a BindingSource and
 * a multi-column sorter. chapterRows maps chapter ids to rows for fast updates, and
 * chaptersChangeIgnore stops CellValueChanged from saving while code writes rows. LoadChapters
 * loads the pending series under a try-lock and restarts when another series is picked mid-load.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using static PoliteMangadexDL.Database;

using static PoliteMangadexDL.RTLog;

namespace PoliteMangadexDL.Forms {
	public partial class MainForm : Form {
		/// <summary>
		/// Does nothing until a theme exists.
		/// </summary>
		private void AuthorsUpdateThemeColors() {
			if (Global.theme == null) {
				return;
			}

			dgvAuthors.BackgroundColor = Global.theme[eThemeItems.list].bg;
			dgvAuthors.GridColor = Global.theme[eThemeItems.grid].fg;

			dgvAuthors.DefaultCellStyle.SelectionForeColor = Global.theme[eThemeItems.inactSelect].fg;
			dgvAuthors.DefaultCellStyle.SelectionBackColor = Global.theme[eThemeItems.inactSelect].bg;

			// Header style colors take effect only when header visual styles are off.
			dgvAuthors.EnableHeadersVisualStyles = false;

			UIElements.AlignedColumnHeaderCell.CenterDgvCbCols(dgvAuthors, true, true);

			foreach(DataGridViewColumn col in dgvAuthors.Columns) {
				col.HeaderCell.Style.ForeColor = Global.theme[eThemeItems.list].fg;
				col.HeaderCell.Style.BackColor = Global.theme[eThemeItems.list].bg;
			}
		}

		/// <summary>
		/// Ignored authors are painted in the error colors and all others in list colors. Rows
		/// whose bound item is not an Author row keep their default style.
		/// </summary>
		private void DgvAuthors_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e) {
			if (Global.theme == null || e.RowIndex < 0) {
				return;
			}

			if (dgvAuthors.Rows[e.RowIndex].DataBoundItem is not DataRowView drv || drv.Row["Author"] is not Author author) {
				return;
			}

			if (author.ignore) {
				e.CellStyle.ForeColor = Global.theme[eThemeItems.error].fg;
				e.CellStyle.BackColor = Global.theme[eThemeItems.error].bg;
				return;
			}

			e.CellStyle.ForeColor = Global.theme[eThemeItems.list].fg;
			e.CellStyle.BackColor = Global.theme[eThemeItems.list].bg;
		}

		/// <summary>
		/// Reloads every author from the database. The Rows.Add values follow the table's column
		/// order: id, Author, Deleted, Ignore, Favorite, Name.
		/// </summary>
		private void _loadAuthorsDgv() {
			_dtAuthors.Rows.Clear();
			if (Global.db != null) {
				foreach (Author author in Global.db.GetAllAuthors()) {
					_dtAuthors.Rows.Add(author.id, author, author.deleted, author.ignore, author.favorite,
						author.name ?? "<unknown>"
					);
				}

				// The first row is made current when there is any.
				if (_bsAuthors.Count > 0) {
					_bsAuthors.Position = 0;
				}
			}

			// Removing before adding keeps repeated reloads from subscribing the handler twice.
			dgvAuthors.CellValueChanged -= DgvAuthors_CellValueChanged;
			dgvAuthors.CellValueChanged += DgvAuthors_CellValueChanged;
		}

		private void btnClearAuthorsFilter_Click(object sender, EventArgs e) {
			tbFilterAuthors.Text = "";
		}

		private void tbFilterAuthor_KeyDown(object sender, KeyEventArgs e) {
			// Escape clears the filter, and the key press is suppressed so it goes no further.
			if (e.KeyCode == Keys.Escape) {
				tbFilterAuthors.Text = "";
				e.SuppressKeyPress = true;
			}
		}

		private void dgvAuthors_KeyPress(object sender, KeyPressEventArgs e) {
			// Tab jumps from the grid to the filter box instead of moving between cells.
			if (e.KeyChar == '\t') {
				tbFilterAuthors.Focus();
				e.Handled = true;
			}
		}

		private void DgvAuthors_CellMouseUp(object sender, DataGridViewCellMouseEventArgs e) {
			// Checkbox edits are committed on mouse up, so CellValueChanged fires at once instead
			// of when the cell is left.
			if (e.ColumnIndex == colAuthorsIgnore.Index || e.ColumnIndex == colAuthorsFavorite.Index) {
				dgvAuthors.EndEdit();
			}
		}

		/// <summary>
		/// Only the Ignore and Favorite columns are handled. Setting one clears the other on both
		/// the Author and the row, then the Author is saved.
		/// </summary>
		private void DgvAuthors_CellValueChanged(object sender, DataGridViewCellEventArgs e) {
			if (e.RowIndex < 0) {
				return;
			}

			if (dgvAuthors.Rows[e.RowIndex].DataBoundItem is not DataRowView rowView || rowView.Row["Author"] is not Author author) {
				return;
			}

			if (e.ColumnIndex == colAuthorsIgnore.Index) {
				author.ignore = (bool)rowView["Ignore"];
				if (author.ignore && author.favorite) {
					author.favorite = false;
					rowView["Favorite"] = false;
				}
			}
			else if (e.ColumnIndex == colAuthorsFavorite.Index) {
				author.favorite = (bool)rowView["Favorite"];
				if (author != null && author.favorite && author.ignore) {
					author.ignore = false;
					rowView["Ignore"] = false;
				}
			}
			else {
				return;
			}

			Global.db?.SaveAuthor(author);
		}

		private void dgvAuthors_Enter(object sender, EventArgs e) {
			if (Global.theme != null) {
				dgvAuthors.DefaultCellStyle.SelectionForeColor = Global.theme[eThemeItems.select].fg;
				dgvAuthors.DefaultCellStyle.SelectionBackColor = Global.theme[eThemeItems.select].bg;
			}
		}

		private void dgvAuthors_Leave(object sender, EventArgs e) {
			if (Global.theme != null) {
				dgvAuthors.DefaultCellStyle.SelectionForeColor = Global.theme[eThemeItems.inactSelect].fg;
				dgvAuthors.DefaultCellStyle.SelectionBackColor = Global.theme[eThemeItems.inactSelect].bg;
			}
		}

		/// <summary>
		/// Copies an Author's flags and name into its existing row.
		/// </summary>
		private static void _updateAuthorsRow(DataRow row) {
			if (row["Author"] is not Author author) {
				return;
			}

			row["Deleted"] = author.deleted;
			row["Ignore"] = author.ignore;
			row["Favorite"] = author.favorite;
			row["Name"] = author.name;
		}

		/// <summary>
		/// Before the Authors tab is set up the table is not shown, so updates are dropped.
		/// Rows.Find looks the author up by the table's primary key; unknown authors get a new row
		/// in the same column order as _loadAuthorsDgv.
		/// </summary>
		private void UpdateAuthorGrid(Author author) {
			if (!_initedAuthors) {
				return;
			}

			DataRow row = _dtAuthors.Rows.Find(author.id);
			if (row != null) {
				_updateAuthorsRow(row);
			}
			else {
				_dtAuthors.Rows.Add(author.id, author, author.deleted, author.ignore, author.favorite,
					author.name ?? "<unknown>"
				);
			}
		}

		private void menuAuthorsViewOnMangadex_Click(object sender, EventArgs e) {
			int n = dgvAuthors.SelectedRows.Count;
			// More than one selection asks before opening that many browser tabs.
			if (n > 1) {
				DialogResult dlgr = MessageBox.Show(string.Format("You have {0} Authors selected. Open {0} tabs?", n), "Open Browser Tabs", MessageBoxButtons.YesNo);
				if (dlgr == DialogResult.No) {
					return;
				}
			}

			foreach (var item in dgvAuthors.SelectedRows) {
				if (((DataGridViewRow)item).DataBoundItem is not DataRowView drv || drv.Row["Author"] is not Author author) {
					continue;
				}

				// Authors without an id are skipped.
				if (string.IsNullOrWhiteSpace(author.id)) {
					continue;
				}

				string url = "https://mangadex.org/Author/" + author.id;
				try {
					var psi = new ProcessStartInfo {
						FileName = url,
						UseShellExecute = true
					};
					Process.Start(psi);
				}
				catch (Exception ex) {
					Log.Append(RTLog.ELevel.ERROR, "Can't launch browser: {0}", ex.Message);
					// The first browser launch failure is logged and ends the loop, so the same
					// error is not repeated for each row.
					break;
				}
			}
		}

		/// <summary>
		/// Only authors whose flag changes are saved. Ignoring also clears favorite; unignoring
		/// leaves favorite unchanged. Refresh repaints the rows in their new colors.
		/// </summary>
		private void _ignoreAuthorsSelectedRows(bool ignore) {
			foreach (var item in dgvAuthors.SelectedRows) {
				if (((DataGridViewRow)item).DataBoundItem is not DataRowView drv || drv.Row["Author"] is not Author author) {
					continue;
				}

				if (author.ignore == ignore) {
					continue;
				}

				author.ignore = ignore;
				if (ignore) {
					author.favorite = false;
				}
				Global.db?.SaveAuthor(author);

				drv["Ignore"] = author.ignore;
				drv["Favorite"] = author.favorite;
			}

			dgvAuthors.Refresh();
		}

		private void menuAuthorsIgnore_Click(object sender, EventArgs e) {
			_ignoreAuthorsSelectedRows(true);
		}

		private void menuAuthorsUnignore_Click(object sender, EventArgs e) {
			_ignoreAuthorsSelectedRows(false);
		}

		/// <summary>
		/// Mirror of _ignoreAuthorsSelectedRows: favoriting also clears ignore, and unfavoriting
		/// leaves ignore unchanged.
		/// </summary>
		private void _favoriteAuthorsSelectedRows(bool favorite) {
			foreach (var item in dgvAuthors.SelectedRows) {
				if (((DataGridViewRow)item).DataBoundItem is not DataRowView drv || drv.Row["Author"] is not Author author) {
					continue;
				}

				if (author.favorite == favorite) {
					continue;
				}

				author.favorite = favorite;
				if (favorite) {
					author.ignore = false;
				}
				Global.db?.SaveAuthor(author);

				drv["Ignore"] = author.ignore;
				drv["Favorite"] = author.favorite;
			}

			dgvAuthors.Refresh();
		}

		private void menuAuthorsFavorite_Click(object sender, EventArgs e) {
			_favoriteAuthorsSelectedRows(true);
		}

		private void menuAuthorsUnfavorite_Click(object sender, EventArgs e) {
			_favoriteAuthorsSelectedRows(false);
		}

		/// <summary>
		/// Only an OK from the dialog starts the scan: cached fetch items are cleared first, then
		/// abandoned authors are searched with deletedCb as the result handler.
		/// </summary>
		private void btnAuthorsFixErrors_Click(object sender, EventArgs e) {
			var form = new AuthorsFix();
			Global.CenterForm(this, form);
			ApplyColorsToForm(form);

			if (form.ShowDialog() != DialogResult.OK) {
				return;
			}

			((MangaDexComplex)_mangadex).ClearDbFetchItems();
			_mangadex.FindAbandonedAuthors(null, deletedCb);
		}

		/// <summary>
		/// Rows are collected first and deleted after the loop. Each author is removed from the
		/// database even when it has no grid row.
		/// </summary>
		private void deletedCb(HashSet<Author> deleted) {
			// delete from database
			// find row, delete from view
			var rowsToDelete = new List<DataRow>();
			foreach (Author author in deleted) {
				DataRow row = _dtAuthors.Rows.Find(author.id);
				if (row != null) {
					rowsToDelete.Add(row);
				}

				Global.db?.DeleteAuthor(author.id);
			}

			foreach (DataRow row in rowsToDelete) {
				row.Delete();
			}
		}

		/// <summary>
		/// Runs once. Chapter volume and chapter strings get parallel double columns filled by
		/// StringToDoubleForSort.Parse; the Vol and Chap grid columns sort on those through
		/// replaceColumn. CaseSensitive false makes the table's string comparisons ignore case.
		/// </summary>
		private void InitChapters() {
			if (_initedChapters) {
				return;
			}

			_initedChapters = true;
			dgvChapters.DefaultCellStyle.SelectionBackColor = Color.DarkGray;

			// DoubleBuffered is not public on DataGridView, so it is set through reflection to cut
			// flicker when the grid repaints.
			typeof(DataGridView).InvokeMember("DoubleBuffered",
				BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.SetProperty, null,
				dgvChapters, new object[] { true }
			);

			dgvChapters.AutoGenerateColumns = false;
			dgvChapters.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
			dgvChapters.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
			dgvChapters.AllowUserToResizeRows = false;

			_dtChapters = new DataTable {
				CaseSensitive = false
			};
			dtChaptersInfo = _dtChapters.Columns.Add("colChaptersInfo", typeof(Chapter));
			dtChaptersDone = _dtChapters.Columns.Add("colChaptersDone", typeof(bool));
			dtChaptersVol = _dtChapters.Columns.Add("colChaptersVol", typeof(string));
			dtChaptersVolSort = _dtChapters.Columns.Add("colChaptersVolSort", typeof(double));
			dtChaptersChap = _dtChapters.Columns.Add("colChaptersChap", typeof(string));
			dtChaptersChapSort = _dtChapters.Columns.Add("colChaptersChapSort", typeof(double));
			dtChaptersLang = _dtChapters.Columns.Add("colChaptersLang", typeof(string));
			dtChaptersTitle = _dtChapters.Columns.Add("colChaptersTitle", typeof(string));
			dtChaptersGroup = _dtChapters.Columns.Add("colChaptersGroup", typeof(string));
			dtChaptersTime = _dtChapters.Columns.Add("colChaptersTime", typeof(DateTime));

			_dvChapters = new DataView(_dtChapters);

			_bsChapters = new BindingSource {
				DataSource = _dvChapters,
				// load sorted by highest volume and highest chapter
				Sort = "colChaptersVolSort DESC, colChaptersChapSort DESC"
			};

			dgvChapters.DataSource = _bsChapters;

			// DataGridViewColumn/bool is asc vs desc
			var initialSortOrder = new List<KeyValuePair<DataGridViewColumn, bool>> {
				new(colChaptersVol, false), // desc
				new(colChaptersChap, false), // desc
				new(colChaptersTime, false) // desc
			};

			var replaceColumn = new Dictionary<DataGridViewColumn, string> {
				{ colChaptersVol, "colChaptersVolSort" },
				{ colChaptersChap, "colChaptersChapSort " }
			};

			_sortChapters = new DgvMultiSort(dgvChapters, _bsChapters, replaceColumn);
			_sortChapters.SetSortOrder(initialSortOrder);
			UIElements.AlignedColumnHeaderCell.CenterDgvCbCols(dgvChapters, true, true);

			UIElements.AlignedColumnHeaderCell.Replace(colChaptersVol, DataGridViewContentAlignment.MiddleRight, true);
			UIElements.AlignedColumnHeaderCell.Replace(colChaptersChap, DataGridViewContentAlignment.MiddleRight, true);
			UIElements.AlignedColumnHeaderCell.Replace(colChaptersLang, DataGridViewContentAlignment.MiddleCenter, true);

			colChaptersVol.HeaderCell.SortGlyphDirection = SortOrder.Descending;

			ChaptersUpdateColor();

			dgvChapters.CellMouseUp += DgvChapters_CellMouseUp;
			dgvChapters.CellValueChanged += DgvChapters_CellValueChanged;
			dgvChapters.CellFormatting += DgvChaptersOnCellFormatting;

			// Downloads finishing in the queue update the Done checkbox of shown chapters.
			_dlQueue.DownloadedEvents += OnDownloadedEvent;
		}

		/// <summary>
		/// Only user edits of the Done column are saved. Writes made while chaptersChangeIgnore is
		/// above zero come from code and are skipped. The counter is raised around the row rewrite
		/// so those writes do not re-enter here.
		/// </summary>
		private void DgvChapters_CellValueChanged(object sender, DataGridViewCellEventArgs e) {
			if (chaptersChangeIgnore > 0 || e.ColumnIndex < 0) {
				return;
			}

			if (e.ColumnIndex == colChaptersDone.Index) {
				if (dgvChapters.Rows[e.RowIndex].DataBoundItem is not DataRowView drv || drv.Row is not { } row) {
					return;
				}

				chaptersChangeIgnore++;

				var chapter = (Chapter)row[dtChaptersInfo.Ordinal];
				chapter.got = (bool)row[dtChaptersDone.Ordinal];

				Global.db?.SaveChapter(chapter);

				_UpdateChaptersRow(row, chapter);

				chaptersChangeIgnore--;
			}
		}

		/// <summary>
		/// A Done checkbox click is committed on mouse up so the change is saved immediately.
		/// </summary>
		private void DgvChapters_CellMouseUp(object sender, DataGridViewCellMouseEventArgs e) {
			if (e.RowIndex < 0) {
				return;
			}

			if (e.ColumnIndex == colChaptersDone.Index) {
				dgvChapters.EndEdit();
			}
		}

		private void ChaptersUpdateColor() {
			if (Global.theme == null) {
				return;
			}

			dgvChapters.BackgroundColor = Global.theme[eThemeItems.list].bg;
			dgvChapters.GridColor = Global.theme[eThemeItems.grid].fg;

			dgvChapters.DefaultCellStyle.SelectionForeColor = Global.theme[eThemeItems.inactSelect].fg;
			dgvChapters.DefaultCellStyle.SelectionBackColor = Global.theme[eThemeItems.inactSelect].bg;

			dgvChapters.EnableHeadersVisualStyles = false;
			foreach (DataGridViewColumn col in dgvChapters.Columns) {
				col.HeaderCell.Style.ForeColor = Global.theme[eThemeItems.list].fg;
				col.HeaderCell.Style.BackColor = Global.theme[eThemeItems.list].bg;
			}
		}

		/// <summary>
		/// Chapters not yet got are painted in the high-priority colors; chapters already got use
		/// the list colors.
		/// </summary>
		private void DgvChaptersOnCellFormatting(object sender, DataGridViewCellFormattingEventArgs e) {
			if (Global.theme == null || e.RowIndex < 0) {
				return;
			}

			if (dgvChapters.Rows[e.RowIndex].DataBoundItem is not DataRowView drv || drv.Row is not { } row) {
				return;
			}

			var chapter = (Chapter)row[dtChaptersInfo.Ordinal];
			if (chapter.got) {
				e.CellStyle.ForeColor = Global.theme[eThemeItems.list].fg;
				e.CellStyle.BackColor = Global.theme[eThemeItems.list].bg;
				return;
			}

			e.CellStyle.ForeColor = Global.theme[eThemeItems.hiPri].fg;
			e.CellStyle.BackColor = Global.theme[eThemeItems.hiPri].bg;
		}

		/// <summary>
		/// Adds a row in the column order created in InitChapters; a group the database does not
		/// know shows as "&lt;unknown&gt;".
		/// </summary>
		private DataRow _newChaptersRow(Chapter chapter) {
			Group group = Global.db?.GetGroup(chapter.group);
			string strGroup = group == null ? "<unknown>" : group.name;
			return _dtChapters.Rows.Add(chapter, chapter.got,
				chapter.volume, StringToDoubleForSort.Parse(chapter.volume),
				chapter.chapter, StringToDoubleForSort.Parse(chapter.chapter),
				chapter.language,
				chapter.title, strGroup, chapter.time
			);
		}

		/// <summary>
		/// Rewrites every column of an existing row from the chapter, including both sort values.
		/// </summary>
		private void _UpdateChaptersRow(DataRow row, Chapter chapter) {
			Group group = Global.db?.GetGroup(chapter.group);
			string strGroup = group == null ? "<unknown>" : group.name;

			row[dtChaptersInfo.Ordinal] = chapter;
			row[dtChaptersDone.Ordinal] = chapter.got;
			row[dtChaptersVol.Ordinal] = chapter.volume;
			row[dtChaptersVolSort.Ordinal] = StringToDoubleForSort.Parse(chapter.volume);
			row[dtChaptersChap.Ordinal] = chapter.chapter;
			row[dtChaptersChapSort.Ordinal] = StringToDoubleForSort.Parse(chapter.chapter);
			row[dtChaptersLang.Ordinal] = chapter.language;
			row[dtChaptersTitle.Ordinal] = chapter.title;
			row[dtChaptersGroup.Ordinal] = strGroup;
			row[dtChaptersTime.Ordinal] = chapter.time;
		}

		/// <summary>
		/// Adds a chapter only if it belongs to the series currently shown and has no row yet.
		/// </summary>
		private void AddChapterToSeriesTab(Chapter chapter) {
			if (this.chaptersSeries == null || chapter.series != this.chaptersSeries.id) {
				return;
			}

			if (this.chapterRows.TryGetValue(chapter.id, out _)) {
				return;
			}

			DataRow row = _newChaptersRow(chapter);
			this.chapterRows[chapter.id] = row;
		}

		/// <summary>
		/// nextChaptersSeries holds the requested series. TryEnter does not block, so a second
		/// caller returns at once; the running load sees the newer request through the series
		/// comparison and starts over. Chapters are fetched on the calling thread and rows are
		/// filled on the grid's thread. When the load completes, the row for _loadChapterSelect is
		/// selected and focused if given, otherwise the first row in sort order.
		/// </summary>
		private void LoadChapters() {
			if (nextChaptersSeries == null) {
				return;
			}

			var gotLock = false;
			if (_loadChapterTimer != null) {
				Monitor.TryEnter(_loadChapterTimer, ref gotLock);
			}

			if (!gotLock) {
				return;
			}

			// Raised so the rows written below do not trigger saving in
			// DgvChapters_CellValueChanged.
			chaptersChangeIgnore++;
			try {
				// avoid corruption (sorry for the race condition...)
				// and don't show old stuff if new thing is clicked
				var done = false;
				while (!done) {
					chaptersSeries = nextChaptersSeries;
					List<Chapter> chapters = Global.db?.GetAllChaptersForSeries(chaptersSeries.id);
					Global.InvokeIfRequired(dgvChapters, delegate {
						_dtChapters.Rows.Clear();
						chapterRows.Clear();
						if (chapters != null) {
							foreach (Chapter chapter in chapters) {
								if (chaptersSeries != nextChaptersSeries) { // I hate this
									done = false;
									break;
								}

								DataRow row = _newChaptersRow(chapter);
								chapterRows[chapter.id] = row;
							}

							// worked, unless another series was picked meanwhile
							done = chaptersSeries == nextChaptersSeries;

							if (done && _loadChapterSelect != null) {
								if (chapterRows.TryGetValue(_loadChapterSelect.id, out DataRow row)) {
									splitSeries.Select();
									splitSeries.ActiveControl = dgvChapters;
									SetDgvBsRow.To(dgvChapters, row, 2);
									dgvChapters.Focus();
								}
							}
							else if (done && _bsChapters.Count > 0) {
								SetDgvBsRow.To(dgvChapters, ((DataRowView)_bsChapters[0]).Row, 2);
							}
						}
					});
				}
			}
			finally {
				nextChaptersSeries = null;
				_loadChapterSelect = null;
				chaptersChangeIgnore--;
				// Exit must pair with the TryEnter above, also when the load throws; the early
				// returns before gotLock is true never reach here.
				Monitor.Exit(_loadChapterTimer);
			}
		}

		private void dgvChapters_Enter(object sender, EventArgs e) {
			if (Global.theme != null) {
				dgvChapters.DefaultCellStyle.SelectionForeColor = Global.theme[eThemeItems.select].fg;
				dgvChapters.DefaultCellStyle.SelectionBackColor = Global.theme[eThemeItems.select].bg;
			}
		}

		private void dgvChapters_Leave(object sender, EventArgs e) {
			if (Global.theme != null) {
				dgvChapters.DefaultCellStyle.SelectionForeColor = Global.theme[eThemeItems.inactSelect].fg;
				dgvChapters.DefaultCellStyle.SelectionBackColor = Global.theme[eThemeItems.inactSelect].bg;
			}
		}

		private void dgvChapters_KeyDown(object sender, KeyEventArgs e) {
			// Enter returns focus to the series grid instead of moving to the next row.
			if (e.KeyData == Keys.Enter) {
				e.SuppressKeyPress = true;
				dgvSeries.Focus();
			}
		}

		private void dgvChapters_KeyPress(object sender, KeyPressEventArgs e) {
			// Tab jumps to the series filter. Space toggles read state for every selected row
			// based on the current row: if it is checked, all selected chapters become unread.
			switch (e.KeyChar) {
			case (char)Keys.Tab:
				e.Handled = true;
				tbFilterSeries.Focus();
				break;

			case ' ': {
				e.Handled = true;
				if (dgvChapters.CurrentRow?.Cells[colChaptersDone.Index].Value is bool status) {
					_markRead(!status);
				}
				break;
			}
			}
		}

		private void menuChaptersViewAtMangadex_Click(object sender, EventArgs e) {
			DataGridViewSelectedRowCollection selectedRows = dgvChapters.SelectedRows;
			if (selectedRows.Count > 1) {
				DialogResult drGo = MessageBox.Show(
					string.Format("You have {0} Chapters selected. Open {0} tabs?", selectedRows.Count), "Open Browser Tabs",
					MessageBoxButtons.YesNo
				);
				if (drGo == DialogResult.No) {
					return;
				}
			}

			foreach (var item in selectedRows) {
				if (((DataGridViewRow)item).DataBoundItem is not DataRowView drv || drv.Row is not { } row) {
					continue;
				}

				if (row[dtChaptersInfo.Ordinal] is not Chapter chapter) {
					continue;
				}

				// The site client builds the chapter's view address.
				string url = _mangadex.GetChapterViewUrl(chapter);
				try {
					var psi = new ProcessStartInfo {
						FileName = url,
						UseShellExecute = true
					};
					Process.Start(psi);
				}
				catch (Exception ex) {
					Log.Append(RTLog.ELevel.ERROR, "Can't launch browser: {0}", ex.Message);
					break;
				}
			}
		}

		/// <summary>
		/// Every selected chapter is reset to not got so the queue takes it as needed. A false
		/// result from AddChapter counts as already present, and so does a missing queue. The queue
		/// is saved afterwards, and both counts are logged under the shown series' name.
		/// </summary>
		private void menuChaptersAddToQueue_Click(object sender, EventArgs e) {
			var added = 0;
			var duped = 0;
			foreach (var item in dgvChapters.SelectedRows) {
				if (((DataGridViewRow)item).DataBoundItem is not DataRowView drv || drv.Row is not { } row) {
					continue;
				}

				if (row[dtChaptersInfo.Ordinal] is not Chapter chapter) {
					continue;
				}


				// need to override got status
				chapter.got = false;

				if (_dlQueue != null && _dlQueue.AddChapter(chapter)) {
					added++;
				}
				else {
					duped++;
				}
			}

			_dlQueue?.SaveRemainingChapters();
			Log.Append(RTLog.ELevel.OK, "{0}: added {1} chapters to queue, {2} already present", chaptersSeries?.showName ?? "???", added, duped);
		}

		/// <summary>
		/// Marks the selection unread, queues it, and starts downloading with the button disabled.
		/// </summary>
		private void menuChaptersDownloadNow_Click(object sender, EventArgs e) {
			_markRead(false);
			menuChaptersAddToQueue_Click(sender, e);
			_updateDlButton(true);
			_dlQueue.Start();
		}

		/// <summary>
		/// Only rows of the shown series that are already in chapterRows are updated.
		/// </summary>
		private void OnDownloadedEvent(object sender, DlQueue.ChapterDownloadedEventArgs e) {
			// pretty simple
			if (chaptersSeries != null && e.chapter.series == chaptersSeries.id &&
				chapterRows.TryGetValue(e.chapter.id, out DataRow row)
			) {
				row[dtChaptersDone.Ordinal] = e.chapter.got;
			}
		}

		/// <summary>
		/// Only chapters whose state changes are saved and rewritten; the counter keeps those
		/// writes from being saved a second time by CellValueChanged.
		/// </summary>
		private void _markRead(bool read) {
			chaptersChangeIgnore++;

			foreach (var item in dgvChapters.SelectedRows) {
				if (((DataGridViewRow)item).DataBoundItem is not DataRowView drv || drv.Row is not { } row) {
					continue;
				}

				if (row[dtChaptersInfo.Ordinal] is not Chapter chapter) {
					continue;
				}

				if (chapter.got == read) {
					continue;
				}

				chapter.got = read;
				Global.db?.SaveChapter(chapter);
				_UpdateChaptersRow(row, chapter);
			}

			dgvChapters.Refresh();

			chaptersChangeIgnore--;
		}

		private void menuChaptersMarkAsRead_Click(object sender, EventArgs e) {
			_markRead(true);
		}

		private void menuChaptersMarkAsUnread_Click(object sender, EventArgs e) {
			_markRead(false);
		}

		private void recheckSeriesChaptersToolStripMenuItem_Click(object sender, EventArgs e) {
			if (chaptersSeries != null) {
				_recheckChapters(chaptersSeries, true);
			}
		}

		/// <summary>
		/// Site events may arrive off the UI thread. The handler reads the static _this, skips when
		/// no form is set, and updates the series grid and queue on the form's thread.
		/// </summary>
		private void SeriesUpdate(object sender, SiteComplex.SeriesUpdateEventArgs e) {
			MainForm target = _this;
			if (target == null) {
				return;
			}

			Global.InvokeIfRequired(target, delegate {
				_this.UpdateSeriesGrid(e.series);
				_dlQueue.UpdateSeries(e.series);
			});
		}

		private void ChapterUpdate(object sender, SiteComplex.ChapterUpdateEventArgs e) {
			// Queueing happens on the calling thread, before the form check, and only when the
			// event asks for a download and settings exist with dontAddToQueue off.
			if (e.download && Global.settings is { dontAddToQueue: false }) {
				_dlQueue.AddChapter(e.chapter);
			}

			MainForm target = _this;
			if (target == null) {
				return;
			}

			Global.InvokeIfRequired(target, delegate {
				_this.AddChapterToSeriesTab(e.chapter);
			});
		}

		private void FavoritesDone(object sender, SiteComplex.FavoritesDoneEventArgs e) {
			// In get mode the finished find goes straight into downloading; otherwise the button
			// is re-enabled, which also schedules the next find.
			if (Global.settings?.start == Settings.eStart.get) {
				_dlQueue.Start();
			}
			else {
				_updateDlButton(false);
			}
		}

		private void GroupUpdate(object sender, SiteComplex.GroupUpdateEventArgs e) {
			MainForm target = _this;
			if (target == null) {
				return;
			}

			Global.InvokeIfRequired(target, delegate {
				_this.UpdateGroupGrid(e.group);
				_dlQueue.UpdateGroup(e.group);
			});
		}

		/// <summary>
		/// Static, so it reaches the form only through _this and does nothing when no form is set.
		/// </summary>
		private static void AuthorUpdate(object sender, SiteComplex.AuthorUpdateEventArgs e) {
			MainForm target = _this;
			if (target == null) {
				return;
			}

			Global.InvokeIfRequired(target, delegate {
				_this.UpdateAuthorGrid(e.author);
			});
		}
	}
}
