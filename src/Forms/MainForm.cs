/*
 * Builds the main window: the constructor creates the site client, its HTTP queue and the download
 * queue, then hooks site events and global callbacks to methods here. MainForm_Shown then picks a
 * starting tab, runs one-time checks, logs in, and either starts a favorites find or schedules
 * one. _downloading is set through _updateDlButton by button clicks and progress callbacks, and
 * clearing it re-enables the button, schedules the next find and trims the database. Other parts
 * route tree clicks to tab pages, draw the tree in theme colors, drive the progress bar, build
 * name-formatter values, rename series folders, and delete stored covers in one background
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections.Concurrent;
using Microsoft.Win32;
using static PoliteMangadexDL.Database;
using PoliteMangadexDL.UIElements;

namespace PoliteMangadexDL.Forms;

[DesignerCategory("Form")]
public partial class MainForm : Form
{
    /// <summary>
    /// Sealed override that only forwards to the base property; AllowNull on the setter parameter
    /// lets callers assign null without nullable warnings.
    /// </summary>
    public sealed override string Text
    {
        get => base.Text;
        [param: AllowNull]
        set => base.Text = value;
    }

    /// <summary>
    /// Exposes the site client's pending HTTP request count, so callers can read queue depth
    /// without reaching into _mangadex.
    /// </summary>
    public int HttpQueueCount() => _mangadex.HttpQueueCount();

    /// <summary>
    /// Shows aboutTxt as one newline-joined message box.
    /// </summary>
    private void aboutPoliteMangadexDownloaderToolStripMenuItem_Click(object sender, EventArgs e) {
        MessageBox.Show(string.Join("\n", aboutTxt));
    }

    // ######
    // Init
    // ######
    string[] aboutTxt = new[] {
        VersionInfo.GetVersionString(AppName, alternate: true),
        "©2026 Pat Example (author@pmd-home.example)",
        "",
        "This program will allow you to POLITELY track and read your",
        "Mangadex series without abusing the site. I am not affiliated",
        "with the site and this is not an official app.",
        "",
        "- It uses only one download thread.",
        "- You must have a Mangadex account.",
        "- It will use your Favorites page to find new chapters - low impact!",
        "- You will need to visit the website to add new series.  Add the",
        "  series to your Favorites, optionally paste the URL here to get",
        "  old chapters, and go visit the forums to talk about them.",
        "",
        "Official website: https://pmd-home.example/pmd/",
    };

    /// <summary>
    /// Confirmation text shown by btnDeleteCovers_Click before DeleteCovers runs.
    /// </summary>
    string[] deleteCoversText = new[] {
        "This will delete all existing cover images in the database.",
        "If you do this but don't turn off 'Download and display series covers'",
        "you will end up re-downloading all the covers.",
        "",
        "Do you really want to do this?",
    };
    /// <summary>
    /// Confirmation text for resizing stored cover images.
    /// </summary>
    string[] resizeCoversText = new[] {
        "This will resize all existing cover images in the database",
        "that are larger than the size you specified (while keeping",
        "the aspect ratio), then compress the database. This may take",
        "quite a while.",
        "",
        "Do you really want to do this?",
    };

    /// <summary>
    /// Order matters here: designer controls exist only after InitializeComponent, and the site
    /// clients must exist before their events are hooked and before _OpenWithNewDB.
    /// </summary>
    public MainForm()
    {
        // Set first so the static event handlers (AuthorUpdate and the others that read _this) can
        // reach this instance.
        _this = this;

        // No find is scheduled yet; _scheduleNextFind sets a real time later.
        _nextFindTime = Global.NoTime;

        _blankImage = new Bitmap(10, 10);

        deleteWarning = new List<string>{
            "This will delete all chapters and info about these series in PMDL.",
            "",
            "It will also unfavorite it on MD, because if we see it again we will",
            "immediately re-fetch all the info about the series and re-download it", 
            "(since it's a 'new' series).",
            "",
            "Your other option is to cancel and just unfavorite it locally.",
            "",
            "Do you still want to do this?",
        };

        // Must run before any of the lbLog, dgvQueue, col* or tvMain references below.
        InitializeComponent();

        AutoScaleDimensions = new SizeF(9, 18);
        AutoScaleMode = AutoScaleMode.Font;
        // The window starts minimized; the saved position is applied at the end of the
        // constructor.
        WindowState = FormWindowState.Minimized;

        Text = VersionInfo.GetVersionString(AppName, alternate: false);
        // Log lines go to lbLog with an "hh:mm:ss " time prefix.
        Log.log.SetLb(lbLog, "hh:mm:ss ");
        Log.Append(RTLog.ELevel.OK, $"{Text}");
        // Global callbacks let non-form code report progress and request folder renames; they
        // point at this form's methods.
        Global.progressUpdate = ProgressUpdate;
        // Progress text uses the series name, optionally followed by volume and chapter, as given
        // by this template.
        Global.progressFormatter = new NameFormatter("{%s}{ v%v}{ c%c}");
        Global.renameSeriesFolder = RenameSeriesFolder;

        AlignedColumnHeaderCell.CenterDgvCbCols(dgvQueue);
        AlignedColumnHeaderCell.Replace(colDlPriority, DataGridViewContentAlignment.MiddleCenter, true);
        AlignedColumnHeaderCell.Replace(colDlChap, DataGridViewContentAlignment.MiddleRight, true);
        AlignedColumnHeaderCell.Replace(colDlVol, DataGridViewContentAlignment.MiddleRight, true);

        // The basic client is wrapped by the HTTP queue, which the complex client uses. The
        // download queue gets the grid, the complex client and this form. _mangadexBasic is kept
        // for Login in MainForm_Shown.
        _mangadexBasic = new MangaDexBasic();
        HttpQueue session = new HttpQueue(_mangadexBasic);

        _mangadex = new MangaDexComplex(session);
        _dlQueue = new DlQueue(dgvQueue, _mangadex, this);

        // These events can be raised from background work, so each handler marshals to the UI
        // thread before touching controls.
        _mangadex.SeriesUpdate_Event += SeriesUpdate;
        _mangadex.ChapterUpdate_Event += ChapterUpdate;
        _mangadex.GroupUpdate_Event += GroupUpdate;
        _mangadex.AuthorUpdate_Event += AuthorUpdate;
        _mangadex.FavoritesDone_Event += FavoritesDone;
        _mangadex.CoverUpdate_Event += _seriesCover_cb;

        ColorTabInit();

        tvMain.ExpandAll();
        // An item size of (0,1) with fixed sizing hides the tab headers, so pages are chosen only
        // through tvMain.
        tabs.ItemSize = new(0, 1);
        tabs.SizeMode = TabSizeMode.Fixed;
        tvMain.Nodes[4].ExpandAll();
        // Selecting node 0 raises tvMain_AfterSelect, which picks the first tab from the node's
        // Tag.
        tvMain.SelectedNode = tvMain.Nodes[0];

        // Give to UIElements
        ProgBar = pbProgress;
        // Register for power events
        SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;

        // Open a Database if set up
        _OpenWithNewDB();

        // Moving the window while _noticeMove is false keeps MainForm_Move from saving the
        // half-applied position back into settings.
        _noticeMove = false;
        Global.settings?.formPos.Apply(this, Global.settings.winJiggle1, 800, 400);
        _noticeMove = true;
    }

    // ######
    // Form
    // ######

    private void MainForm_Shown(object sender, EventArgs e)
    {
        // Each column keeps its auto-sized width scaled by 0.8 (100 px becomes 80). Auto-sizing is
        // turned off before assigning, so the new width is kept.
        List<DataGridViewColumn> columns = new()
        {
            colDlStatus, colDlGet, colDlPriority, colDlVol, colDlChap, colDlLang
        };

        foreach (var column in columns)
        {
            int shrinkWidth = (int)(column.Width * 0.8);
            column.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            column.Width = shrinkWidth;
        }

        Refresh();

        // An invalid name format sends the user to the save options first. Otherwise, with a
        // database open but any of the four credentials blank, the no-database options page is
        // shown.
        if (Global.nameFormatter != null && !Global.nameFormatter.IsValid)
        {
            tabs.SelectedIndex = (int)eTabs.OptionsSave;
        }
        else if (Global.db != null)
        {
            // missing logins?
            if (string.IsNullOrWhiteSpace(Global.settings?.username) ||
                string.IsNullOrWhiteSpace(Global.settings?.password) ||
                string.IsNullOrWhiteSpace(Global.settings?.apiKeyName) ||
                string.IsNullOrWhiteSpace(Global.settings?.apiSecret))
            {
                tabs.SelectedIndex = (int)eTabs.OptionsNoDb;
            }
        }

        // Do database check on open?
        if (Global.db != null && Global.settings != null && !Global.settings.oneshotCheckDone)
        {
            Global.db.DoOneshotCheck();
            Global.settings.oneshotCheckDone = true;
        }

        // Update charts based on first load of chapter table
        InitChapters();

        // Subscribed after InitChapters so selection changes only reload the cover once the grids
        // are built.
        _dlQueue.SelectedRowUpdatedEvents += _dlQueueSelectedRowUpdated;

        // Update checks run at most once a day: a last check at 09:00 yesterday allows a new one
        // from 09:00 today. Messages containing "Curl Error" are reported as a network problem
        // instead of the raw text.
        if (Global.settings != null && Global.settings.pmdUpdate && DateTime.Now > Global.settings.lastUpdateCheck + TimeSpan.FromDays(1))
        {
            try
            {
                Global.selnotro.checkForPmdUpdate(this);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Join("\r\n", new[] {
                    "Checking for or Downloading a new version failed.",

                    ex.Message.Contains("Curl Error") ? "It looks like it was a network error and might fix itself in a bit." : ex.Message,

                    "Sorry about that!",
                    "You can go to https://pmd-home.example/pmd and check/download directly."
                    }), "Update Failed");
            }
        }

        // Without a database or any one credential, startup stops here: no login, no help prompt
        // and no find scheduling.
        if (Global.db == null ||
            string.IsNullOrWhiteSpace(Global.settings?.username) ||
            string.IsNullOrWhiteSpace(Global.settings?.password) ||
            string.IsNullOrWhiteSpace(Global.settings?.apiKeyName) ||
            string.IsNullOrWhiteSpace(Global.settings?.apiSecret))
        {
            return;
        }

        // Try to login first
        if (Global.settings.start == Settings.eStart.noLogin)
        {
            Log.Append(RTLog.ELevel.WARNING, "Not logging in yet!");
        }
        else
        {
            try
            {
                if (!_mangadexBasic.Login(_AuthCheck_cb))
                {
                    Log.Append(RTLog.ELevel.ERROR, "Couldn't Login! Check your username, password, API key name, and API secret.");
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.Append(RTLog.ELevel.ERROR, $"Couldn't Login {ex.Message}! Check your username, password, API key name, and API secret.");
                return;
            }
        }

        // The flag is cleared whether the user answers Yes or No, so the prompt appears only once.
        if (Global.settings.showHelpOnce)
        {
            if (MessageBox.Show(
                "(This will only show once per database)\r\n\r\n" +
                "PMDL has keyboard help now, in case you might be missing some shortcuts. You can view it with F1.\r\n\r\n" +
                "Show it now?",
                "New Help!", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                f1ToolStripMenuItem_Click(null, null);
            }

            Global.settings.showHelpOnce = false;
        }

        // Potentially reget all Groups - called after login
        if (Global.settings.regetAllGroups)
        {
            // Group refetching runs after login because it goes through the logged-in site client.
            _mangadex.RecheckKnownGroups(null);
        }


        // Now check for a find?
        if (Global.settings.start == Settings.eStart.get || Global.settings.start == Settings.eStart.check)
        {
            _scheduleNextFind();
            _dlQueue.FindNewFavorites(getNew: Global.settings.start == Settings.eStart.get);
            dgvQueue.Focus();
        }
        else
        {
            _scheduleNextFind();
        }
    }

    /// <summary>
    /// Login callback: success marks the progress done and saves settings to the open database;
    /// failure shows the info text as a started step.
    /// </summary>
    private void _AuthCheck_cb(string info, bool loginOk)
    {
        ProgressUpdate(loginOk ? eProgressType.done : eProgressType.start, info, 1, 1);
        if (loginOk)
        {
            if (Global.db != null)
            {
                Global.settings?.Save(Global.db);
            }
        }
    }

    /// <summary>
    /// A new queue row selection can change which series cover is shown.
    /// </summary>
    private void _dlQueueSelectedRowUpdated(object sender, DlQueue.SelectedRowUpdatedArgs args)
    {
        LoadCover();
    }

    /// <summary>
    /// A manual find uses the same rule as startup: new chapters are fetched only in the get start
    /// mode.
    /// </summary>
    private void btnFindNew_Click(object sender, EventArgs e)
    {
        _dlQueue.FindNewFavorites(getNew: Global.settings != null && Global.settings.start == Settings.eStart.get);
        dgvQueue.Focus();   // focus on dgv
    }

    /// <summary>
    /// The flag is cleared around Save in case saving moves the form and raises this event again.
    /// </summary>
    private void MainForm_Move(object sender, EventArgs e)
    {
        if (_noticeMove && Global.settings != null)
        {
            _noticeMove = false;
            Global.settings.formPos.Save(this, false);
            _noticeMove = true;
        }
    }

    /// <summary>
    /// Order matters: queued chapters and settings are written and covers flushed while the
    /// database is still open, and _closeDB runs last.
    /// </summary>
    private void Main_FormClosing(object sender, FormClosingEventArgs e)
    {
        // Save any remaining chapters
        _dlQueue.SaveRemainingChapters();

        // SystemEvents is static and would keep this form referenced and called after close if
        // left subscribed.
        SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;

        if (Global.db != null && Global.settings != null)
        {
            // In case some properties were modified
            Global.settings.Save(Global.db);
            // The covers flush takes the current show-cover flags for H series and oneshots.
            Global.db.FlushCovers(Global.settings.showCoversH, Global.settings.showCoversOneshot);
        }

        _closeDB();
    }

    #region ####### Power
    /// <summary>
    /// Resuming from sleep triggers a find check flagged as a wakeup.
    /// </summary>
    private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e) 
    {
        if (e.Mode == PowerModes.Resume)
        {
            // Check after waking from sleep
            CheckForNextFind(isWakeup: true);
        }
    }

    #endregion ####### Power

    #region ####### Tabs and Tree

    /// <summary>
    /// Owner-draws each node in theme colors. The background spans the full control width from
    /// tvMain.Left, not just the node's text bounds.
    /// </summary>
    private void tvMain_DrawNode(object sender, DrawTreeNodeEventArgs e)
    {
        if (e.Node == null)
        {
            return;
        }

        // Node 1 during construction happens way before theme is set
        if (Global.theme == null)
        {
            return;
        }

        // The selected node gets the select background while the tree has focus and the
        // inactive-select background otherwise; its text color is the select foreground either
        // way.
        bool selected = (e.Node == tvMain.SelectedNode);
        bool focused = e.Node.TreeView?.Focused == true;

        Color fg;
        Brush bg;
        if (selected)
        {
            fg = Global.theme[eThemeItems.select].fg;
            bg = new SolidBrush(focused ? Global.theme[eThemeItems.select].bg : Global.theme[eThemeItems.inactSelect].bg);
        }
        else
        {
            fg = Global.theme[eThemeItems.nav].fg;
            bg = new SolidBrush(Global.theme[eThemeItems.nav].bg);
        }
        Font nodeFont = e.Node.NodeFont ?? e.Node.TreeView?.Font;
        Rectangle rec = new Rectangle(tvMain.Left, e.Bounds.Top, tvMain.Width, e.Bounds.Height);

        e.Graphics.FillRectangle(bg, rec);
        // The brush is created per draw, so it is disposed right after filling.
        bg.Dispose();
        TextRenderer.DrawText(e.Graphics, e.Node.Text, nodeFont, e.Bounds, fg, TextFormatFlags.Default);
    }

    private void tvMain_AfterSelect(object sender, TreeViewEventArgs e)
    {
        // A node's Tag holds its tab index as a string; nodes without a Tag, such as group
        // headers, leave the tab unchanged.
        if (e.Node != null && e.Node.Tag != null)
        {
            tabs.SelectedIndex = Int32.Parse((string)e.Node.Tag);
        }
    }

    private void tabs_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Find, clear and download buttons appear only on the download queue page.
        bool showDlButtons = (tabs.SelectedIndex == (int)eTabs.DLQueue);
        btnFindNew.Visible = showDlButtons;
        btnDlClear.Visible = showDlButtons;
        btnDownload.Visible = showDlButtons;

        Control? focus;
        // List pages are filled by their Init methods when the page is first opened; option pages
        // need no setup or focus.
        switch ((eTabs)tabs.SelectedIndex)
        {
            case eTabs.NewSeries:
                InitNewSeries();
                focus = tblNewSeries;
                break;

            case eTabs.DLQueue:
                focus = dgvQueue;
                break;

            case eTabs.Series:
                InitSeries();
                focus = dgvSeries;
                break;

            case eTabs.Authors:
                InitAuthors();
                focus = dgvAuthors;
                break;

            case eTabs.Groups:
                InitGroups();
                focus = dgvGroups;
                break;

            case eTabs.OptionsGeneral:
                focus = null;
                break;
            case eTabs.OptionsLanguage:
            case eTabs.OptionsSave:
            case eTabs.OptionsAdvanced:
            case eTabs.OptionsColor:
            case eTabs.OptionsNoDb:
            default:
                focus = null;
                break;
        }

        // Can't set focus immediately because other stuff gets focus later
        if (focus != null)
        {
            // Focus is set after a 200 ms delay on a worker task, marshalled back to the control's
            // thread, so controls that take focus later in the switch do not override it.
            Control c = focus;
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(200);
                Global.InvokeIfRequired(c, () =>
                {
                    c.Focus();
                });
            });
        }

        // An open help window follows the current page.
        if (helpForm is { Visible: true })
        {
            helpForm.switchTab((eTabs)tabs.SelectedIndex);
        }

        // who knows?
        LoadCover();
    }

    #endregion ####### Tabs and Tree

    #region ####### Queue

    // Called even at startup, since it needs to set the DL button enabled
    private void _updateDlButton(bool dling)
    {
        // The field is set before the marshalled block so other checks of _downloading see the new
        // state at once.
        _downloading = dling;

        // Both for DL thread update and for button push when just waiting for a find
        Global.InvokeIfRequired(this, () =>
        {
            // When downloading stops, the button comes back, the next find is scheduled and unused
            // series tags are trimmed from the database.
            if (_downloading)
            {
                btnDownload.Enabled = false;
            }
            else
            {
                btnDownload.Enabled = true;
                _scheduleNextFind();
                Global.db?.Trim();  // flush series tags if any unused
            }
        });
    }

    private void btnDlQueue_Click(object sender, EventArgs e)
    {
        // Ignores clicks while a download is already running, so Start is not called twice.
        if (!_downloading)
        {
            _updateDlButton(true);
            _dlQueue.Start();
        }
    }

    // https://stackoverflow.com/a/16440278/1050448
    // I still need to do these on enter/leave because I use inactSelect for the system for when it's not focused
    private void dgvQueue_Enter(object sender, EventArgs e)
    {
        // The grid shows the active selection colors while focused; dgvQueue_Leave switches back
        // to the inactive ones.
        if (Global.theme != null)
        {
            dgvQueue.DefaultCellStyle.SelectionForeColor = Global.theme[eThemeItems.select].fg;
            dgvQueue.DefaultCellStyle.SelectionBackColor = Global.theme[eThemeItems.select].bg;
        }
    }

    private void dgvQueue_Leave(object sender, EventArgs e)
    {
        if (Global.theme != null)
        {
            dgvQueue.DefaultCellStyle.SelectionForeColor = Global.theme[eThemeItems.inactSelect].fg;
            dgvQueue.DefaultCellStyle.SelectionBackColor = Global.theme[eThemeItems.inactSelect].bg;
        }
    }

    private void btnDlClear_Click(object sender, EventArgs e)
    {
        // Clearing rows can change the selected queue entry, so the cover is reloaded.
        _dlQueue.ClearCompleted();
        LoadCover();
    }

    private void dgvQueue_SelectionChanged(object sender, EventArgs e)
    {
        LoadCover();
    }

    #endregion ####### Queue

    /// <summary>
    /// Moves a series folder when its name or H flag changes, only if renameFolder is on. The old
    /// path is formatted from the series' current values with the formatter and save directory for
    /// its H flag. The new path replaces the series value with newName and uses newH's formatter
    /// and directory. The parent of each combined path is the folder that is moved. A missing
    /// source folder means nothing to move; any exception is logged with the series name.
    /// </summary>
    private static void RenameSeriesFolder(Series series, string newName, bool newH)
    {
        // Folders follow name and H changes only when the user asked for it.
        if (Global.settings?.renameFolder != true)
        {
            return;
        }
        if (series == null)
        {
            Log.Append(RTLog.ELevel.ERROR, "RenameSeriesFolder: Called with null series, newName is {0}", newName);
            return;
        }
        try
        {

            // Store old name
            NameFormatter.ValuesDict values = MainForm.GetNameFormatValues(series, chapter: null, group: null);
            NameFormatter formatter = series.h && Global.hNameFormatter != null ? Global.hNameFormatter : Global.nameFormatter;
            // An empty H save directory falls back to the normal save directory.
            string sourceParentDir = series.h && !string.IsNullOrWhiteSpace(Global.settings?.saveHDir) ? Global.settings.saveHDir : Global.settings?.saveDir;
            string sourceSubDir = Global.SanitizeFilename(formatter?.Format(values, NameFormatter.notPageIgnore))?.Trim();
            ZetaLongPaths.ZlpDirectoryInfo sourceDirZ = ZetaLongPaths.ZlpPathHelper.CombineDirectory(sourceParentDir, sourceSubDir);
            var sourceDir = sourceDirZ.Parent;

            // Nothing to do
            if (!sourceDir.Exists) 
            {
                return;
            }

            // Store new name
            formatter = newH && Global.hNameFormatter != null ? Global.hNameFormatter : Global.nameFormatter;
            // As for the source path, an empty H directory falls back to the normal save
            // directory.
            string? newParentDir = newH && !string.IsNullOrWhiteSpace(Global.settings?.saveHDir) ? Global.settings.saveHDir : Global.settings?.saveDir;
            // Only the series variable changes; every other value is kept from the old path.
            values[NameFormatter.eVariable.series] = newName;
            string? newSubDir = Global.SanitizeFilename(formatter?.Format(values, NameFormatter.notPageIgnore))?.Trim();
            ZetaLongPaths.ZlpDirectoryInfo newDirZ = ZetaLongPaths.ZlpPathHelper.CombineDirectory(newParentDir, newSubDir);
            var newDir = newDirZ.Parent;

            // Move
            sourceDir.MoveTo(newDir);

            Log.Append(RTLog.ELevel.NORMAL, "   Renamed {0} to {1}", sourceDir.FullName, newDir.FullName);
        }
        catch (Exception ex)
        {
            Log.Append(RTLog.ELevel.ERROR, "   Error renaming {0}: {1}", series.name ?? "???", ex.Message);
        }
    }

    /// <summary>
    /// Builds the formatter values for a series and an optional chapter. Chapter titles over 80
    /// characters are cut to 80 on the chapter object itself, and backslashes in the title become
    /// underscores. The full language name starts as the abbreviation and is replaced when
    /// LanguageAbbrevMap knows it. Date and time use the current culture's short formats.
    /// UpdateNameFormatValues then adds authors and group.
    /// </summary>
    public static NameFormatter.ValuesDict GetNameFormatValues(Series series, Chapter? chapter, Group? group)
    {
        NameFormatter.ValuesDict formatValues = new NameFormatter.ValuesDict
        {
            [NameFormatter.eVariable.series] = series.showName,
        };

        if (series.h)
        {
            formatValues[NameFormatter.eVariable.HSeries] = "H";
        }

        if (chapter != null)
        {
            formatValues[NameFormatter.eVariable.volume] = chapter.volume;
            formatValues[NameFormatter.eVariable.chapter] = chapter.chapter;
            if (chapter.title.Length > 80)
            {
                chapter.title = chapter.title.Substring(0, 80);
            }
            formatValues[NameFormatter.eVariable.title] = chapter.title.Replace("\\", "_");
            formatValues[NameFormatter.eVariable.langAbbrev] = chapter.language;
            formatValues[NameFormatter.eVariable.langFull] = chapter.language;
            if (Database.LanguageAbbrevMap.TryGetValue(chapter.language, out Language language))
            {
                formatValues[NameFormatter.eVariable.langFull] = language.full;
            }
            formatValues[NameFormatter.eVariable.date] = chapter.time.ToShortDateString();
            formatValues[NameFormatter.eVariable.time] = chapter.time.ToShortTimeString();
        }

        UpdateNameFormatValues(formatValues, series, chapter, group);

        return formatValues;
    }

    /// <summary>
    /// Overwrites series, H, authors and group in an existing value set; a null set is ignored.
    /// </summary>
    public static void UpdateNameFormatValues(NameFormatter.ValuesDict format, Series series, Chapter? chapter, Group? group)
    {
        if (format == null)
        {
            return;
        }

        format[NameFormatter.eVariable.series] = series.showName;
        if (series.h)
        {
            format[NameFormatter.eVariable.HSeries] = "H";
        }

        // Without a database both strings are empty and the authors value is not set.
        string authorsStr = Global.db?.AuthorsToNames(series.authors, 2) ?? "";
        string artistsStr = Global.db?.AuthorsToNames(series.artists, 2) ?? "";
        bool haveAuthors = !string.IsNullOrWhiteSpace(authorsStr);
        bool haveArtists = !string.IsNullOrWhiteSpace(artistsStr);
        // Authors and artists are merged: equal strings appear once, different ones join as "A,
        // B", and a lone one is used by itself. With neither, the authors key is not written.
        if (haveAuthors)
        {
            if (haveArtists)
            {
                if (authorsStr == artistsStr)
                {
                    format[NameFormatter.eVariable.authors] = authorsStr;
                }
                else
                {
                    format[NameFormatter.eVariable.authors] = $"{authorsStr}, {artistsStr}";
                }
            }
            else
            {
                format[NameFormatter.eVariable.authors] = authorsStr;
            }
        }
        else if (haveArtists)
        {
            format[NameFormatter.eVariable.authors] = artistsStr;
        }

        if (group != null)
        {
            format[NameFormatter.eVariable.group] = group.name;
        }
    }

    #region ####### Progress

    /// <summary>
    /// Marshals to the progress bar's thread. Every call first sets the text and resets the value
    /// to 0, then the type decides the range. done, error and queueDone fill the bar as 1 of 1.
    /// progress shows value of maximum with numbers, e.g. 30 of 120.
    /// </summary>
    private void ProgressUpdate(eProgressType type, string text, int value, int maximum)
    {
        Global.InvokeIfRequired(pbProgress, () =>
        {
            pbProgress.CustomText = text;
            pbProgress.Value = 0;

            switch (type)
            {
                case eProgressType.queueStart:
                    pbProgress.CustomText = text;
                    pbProgress.ShowNumbers = false;
                    pbProgress.Maximum = 1;
                    pbProgress.Value = 0;
                    // Start and end of a queue run also switch the download button state.
                    _updateDlButton(dling: true);
                    break;
                case eProgressType.start:
                    pbProgress.CustomText = text;
                    pbProgress.ShowNumbers = false;
                    pbProgress.Maximum = 1;
                    pbProgress.Value = 0;
                    break;
                case eProgressType.progress:
                    pbProgress.CustomText = text;
                    pbProgress.Maximum = maximum;
                    pbProgress.Value = value;
                    pbProgress.ShowNumbers = true;
                    break;
                case eProgressType.done:
                    pbProgress.Maximum = 1;
                    pbProgress.Value = 1;
                    pbProgress.ShowNumbers = false;
                    break;
                case eProgressType.error:
                    pbProgress.Maximum = 1;
                    pbProgress.Value = 1;
                    pbProgress.ShowNumbers = false;
                    break;
                case eProgressType.queueDone:
                    pbProgress.Maximum = 1;
                    pbProgress.Value = 1;
                    pbProgress.ShowNumbers = false;
                    _updateDlButton(dling: false);
                    break;
            }

            pbProgress.Refresh();
        });
    }

    #endregion ####### Progress

    #region ####### Buttons

    /// <summary>
    /// The button state is cleared before the queue is stopped.
    /// </summary>
    private void btnCancel_Click(object? _, EventArgs e)
    {
        Log.Append(RTLog.ELevel.WARNING, "Cancel Button hit");
        _updateDlButton(false);
        _dlQueue.Stop();
    }

    #endregion ####### Buttons

    private void btnDeleteCovers_Click(object sender, EventArgs e)
    {
        if (Global.db == null)
        {
            return;
        }

        // Deletion runs only after an explicit Yes.
        if (MessageBox.Show(string.Join("\n", deleteCoversText), "Delete Cover Data?", MessageBoxButtons.YesNo) != DialogResult.Yes)
        {
            return;
        }

        // The continuation runs only if the task faults; it logs the base exception's message and
        // marks the progress as an error.
        DeleteCovers().ContinueWith(t =>
        {
            Log.Append(RTLog.ELevel.ERROR, "Deleting covers failed: {0}", t.Exception?.GetBaseException().Message);
            ProgressUpdate(eProgressType.error, "Deleting covers failed", 0, 0);
        }, TaskContinuationOptions.OnlyOnFaulted);
    }

    /// <summary>
    /// Reads all series on the caller's thread and clears _coversRequested so covers can be
    /// requested again. Each series with a stored image has it removed, its image id reset and
    /// fixedImage cleared, and is saved. Series with no or empty image count as already clear.
    /// Everything runs in one transaction on a background task.
    /// </summary>
    private Task DeleteCovers()
    {
        List<Series> series = Global.db.GetAllSeries();
        _coversRequested.Clear();

        int missing = 0;
        int count = 0;

        return Task.Factory.StartNew(() =>
        {
            using (TransactionScope transaction = new TransactionScope())
            {
                foreach (Series s in series)
                {
                    byte[]? image = Global.db.GetSeriesImage(s.id);
                    if (image == null || image.Length == 0)
                    {
                        missing++;
                        continue;
                    }

                    Global.db.SaveSeriesImage(s.id, null);
                    s.imageId = "";
                    s.fixedImage = false;
                    Global.db.SaveSeries(s);
                    count++;

                    // Progress is reported every 100 deletions: with 1,000 series the bar updates
                    // at 100, 200 and so on.
                    if (count % 100 == 0)
                    {
                        ProgressUpdate(count == 0 ? eProgressType.start : eProgressType.progress, "Deleting Covers", count, series.Count);
                    }
                }

                ProgressUpdate(eProgressType.done, $"{count} covers deleted, {missing} already clear", 0, 0);

                // The database is vacuumed before the transaction is completed.
                Global.db.Vacuum();
                transaction.Complete();
            }
        });
    }
}
