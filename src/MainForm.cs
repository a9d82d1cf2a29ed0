/*
 * Keeps the Authors grid on the main form in step with author records. Site updates reach
 * UpdateAuthorGrid, which adds, refreshes or removes one row. AuthorsRowMap maps each author id to
 * its row, so later updates and deletions find the same row. Menu handlers change the ignore and
 * favorite flags on the selected rows and save each changed author. A repair dialog can start a
 * search for abandoned authors, whose results arrive in deletedCb.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace PoliteMangadexDL {
  public partial class MainForm : Form {
    #region Authors

    /// <summary>
    /// Inserts the row on first sight of an id, then fills it. A deleted author's row is removed
    /// instead, and its map entry is dropped. AuthorsChangeIgnore stays raised for the whole
    /// update, including the marshalled work.
    /// </summary>
    public void UpdateAuthorGrid(Database.Author author) {
      DataGridViewRow row;
      AuthorsChangeIgnore++;

      Global.InvokeIfRequired(dgvAuthors, delegate {
        // The row variable is declared outside the delegate, so the lookup result is shared across
        // both branches.
        if (!AuthorsRowMap.TryGetValue(author.id, out row)) {
          int index = dgvAuthors.Rows.Add();
          row = dgvAuthors.Rows[index];
          row.Cells[colAuthor.Index].Value = author;
          AuthorsRowMap[author.id] = row;
          AuthorsUpdateRowColor(row);
        }
        if (author.deleted) {
          AuthorsRowMap.Remove(author.id);
          dgvAuthors.Rows.Remove(row);
          return;
        }
        row.Cells[colAuthor.Index].Value = author;
        row.Cells[colAuthorsIgnore.Index].Value = author.ignore;
        row.Cells[colAuthorsName.Index].Value = author.name;
      });

      AuthorsChangeIgnore--;
    }

    /// <summary>
    /// Escape clears the filter, which fires TextChanged and shows every row again.
    /// </summary>
    void tbFilterAuthor_KeyDown(object sender, KeyEventArgs e) {
      if (e.KeyCode == Keys.Escape) {
        tbFilterAuthors.Text = "";
        e.SuppressKeyPress = true;
      }
    }

    /// <summary>
    /// Matching is case-insensitive through ToLower on both sides. For example, the filter "ton"
    /// matches the name "Anton". An empty or whitespace filter makes all rows visible.
    /// </summary>
    private void tbFilterAuthor_TextChanged(object sender, System.EventArgs e) {
      if (string.IsNullOrWhiteSpace(tbFilterAuthors.Text)) {
        foreach (DataGridViewRow row in dgvAuthors.Rows) {
          row.Visible = true;
        };
      } else {
        string filter = tbFilterAuthors.Text.ToLower();
        // Row visibility changes are batched between the pause and the resume calls.
        var prev = Global.PauseDgvUpdates(dgvAuthors);
        foreach (DataGridViewRow row in dgvAuthors.Rows) {
          row.Visible = ((string)row.Cells[colAuthorsName.Index].Value).ToLower().Contains(filter);
        };
        Global.ResumeDgvUpdates(dgvAuthors, prev);
      }
    }

    private void menuAuthorsViewOnMangadex_Click(object sender, EventArgs e) {
      var rows = dgvAuthors.SelectedRows;
      // Opening more than one tab needs a Yes from the user first.
      if (rows.Count > 1) {
        if (MessageBox.Show($"You have {rows.Count} Authors selected. Open {rows.Count} tabs?", "Open Browser Tabs", MessageBoxButtons.YesNo) == DialogResult.No) return;
      }

      foreach (DataGridViewRow row in rows) {
        var author = (Database.Author)row.Cells["Author"].Value;
        // Rows whose cell has no author are skipped.
        if (author == null) continue;
        var url = $"https://mangadex.org/Author/{author.id}";
        try {
          Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
        } catch (Exception ex) {
          Log.Append(RTLog.eLevel.ERROR, "Can't launch browser: {0}", ex.Message);
          // The first launch failure is logged and stops the rest of the selection.
          return;
        };
      }
    }

    /// <summary>
    /// Ignoring an author also clears its favorite flag, so the two flags are never both set by
    /// this path. Only changed authors are saved. The cells and color are refreshed for every
    /// selected row.
    /// </summary>
    private void _ignoreAuthorsSelectedRows(bool ignore) {
      foreach (DataGridViewRow row in dgvAuthors.SelectedRows) {
        var author = (Database.Author)row.Cells["Author"].Value;
        if (author.ignore != ignore) {
          author.ignore = ignore;
          if (ignore) author.favorite = false;
          Global.db.SaveAuthor(author);
        }
        row.Cells[colAuthorsIgnore.Index].Value = author.ignore;
        row.Cells[colAuthorsFavorite.Index].Value = author.favorite;
        AuthorsUpdateRowColor(row);
      }
    }

    private void menuAuthorsIgnore_Click(object sender, EventArgs e) {
      _ignoreAuthorsSelectedRows(true);
    }

    private void menuAuthorsUnignore_Click(object sender, EventArgs e) {
      _ignoreAuthorsSelectedRows(false);
    }

    /// <summary>
    /// This mirrors _ignoreAuthorsSelectedRows: setting favorite clears ignore, and unfavoriting
    /// leaves ignore untouched.
    /// </summary>
    private void _favoriteAuthorsSelectedRows(bool favorite) {
      foreach (DataGridViewRow row in dgvAuthors.SelectedRows) {
        var author = (Database.Author)row.Cells["Author"].Value;
        if (author.favorite != favorite) {
          author.favorite = favorite;
          if (favorite) author.ignore = false;
          Global.db.SaveAuthor(author);
        }
        row.Cells[colAuthorsIgnore.Index].Value = author.ignore;
        row.Cells[colAuthorsFavorite.Index].Value = author.favorite;
        AuthorsUpdateRowColor(row);
      }
    }

    private void menuAuthorsFavorite_Click(object sender, EventArgs e) {
      _favoriteAuthorsSelectedRows(true);
    }

    private void menuAuthorsUnfavorite_Click(object sender, EventArgs e) {
      _favoriteAuthorsSelectedRows(false);
    }

    private void btnAuthorsFixErrors_Click(object sender, System.EventArgs e) {
      var form = new Forms.AuthorsFix();
      Global.CenterForm(this, form);
      ApplyColorsToForm(form);
      var res = form.ShowDialog();
      // Any result other than OK, including closing the dialog, cancels the repair.
      if (res != DialogResult.OK) return;

      ((MangaDexComplex)_mangadex).ClearDbFetchItems();
      // deletedCb receives the set of authors found by this search.
      _mangadex.FindAbandonedAuthors(null, deletedCb);
    }

    /// <summary>
    /// Each author in the set is deleted from the database even when it has no grid row. Only
    /// authors that have a row are logged and removed from the grid.
    /// </summary>
    private void deletedCb(HashSet<Database.Author> deleted) {
      Global.InvokeIfRequired(dgvAuthors, delegate {
        AuthorsChangeIgnore++;
        var prev = Global.PauseDgvUpdates(dgvAuthors);
        foreach (var author in deleted) {
          Global.db.DeleteAuthor(author.id);
          DataGridViewRow row;
          if (AuthorsRowMap.TryGetValue(author.id, out row)) {
            Log.Append(RTLog.eLevel.NORMAL, "  Deleting orphaned entry for artist " + author.name);
            dgvAuthors.Rows.Remove(row);
            AuthorsRowMap.Remove(author.id);
          }
        }
        Global.ResumeDgvUpdates(dgvAuthors, prev);
        AuthorsChangeIgnore--;
      });
    }
    #endregion
  }
}
