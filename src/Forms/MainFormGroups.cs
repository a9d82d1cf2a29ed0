/*
 * Shows the database's groups in a sortable, filterable grid and lets the user flag them as
 * ignored or fake. InitGroups runs once and builds a DataTable keyed by group id. Each row holds
 * the live Group object plus copies of its flags and name, seen through a DataView that hides
 * deleted rows and a BindingSource sorted by name. _loadGroupsDgv fills the table from the
 * database, and UpdateGroupGrid later adds or refreshes single rows by id. Checkbox edits and
 * context-menu actions write the flag onto the Group object and save it through Global.db.
 */
using System.Data;

namespace PoliteMangadexDL.Forms;

public partial class MainForm
{
    private void InitGroups ()
    {
        // The flag makes the setup run only on first view; a second run would attach every handler
        // and helper object again.
        if (_initedGroups)
            return;
        _initedGroups = true;

        if (Global.db != null) {
            // The log list is repainted right away so the count is visible before the load below
            // runs on the same thread.
            Log.Append (RTLog.ELevel.DEBUG, $"Loading: {Global.db.GetAllGroupsCount ():N0} Groups on First View");
            lbLog.Refresh ();
        }
        // DoubleBuffered is a protected property of DataGridView, so it is set through reflection;
        // double buffering cuts flicker when the grid repaints.
        typeof (DataGridView).InvokeMember ("DoubleBuffered", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.SetProperty, null, dgvGroups, new object[] { true });

        dgvGroups.AutoGenerateColumns = false;
        dgvGroups.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
        dgvGroups.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
        dgvGroups.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
        dgvGroups.AllowUserToResizeRows = false;

        _dtGroups = new DataTable () ?? throw new Exception ("Groups Datatable is null!");
        // Case-insensitive string comparison applies to RowFilter and sorting, so filter text
        // matches names regardless of case.
        _dtGroups.CaseSensitive = false;
        // Switch to a DataView + RowFilter so we don't have to keep duplicates of the data.
        // https://stackoverflow.com/questions/4693857/connecting-datagridview-to-datatable

        var dc = _dtGroups.Columns.Add ("Id", typeof (string));
        // Id is the primary key, which UpdateGroupGrid relies on through Rows.Find; adding a
        // second row with the same id throws.
        if (dc != null)
            _dtGroups.PrimaryKey = new DataColumn[1] { dc };
        // The Group column keeps the object itself so handlers can change and save it, while the
        // bool and Name columns are copies used for filtering, sorting and checkbox display.
        _dtGroups.Columns.Add ("Group", typeof (Database.Group));
        _dtGroups.Columns.Add ("Deleted", typeof (bool));
        _dtGroups.Columns.Add ("Ignore", typeof (bool));
        _dtGroups.Columns.Add ("Fake", typeof (bool));
        _dtGroups.Columns.Add ("Name", typeof (string));

        _dvGroups = new DataView (_dtGroups);
        // Rows with Deleted true stay in the table but are hidden, and they show again if a later
        // update clears the flag.
        if (_dvGroups != null)
            _dvGroups.RowFilter = "NOT Deleted";
        _bsGroups = new BindingSource ();
        if (_bsGroups != null)
            _bsGroups.DataSource = _dvGroups;
        // A sort set on the BindingSource is applied to the underlying DataView.
        if (_bsGroups != null)
            _bsGroups.Sort = "Name ASC";

        Refresh ();

        // The table is filled before the grid is bound, so the grid binds once to complete data.
        _loadGroupsDgv ();
        dgvGroups.DataSource = _bsGroups;
        GroupsUpdateThemeColors ();

        // Multi-sort (uses Shift+mouse click adds to sort list)
        groupsSort = new DgvMultiSort (dgvGroups, _bsGroups);
        // Sort by last one selected
        groupsSort.SetSortOrder (new List<KeyValuePair<DataGridViewColumn, bool>> {
            new KeyValuePair< DataGridViewColumn, bool> (colGroupsName, true)
        });
        // The filter box gets the view, the Name column and the same base filter string the view
        // starts with.
        groupsFilter = new DgvFilterBox (tbFilterGroups, btnClearGroupsFilter, _dvGroups, _bsGroups, "Name", "NOT Deleted");
        groupsTypeSearch = new DgvTypeSearch (dgvGroups, colGroupsName.Index, lblGroupsTypeSearch);
        // CellValueChanged is attached in _loadGroupsDgv instead, so it is not added here.
        dgvGroups.CellMouseUp += DgvGroups_CellMouseUp;
        dgvGroups.CellFormatting += DgvGroups_CellFormatting;
        dgvGroups.Enter += dgvGroups_Enter;
        dgvGroups.Leave += dgvGroups_Leave;
        tbFilterGroups.KeyDown += tbFilterGroup_KeyDown;
    }

    private void GroupsUpdateThemeColors ()
    {
        // With no theme loaded the grid keeps its current colors.
        if (Global.theme == null)
            return;

        dgvGroups.BackgroundColor = Global.theme [eThemeItems.list].bg;

        dgvGroups.GridColor = Global.theme [eThemeItems.grid].fg;
        // Inactive selection colors are the starting state; the Enter and Leave handlers swap them
        // for active ones.
        dgvGroups.DefaultCellStyle.SelectionForeColor = Global.theme [eThemeItems.inactSelect].fg;
        dgvGroups.DefaultCellStyle.SelectionBackColor = Global.theme [eThemeItems.inactSelect].bg;
        // Header visual styles must be off for the header colors set below to take effect.
        dgvGroups.EnableHeadersVisualStyles = false;
        dgvSeries.EnableHeadersVisualStyles = false;
        UIElements.AlignedColumnHeaderCell.CenterDgvCbCols (dgvGroups, centerCb: true, true);

        foreach (DataGridViewColumn c in dgvGroups.Columns) {
            c.HeaderCell.Style.ForeColor = Global.theme [eThemeItems.list].fg;
            c.HeaderCell.Style.BackColor = Global.theme [eThemeItems.list].bg;
        }
    }

    private void DgvGroups_CellFormatting (object? sender, DataGridViewCellFormattingEventArgs e)
    {
        // Row index -1 is the header row, which has no bound group.
        if (Global.theme == null || e.RowIndex < 0)
            return;

        if (dgvGroups.Rows [e.RowIndex].DataBoundItem is not DataRowView drv)
            return;

        if (drv.Row ["Group"] is not Database.Group g)
            return;

        // Ignored groups get the theme's error colors, so they stand out in the list.
        if (g.ignore) {
            e.CellStyle!.ForeColor = Global.theme [eThemeItems.error].fg;
            e.CellStyle!.BackColor = Global.theme [eThemeItems.error].bg;
        } else {
            e.CellStyle!.ForeColor = Global.theme [eThemeItems.list].fg;
            e.CellStyle!.BackColor = Global.theme [eThemeItems.list].bg;
        }
    }

    void _loadGroupsDgv ()
    {
        // The table is cleared first so that calling this again reloads rather than duplicates
        // rows.
        _dtGroups.Rows.Clear ();
        if (Global.db != null) {
            foreach (var g in Global.db.GetAllGroups ()) {
                // Groups without an id are skipped, because Id is the primary key and cannot hold
                // null.
                if (g.id == null)
                    continue;
                // Values follow the column order set in InitGroups; a null name becomes
                // "<unknown>" so sorting and filtering have a value.
                _dtGroups.Rows.Add (new object [] {
                    g.id,
                    g,
                    g.deleted,
                    g.ignore,
                    g.fake,
                    g.name ?? "<unknown>"
                });
            }
            // Position 0 selects the first visible row in sorted order, and only when at least one
            // row is visible.
            if (_bsGroups.Count > 0)
                _bsGroups.Position = 0;
        }

        // Removing before adding leaves exactly one subscription however many times this method
        // runs.
        dgvGroups.CellValueChanged -= DgvGroups_CellValueChanged;
        dgvGroups.CellValueChanged += DgvGroups_CellValueChanged;
    }

    private void btnClearGroupsFilter_Click (object sender, EventArgs e)
    {
        tbFilterGroups.Text = "";
    }

    private void tbFilterGroup_KeyDown (object? sender, KeyEventArgs e)
    {
        // Escape empties the filter the same way the clear button does.
        if (e.KeyCode == Keys.Escape) {
            tbFilterGroups.Text = "";
            e.SuppressKeyPress = true; // turn off "ding"
        }
    }

    private void dgvGroups_KeyPress (object? sender, KeyPressEventArgs e)
    {
        // Tab moves focus from the grid to the filter box, and Handled keeps the grid from acting
        // on it.
        if (e.KeyChar == '\t') {
            tbFilterGroups.Focus ();
            e.Handled = true;
        }
    }

    private void DgvGroups_CellMouseUp (object? sender, DataGridViewCellMouseEventArgs e)
    {
        // A checkbox cell stays in edit mode after a click; ending the edit on mouse up commits it
        // so CellValueChanged fires at once.
        if (e.ColumnIndex == colGroupsIgnore.Index || e.ColumnIndex == colGroupsFake.Index)
            dgvGroups.EndEdit ();
    }

    private void DgvGroups_CellValueChanged (object? sender, DataGridViewCellEventArgs e)
    {
        if (e.RowIndex < 0)
            return;
        if (dgvGroups.Rows [e.RowIndex].DataBoundItem is not DataRowView drv)
            return;

        if (drv.Row ["Group"] is not Database.Group g)
            return;

        // Only the Ignore and Fake columns are written back to the Group; a change in any other
        // column returns without saving.
        if (e.ColumnIndex == colGroupsIgnore.Index)
            g.ignore = (bool) drv ["Ignore"];
        else if (e.ColumnIndex == colGroupsFake.Index)
            g.fake = (bool) drv ["Fake"];
        else
            return;
        // With no database open the object changes in memory but nothing is saved.
        Global.db?.SaveGroup (g);
    }

    private void dgvGroups_Enter (object? sender, EventArgs e)
    {
        if (Global.theme != null) {
            dgvGroups.DefaultCellStyle.SelectionForeColor = Global.theme [eThemeItems.select].fg;
            dgvGroups.DefaultCellStyle.SelectionBackColor = Global.theme [eThemeItems.select].bg;
        }
    }

    private void dgvGroups_Leave (object? sender, EventArgs e)
    {
        if (Global.theme != null) {
            dgvGroups.DefaultCellStyle.SelectionForeColor = Global.theme [eThemeItems.inactSelect].fg;
            dgvGroups.DefaultCellStyle.SelectionBackColor = Global.theme [eThemeItems.inactSelect].bg;
        }
    }

    static void _updateGroupsRow (DataRow row)
    {
        // Copies the Group's current fields into the row, so the view re-filters and re-sorts; a
        // group now marked deleted drops out of view.
        if (row ["Group"] is not Database.Group g)
            return;
        row ["Deleted"] = g.deleted;
        row ["Ignore"] = g.ignore;
        row ["Fake"] = g.fake;
        row ["Name"] = g.name;
    }

    private void UpdateGroupGrid (Database.Group Group)
    {
        // Before InitGroups has run there is no table to update, so the call does nothing.
        if (!_initedGroups)
            return;

        // Find uses the Id primary key: an existing row is refreshed, and an unknown id gets a new
        // row.
        var dr = _dtGroups.Rows.Find (Group.id);
        if (dr != null) {
            _updateGroupsRow (dr);
        } else {
            _dtGroups.Rows.Add (new object [] {
                Group.id,
                Group,
                Group.deleted,
                Group.ignore,
                Group.fake,
                Group.name ?? "<unknown>"
            });
        }
    }

    private void menuGroupsViewOnMangadex_Click (object sender, EventArgs e)
    {
        int n = dgvGroups.SelectedRows.Count;
        // Selecting more than one group asks first, since each one opens its own browser tab.
        if (n > 1) {
            if (MessageBox.Show ($"You have {n} Groups selected. Open {n} tabs?", "Open Browser Tabs",
                                    MessageBoxButtons.YesNo) == DialogResult.No) {
                return;
            }
        }
        foreach (DataGridViewRow row in dgvGroups.SelectedRows) {
            if (row.DataBoundItem is not DataRowView drv)
                continue;
            if (drv ["Group"] is not Database.Group g)
                continue;
            if (string.IsNullOrWhiteSpace (g.id))
                continue;
            string url = "https://mangadex.org/group/" + g.id;
            try {
                // Shell execute hands the URL to the system's default browser.
                System.Diagnostics.Process.Start (new System.Diagnostics.ProcessStartInfo { FileName = url, UseShellExecute = true });
            } catch (Exception ex) {
                Log.Append (RTLog.ELevel.ERROR, "Can't launch browser: {0}", ex.Message);
                // The first launch failure stops the loop, so the remaining selected groups are
                // not opened.
                return;
            }
        }
    }

    private void _ignoreGroupsSelectedRows (bool ignore)
    {
        foreach (DataGridViewRow row in dgvGroups.SelectedRows) {
            if (row.DataBoundItem is not DataRowView drv)
                continue;
            if (drv ["Group"] is not Database.Group g)
                continue;
            // Only groups whose flag actually differs are saved, and the row's Ignore column is
            // updated to match.
            if (g.ignore != ignore) {
                g.ignore = ignore;
                Global.db?.SaveGroup (g);
                drv ["Ignore"] = g.ignore;
            }
        }
        // The repaint runs CellFormatting again, so rows recolor for their new ignore state.
        dgvGroups.Refresh ();
    }

    private void menuGroupsIgnore_Click (object sender, EventArgs e)
    {
        _ignoreGroupsSelectedRows (ignore: true);
    }

    private void menuGroupsUnignore_Click (object sender, EventArgs e)
    {
        _ignoreGroupsSelectedRows (ignore: false);
    }

    private void _fakeGroupsSelectedRows (bool fake)
    {
        foreach (DataGridViewRow row in dgvGroups.SelectedRows) {
            if (row.DataBoundItem is not DataRowView drv)
                continue;
            if (drv ["Group"] is not Database.Group g)
                continue;
            // Only groups whose flag actually differs are saved, and the row's Fake column is
            // updated to match.
            if (g.fake != fake) {
                g.fake = fake;
                Global.db?.SaveGroup (g);
                drv ["Fake"] = g.fake;
            }
        }
        dgvGroups.Refresh ();
    }

    private void menuGroupsFake_Click (object sender, EventArgs e)
    {
        _fakeGroupsSelectedRows (fake: true);
    }

    private void menuGroupsUnfake_Click (object sender, EventArgs e)
    {
        _fakeGroupsSelectedRows (fake: false);
    }


    private void recheckSelectedGroupsToolStripMenuItem_Click (object sender, EventArgs e)
    {
        // The ids are gathered first, then each is queued as a GROUP fetch item and GetUnknowns is
        // called once for the whole batch.
        var groups = new List<string> ();
        foreach (DataGridViewRow row in dgvGroups.SelectedRows) {
            if (row.DataBoundItem is not DataRowView drv)
                continue;
            if (drv ["Group"] is not Database.Group g)
                continue;
            if (string.IsNullOrWhiteSpace (g.id))
                continue;
            groups.Add (g.id);
        }
        // With no valid ids nothing is queued and GetUnknowns is not called.
        if (groups.Count > 0) {
            foreach (string g in groups)
                Global.db?.AddFetchItem (g, Database.eFetchType.GROUP);
            _mangadex.GetUnknowns ();
        }
    }
}
