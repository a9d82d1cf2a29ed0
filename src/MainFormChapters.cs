/*
 * Drives the Chapters grid for the series chosen on the main form. InitChapters adds a hidden
 * column holding each Database.Chapter and sets up a multi-column sort over volume, chapter and
 * time. LoadChapters fills the grid for nextChaptersSeries and restarts if that value changes
 * mid-fill. AddChapterToSeriesTab and OnDownloadedEvent patch single rows, which chapterRows finds
 * by chapter id. Edits to the Done column, the context menus and the keyboard save read state and
 * feed the download queue. The chaptersChangeIgnore counter separates code-driven cell writes from
 * user edits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace PoliteMangadexDL {
  public partial class MainForm : Form {
    #region Chapters

    private void InitChapters() {
      // The hidden "chapter" column carries the Database.Chapter object that every other handler
      // reads back from the row.
      colChapter = new DataGridViewColumn(new DataGridViewTextBoxCell());
      colChapter.Name = "chapter";
      colChapter.Visible = false;
      dgvChapters.Columns.Add(colChapter);

      dgvChapters.DefaultCellStyle.SelectionBackColor = Color.DarkGray;
      _dlQueue.DownloadedEvents += OnDownloadedEvent;

      _chapterSort = new DgvMultiSort(dgvChapters);
      // Volume and chapter use a float-aware string comparer. Time compares the underlying
      // DateTime, because the cell holds formatted text.
      _chapterSort.SetColumnComparer(this.colChaptersVol, DgvMultiSort.StringFloatComparer);
      _chapterSort.SetColumnComparer(this.colChaptersChap, DgvMultiSort.StringFloatComparer);
      _chapterSort.SetColumnComparer(this.colChaptersTime, ChapterTimeComparer);
      // The sort runs by volume, then chapter, then time, each registered with the flag false.
      var sort = new List<KeyValuePair<DataGridViewColumn, bool>> {
        new KeyValuePair<DataGridViewColumn, bool>(this.colChaptersVol, false),
        new KeyValuePair<DataGridViewColumn, bool>(this.colChaptersChap, false),
        new KeyValuePair<DataGridViewColumn, bool>(this.colChaptersTime, false)
      };
      _chapterSort.SetSortOrder(sort);

      ChaptersUpdateColor();

      dgvChapters.CellMouseUp += DgvChapters_CellMouseUp;
      dgvChapters.CellValueChanged += DgvChapters_CellValueChanged;
    }

    private int ChapterTimeComparer(DataGridViewRow row1, DataGridViewRow row2, int colIndex) {
      var ch1 = (Database.Chapter)row1.Cells[colChapter.Index].Value;
      var ch2 = (Database.Chapter)row2.Cells[colChapter.Index].Value;
      // The displayed time text would not order dates correctly, so the sort reads the stored
      // DateTime instead.
      return ch1.time.CompareTo(ch2.time);
    }

    private void DgvChapters_CellValueChanged(object sender, DataGridViewCellEventArgs e) {
      // Code-driven writes raise the counter, so this handler ignores them. Without this guard,
      // the Done cell write in _UpdateChaptersRow would re-enter this method.
      if (chaptersChangeIgnore > 0) return;
      if (e.ColumnIndex == colChaptersDone.Index) {
        chaptersChangeIgnore++;
        var chapter = (Database.Chapter)dgvChapters[colChapter.Index, e.RowIndex].Value;
        chapter.got = (bool)dgvChapters[e.ColumnIndex, e.RowIndex].Value;
        Global.db.SaveChapter(chapter);
        _UpdateChaptersRow(dgvChapters.Rows[e.RowIndex], chapter);
        chaptersChangeIgnore--;
      }
    }

    private void DgvChapters_CellMouseUp(object sender, DataGridViewCellMouseEventArgs e) {
      if (e.RowIndex < 0) return;
      if (e.ColumnIndex == colChaptersDone.Index) {
        // A checkbox edit only commits once editing ends. Ending it on mouse-up makes
        // CellValueChanged fire right away. Header clicks have a row index below zero and are
        // skipped.
        dgvChapters.EndEdit();
      }
    }

    public void ChaptersUpdateColor() {
      dgvChapters.BackgroundColor = Global.theme[eThemeItems.list].bg;
      dgvChapters.GridColor = Global.theme[eThemeItems.grid].fg;
      // The inactive selection colors are the default; dgvChapters_Enter and dgvChapters_Leave
      // swap them on focus.
      dgvChapters.DefaultCellStyle.SelectionForeColor = Global.theme[eThemeItems.inactSelect].fg;
      dgvChapters.DefaultCellStyle.SelectionBackColor = Global.theme[eThemeItems.inactSelect].bg;

      foreach (DataGridViewRow row in dgvChapters.Rows) {
        var chapter = (Database.Chapter)row.Cells[colChapter.Index].Value;
        _chapterRowUpdateColor(row, chapter);
      }

      // Header colors only take effect with visual styles turned off.
      dgvChapters.EnableHeadersVisualStyles = false;
      foreach (DataGridViewColumn col in dgvChapters.Columns) {
        col.HeaderCell.Style.ForeColor = Global.theme[eThemeItems.list].fg;
        col.HeaderCell.Style.BackColor = Global.theme[eThemeItems.list].bg;
      }
    }

    private void _chapterRowUpdateColor(DataGridViewRow row, Database.Chapter chapter) {
      // Chapters not yet got use the high-priority theme colors, so missing chapters stand out.
      if (chapter.got) {
        row.DefaultCellStyle.ForeColor = Global.theme[eThemeItems.list].fg;
        row.DefaultCellStyle.BackColor = Global.theme[eThemeItems.list].bg;
      } else {
        row.DefaultCellStyle.ForeColor = Global.theme[eThemeItems.hiPri].fg;
        row.DefaultCellStyle.BackColor = Global.theme[eThemeItems.hiPri].bg;
      }
    }

    private void _SetChapterRowCells(DataGridViewRow row, Database.Chapter chapter) {
      var group = Global.db.GetGroup(chapter.group);
      // A group id with no database record shows Global.UNKNOWN.
      var groupName = group == null ? Global.UNKNOWN : group.name;

      row.Cells[colChapter.Index].Value = chapter;
      row.Cells[colChaptersDone.Index].Value = chapter.got;
      row.Cells[colChaptersVol.Index].Value = chapter.volume;
      row.Cells[colChaptersChap.Index].Value = chapter.chapter;
      row.Cells[colChaptersLang.Index].Value = chapter.language;
      row.Cells[colChaptersTitle.Index].Value = chapter.title;
      row.Cells[colChaptersGroup.Index].Value = groupName;
      row.Cells[colChaptersTime.Index].Value = chapter.time.ToShortDateString() + " " + chapter.time.ToShortTimeString();
    }

    private void _UpdateChaptersRow(DataGridViewRow row, Database.Chapter chapter) {
      _SetChapterRowCells(row, chapter);
      _chapterRowUpdateColor(row, chapter);
    }

    /// <summary>
    /// Chapters of other series, and ids already shown, are ignored. A new row is built from the
    /// template and inserted at its sorted place, so the grid is not re-sorted.
    /// </summary>
    public void AddChapterToSeriesTab(Database.Chapter chapter) {
      if (chaptersSeries == null || chapter.series != chaptersSeries.id) return; // not currently displayed series

      DataGridViewRow row;
      if (chapterRows.TryGetValue(chapter.id, out row)) return;

      row = (DataGridViewRow)dgvChapters.RowTemplate.Clone();
      row.CreateCells(dgvChapters);
      _SetChapterRowCells(row, chapter);
      var index = _chapterSort.InsertRowInSortedGrid(row);
      chapterRows[chapter.id] = row;
      _chapterRowUpdateColor(row, chapter);
    }

    /// <summary>
    /// If another load holds the lock, this call returns at once. The running load's loop compares
    /// chaptersSeries with nextChaptersSeries, so it picks up the newer request.
    /// </summary>
    public void LoadChapters() {
      if (nextChaptersSeries == null) return;
      var gotLock = false;
      System.Threading.Monitor.TryEnter(_loadChapterTimer, ref gotLock);
      if (!gotLock) {
        return;
      }

      chaptersChangeIgnore++;
      try {
        DataGridViewRow selectRow = null;
        bool done = false;
        // Suppose series A has 50 chapters and B is chosen while row 20 fills. The fill breaks
        // with done false, and the loop reloads for B.
        while (!done) {
          chaptersSeries = nextChaptersSeries;

          // read all chapters before we clear the list, minimizes display time of empty list
          var chapters = Global.db.GetAllChaptersForSeries(chaptersSeries.id);
          var idx = 0;

          done = true; // assume success
          Global.InvokeIfRequired(dgvChapters, delegate {
            var prev = Global.PauseDgvUpdates(dgvChapters);

            dgvChapters.Rows.Clear();
            chapterRows.Clear();
            // All rows are added in one call, then filled by index in database order.
            if (chapters.Count() > 0) dgvChapters.Rows.Add(chapters.Count());
            foreach (var chapter in chapters) {
              if (chaptersSeries != nextChaptersSeries) {
                selectRow = null;
                done = false;
                break;
              }

              var row = dgvChapters.Rows[idx];
              chapterRows[chapter.id] = row;
              _UpdateChaptersRow(row, chapter);
              // The requested chapter is found by id, and focus moves into the split panel holding
              // the grid.
              if (_loadChapterSelect != null && _loadChapterSelect.id == chapter.id) {
                selectRow = row;
                splitSeries.Select();
                splitSeries.ActiveControl = dgvChapters;
              }
              ++idx;
            }
            // Rows were filled in database order, so the multi-column sort runs once after filling;
            // an abandoned fill leaves rows without a chapter, so it is not sorted.
            if (done) _chapterSort.SortGrid();
            Global.ResumeDgvUpdates(dgvChapters, prev);
          });
        }

        nextChaptersSeries = null;
        _loadChapterSelect = null;
        // Selection is applied after loading (and sorting, which moves rows) so the chosen chapter
        // becomes the current cell and takes focus.
        if (selectRow != null) {
          Global.InvokeIfRequired(dgvChapters, delegate {
            dgvChapters.CurrentCell = selectRow.Cells[colChaptersTitle.Index];
            dgvChapters.Focus();
          });
        }
      } finally {
        // Released also when the load throws, so later loads are not locked out.
        chaptersChangeIgnore--;
        System.Threading.Monitor.Exit(_loadChapterTimer);
      }
    }

    private void dgvChapters_Enter(object sender, EventArgs e) {
      dgvChapters.DefaultCellStyle.SelectionForeColor = Global.theme[eThemeItems.select].fg;
      dgvChapters.DefaultCellStyle.SelectionBackColor = Global.theme[eThemeItems.select].bg;
    }

    private void dgvChapters_Leave(object sender, EventArgs e) {
      dgvChapters.DefaultCellStyle.SelectionForeColor = Global.theme[eThemeItems.inactSelect].fg;
      dgvChapters.DefaultCellStyle.SelectionBackColor = Global.theme[eThemeItems.inactSelect].bg;
    }

    private void dgvChapters_KeyDown(object sender, KeyEventArgs e) {
      if (e.KeyData == Keys.Return) {
        e.SuppressKeyPress = true;
        dgvSeries.Focus();
      }
    }

    private void dgvChapters_KeyPress(object sender, KeyPressEventArgs e) {
      // Tab is sent to the series filter box instead of moving between cells.
      if (e.KeyChar == '\t') {
        e.Handled = true;
        tbFilterSeries.Focus();
        return;
      }

      if (e.KeyChar == ' ') {
        e.Handled = true;
        // Space toggles read state for all selected rows, based on the current row. If the current
        // row is read, every selected row becomes unread. The pattern match skips a missing row or
        // a non-bool value.
        if (dgvChapters.CurrentRow?.Cells[colChaptersDone.Index].Value is bool read)
          _markRead(!read);
      }
    }

    private void menuChaptersViewAtMangadex_Click(object sender, EventArgs e) {
      var selectedRows = dgvChapters.SelectedRows;
      if (selectedRows.Count > 1) {
        if (MessageBox.Show($"You have {selectedRows.Count} Chapters selected. Open {selectedRows.Count} tabs?", "Open Browser Tabs", MessageBoxButtons.YesNo) == DialogResult.No) return;
      }
      foreach (DataGridViewRow row in selectedRows) {
        var chapter = (Database.Chapter)row.Cells[colChapter.Index].Value;
        try {
          // The browser URL comes from _mangadex for each chapter.
          Process.Start(new ProcessStartInfo { FileName = _mangadex.GetChapterViewUrl(chapter), UseShellExecute = true });
        } catch (Exception ex) {
          Log.Append(RTLog.eLevel.ERROR, "Can't launch browser: {0}", ex.Message);
          // The first launch failure is logged and stops the rest of the selection.
          return;
        };
      }
    }

    private void menuChaptersAddToQueue_Click(object sender, EventArgs e) {
      int queued = 0;
      int present = 0;
      foreach (DataGridViewRow row in dgvChapters.SelectedRows) {
        var chapter = (Database.Chapter)row.Cells[colChapter.Index].Value;
        // got is cleared in memory before queuing; this method does not save the chapter.
        chapter.got = false;
        // A false result from AddChapter counts the chapter as already present.
        if (_dlQueue.AddChapter(chapter)) {
          ++queued;
        } else {
          ++present;
        }
      }
      // The queue is saved once after all rows are added.
      _dlQueue.SaveRemainingChapters();
      Log.Append(RTLog.eLevel.OK, "{0}: added {1} chapters to queue, {2} already present", chaptersSeries.showName, queued, present);
    }

    private void menuChaptersDownloadNow_Click(object sender, EventArgs e) {
      // Marking the rows unread first saves got as false before they are queued and the queue
      // starts.
      _markRead(false);
      menuChaptersAddToQueue_Click(sender, e);
      _updateDlButton(true);
      _dlQueue.Start();
    }

    /// <summary>
    /// Download events are marshalled to the grid's thread. They only touch a loaded row of the
    /// series on display.
    /// </summary>
    private void OnDownloadedEvent(object sender, DlQueue.ChapterDownloadedEventArgs e) {
      Global.InvokeIfRequired(dgvChapters, delegate {
        if (chaptersSeries == null || e.chapter.series != chaptersSeries.id) return; // not currently displayed series

        DataGridViewRow row;
        if (!chapterRows.TryGetValue(e.chapter.id, out row)) return;

        row.Cells[colChaptersDone.Index].Value = e.chapter.got;
        _chapterRowUpdateColor(row, e.chapter);
      });
    }

    /// <summary>
    /// Only chapters whose state differs are saved and redrawn. The counter keeps those cell writes
    /// out of DgvChapters_CellValueChanged.
    /// </summary>
    private void _markRead(bool read) {
      chaptersChangeIgnore++;
      var prev = Global.PauseDgvUpdates(dgvChapters);
      foreach (DataGridViewRow row in dgvChapters.SelectedRows) {
        var chapter = (Database.Chapter)row.Cells["chapter"].Value;
        if (chapter.got != read) {
          chapter.got = read;
          Global.db.SaveChapter(chapter);
          _UpdateChaptersRow(row, chapter);
        }
      }
      Global.ResumeDgvUpdates(dgvChapters, prev);
      this.dgvChapters.Refresh();
      chaptersChangeIgnore--;
    }

    private void menuChaptersMarkAsRead_Click(object sender, EventArgs e) {
      _markRead(true);
    }

    private void menuChaptersMarkAsUnread_Click(object sender, EventArgs e) {
      _markRead(false);
    }

    private void recheckSeriesChaptersToolStripMenuItem_Click(object sender, EventArgs e) {
      _recheckChaptersForSeries(chaptersSeries, true, true);
    }
    #endregion
  }
}
