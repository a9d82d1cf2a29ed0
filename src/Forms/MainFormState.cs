/*
 * Holds the main window's shared state and a few helpers: the grid tables, views and binding
 * sources, timers, theme tables and the download queue. Opening a database first closes any open
 * one, then builds Global.db and Global.settings before the colour tab, options and queued
 * chapters are reloaded. Each grid builds itself once on first use, guarded by its _inited flag,
 * and then binds its view to the grid. Key handlers turn + and - into priority steps and route
 * shortcut keys to the grid's context menu items. Browser pages are launched through the shell,
 * one per selected item.
 */
using System.Data;
using System.Diagnostics;
using System.IO;
using PoliteMangadexDL.UIElements;

namespace PoliteMangadexDL.Forms;

public partial class MainForm
{
    public const string AppName = "PMDL";
    public static TextProgressBar? ProgBar;
    private static MainForm? _this;

    private DateTime _nextFindTime;
    private Bitmap _blankImage;
    private List<string> deleteWarning;
    private readonly string[] recheckSeriesText = new[] {
        "This will read your whole Favorites list at Mangadex and update every series on it,",
        "then check each of them for chapters you don't have yet.",
        "",
        "It makes a lot of requests and can take quite a while.",
        "",
        "Do you want to do this?",
    };
    // Group 2 is the series id.
    private static readonly System.Text.RegularExpressions.Regex reSeriesId =
        new(@"^https?://(www\.)?mangadex\.org/title/([0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12})");
    private int _seriesCount;

    private MangaDexBasic _mangadexBasic;
    private SiteComplex _mangadex;
    private DlQueue _dlQueue;
    private bool _noticeMove;
    private bool _downloading;
    private F1? helpForm;
    private System.Threading.Timer? _scheduleTimer;
    private System.Threading.Timer? _loadChapterTimer;
    private System.Threading.Timer? _loadCoverTimer;
    private static readonly ImageConverter _imgConverter = new();

    // Series grid
    private DataTable _dtSeries;
    private DataView _dvSeries;
    private BindingSource _bsSeries;
    private DataColumn dtSeriesId, dtSeriesSeries, dtSeriesFavorite, dtSeriesPriority, dtSeriesOneshot, dtSeriesH,
        dtSeriesCustomSave, dtSeriesName, dtSeriesLastUpdate;
    private DgvFilterBox? seriesFilterBox;
    private DgvTypeSearch seriesTypeSearch;
    private DgvMultiSort seriesSort;
    private bool _initedSeries;
    private Font _favoriteFont, _unFavoriteFont;

    // Chapters grid
    private DataTable _dtChapters;
    private DataView _dvChapters;
    private BindingSource _bsChapters;
    private DataColumn dtChaptersInfo, dtChaptersDone, dtChaptersVol, dtChaptersVolSort, dtChaptersChap, dtChaptersChapSort,
        dtChaptersLang, dtChaptersTitle, dtChaptersGroup, dtChaptersTime;
    private DgvMultiSort _sortChapters;
    private bool _initedChapters;
    private readonly Dictionary<string, DataRow> chapterRows = new();
    private int chaptersChangeIgnore;
    private Database.Series? chaptersSeries;
    private Database.Series? nextChaptersSeries;
    private Database.Chapter? _loadChapterSelect;

    // Groups grid
    private DataTable _dtGroups;
    private DataView _dvGroups;
    private BindingSource _bsGroups;
    private DgvFilterBox groupsFilter;
    private DgvMultiSort groupsSort;
    private DgvTypeSearch groupsTypeSearch;
    private bool _initedGroups;

    // Authors grid
    private DataTable _dtAuthors;
    private DataView _dvAuthors;
    private BindingSource _bsAuthors;
    private DgvFilterBox authorsFilter;
    private DgvMultiSort authorsSort;
    private DgvTypeSearch authorsTypeSearch;
    private bool _initedAuthors;

    // New series
    private int _currentRow;
    private bool _initedNewSeries;

    // Colours
    private int _ignoreDgvColorChanged;
    private bool _themeHasChanges;
    private readonly Dictionary<string, Theme> _themes = new();
    private readonly List<Theme> _builtInThemes = new();
    private Dictionary<eThemeItems, string> _themeDesc;
    private Dictionary<eThemeItems, string> _themeExample;
    // Controls of these types take the main colours in ApplyColorsToForm.
    private static readonly HashSet<Type> _commonControlType = new() {
        typeof(Label), typeof(CheckBox), typeof(RadioButton), typeof(GroupBox), typeof(Panel), typeof(TabPage),
        typeof(TabControl), typeof(SplitContainer), typeof(SplitterPanel), typeof(TableLayoutPanel),
        typeof(FlowLayoutPanel), typeof(NumericUpDown), typeof(LinkLabel), typeof(PictureBox), typeof(UserControl),
    };
    // Set Background copies the main background to these items.
    private static readonly HashSet<eThemeItems> _setBgItems = new() {
        eThemeItems.nav, eThemeItems.list, eThemeItems.listHeader, eThemeItems.textBox,
    };
    private DataGridViewColumn colColorsInfo;
    private DataGridViewTextBoxColumn colColorsName;
    private ColorPickerCombo.ColorPickerColumn colColorsBg;
    private ColorPickerCombo.ColorPickerColumn colColorsFg;
    private DataGridViewTextBoxColumn colColorsExample;

    /// <summary>
    /// Opens (or creates) the database FindDatabase found, and loads everything that depends on it.
    /// </summary>
    private void _OpenWithNewDB()
    {
        // Closing first leaves Global.db null, so nothing keeps using the old database while the
        // new one is set up.
        _closeDB();
        Log.Append(RTLog.ELevel.NORMAL, "Opening database {0}", Global.dbFile);
        // A new instance every time. Init opens Global.dbFile, and the two cleanup calls after it
        // run on that file before anything else reads from it.
        Global.db = new Database();
        Global.db.Init(Global.dbFile);
        Global.db.LanguageConvert();
        Global.db.DeleteChaptersWithNoSeries();
        // Settings is built over the open, already cleaned database, so it must come after the
        // calls above.
        Global.settings = new Settings(Global.db);

        // These run last, once both Global.db and Global.settings point at the new database.
        ColorTabOnNewDb();
        InitOptions();
        _dlQueue.RestoreChapters();
    }

    /// <summary>
    /// Works with no database open: the null-conditional skips Close, and db ends up null either
    /// way.
    /// </summary>
    private void _closeDB()
    {
        Global.db?.Close();
        Global.db = null;
    }

    /// <summary>
    /// Builds the series filter from the two checkboxes. With both unchecked it gives "Favorite =
    /// true AND Oneshot = false". With both checked the list is empty and the result is an empty
    /// string.
    /// </summary>
    private string _GetSeriesFilterPfx()
    {
        List<string> filters = [];
        if (!cbShowUnfavorited.Checked)
            filters.Add("Favorite = true");
        if (!cbShowOneshots.Checked)
            filters.Add("Oneshot = false");
        return string.Join(" AND ", filters);
    }

    /// <summary>
    /// Runs only once. The flag is set before anything is built, so a second call returns at once
    /// even if this one is still running.
    /// </summary>
    private void InitAuthors()
    {
        if (_initedAuthors)
            return;
        _initedAuthors = true;

        dgvAuthors.AutoGenerateColumns = false;
        // A case-insensitive table, so the Name filter and sort ignore letter case.
        _dtAuthors = new DataTable { CaseSensitive = false };
        // Columns in the order _loadAuthorsDgv and UpdateAuthorGrid add their values.
        _dtAuthors.PrimaryKey = [_dtAuthors.Columns.Add("Id", typeof(string))];
        _dtAuthors.Columns.Add("Author", typeof(Database.Author));
        _dtAuthors.Columns.Add("Deleted", typeof(bool));
        _dtAuthors.Columns.Add("Ignore", typeof(bool));
        _dtAuthors.Columns.Add("Favorite", typeof(bool));
        _dtAuthors.Columns.Add("Name", typeof(string));

        // Deleted authors stay in the table but are hidden here. The same "NOT Deleted" text is
        // passed to the filter box below, so change both together.
        _dvAuthors = new DataView(_dtAuthors) { RowFilter = "NOT Deleted" };
        _bsAuthors = new BindingSource { DataSource = _dvAuthors, Sort = "Name ASC" };
        // Rows are loaded before the grid is bound at the next line.
        _loadAuthorsDgv();
        dgvAuthors.DataSource = _bsAuthors;
        AuthorsUpdateThemeColors();

        authorsSort = new DgvMultiSort(dgvAuthors, _bsAuthors);
        authorsSort.SetSortOrder([new KeyValuePair<DataGridViewColumn, bool>(colAuthorsName, true)]);
        authorsFilter = new DgvFilterBox(tbFilterAuthors, btnClearAuthorsFilter, _dvAuthors, _bsAuthors, "Name", "NOT Deleted");
        authorsTypeSearch = new DgvTypeSearch(dgvAuthors, colAuthorsName.Index, lblAuthorsTypeSearch);
        dgvAuthors.CellMouseUp += DgvAuthors_CellMouseUp;
        dgvAuthors.CellFormatting += DgvAuthors_CellFormatting;
        dgvAuthors.Enter += dgvAuthors_Enter;
        dgvAuthors.Leave += dgvAuthors_Leave;
        tbFilterAuthors.KeyDown += tbFilterAuthor_KeyDown;
    }

    /// <summary>
    /// One help window, made on first use; closing it only hides it.
    /// </summary>
    private void f1ToolStripMenuItem_Click(object? sender, EventArgs? e)
    {
        // The IsDisposed check covers a window that was destroyed after all. A fresh one is then
        // themed and centred on this form.
        if (helpForm == null || helpForm.IsDisposed)
        {
            helpForm = new F1();
            ApplyColorsToForm(helpForm);
            Global.CenterForm(this, helpForm);
        }
        // The help page is switched to match the current tab on every click, not only when the
        // window is made. The cast relies on the tab order matching eTabs.
        helpForm.switchTab((eTabs)tabs.SelectedIndex, force: true);
        helpForm.Show();
        helpForm.BringToFront();
    }

    // Runs the item of the grid's own context menu whose shortcut was pressed (ContextItem).
    private void _contextMenuKeys(object? sender, KeyEventArgs e)
    {
        // Only a control that has its own ContextMenuStrip is handled; any other sender is
        // ignored.
        if (sender is not Control { ContextMenuStrip: { } menu })
            return;
        // Only top-level menu items are checked. Separators and items inside submenus never match.
        foreach (ToolStripMenuItem item in menu.Items.OfType<ToolStripMenuItem>())
        {
            // Tag is compared with the full KeyData, modifiers included, so Ctrl+D matches only a
            // tag of Keys.Control | Keys.D.
            if (item.Tag is Keys keys && keys == e.KeyData)
            {
                // The first matching item wins. The key is swallowed so the grid doesn't also act
                // on it.
                e.SuppressKeyPress = true;
                item.PerformClick();
                return;
            }
        }
    }

    // +/- on the series or queue grid (F1 help): the priority step, 0 for any other key.
    internal static int PriorityKeyDelta(KeyEventArgs e) =>
        e.Control || e.Alt ? 0 : e.KeyCode is Keys.Add or Keys.Oemplus ? 1 : e.KeyCode is Keys.Subtract or Keys.OemMinus ? -1 : 0;

    // Opens each page in the browser, asking first when there are several; stops at the first
    // launch failure.
    internal static void OpenInBrowser(string what, List<string> urls)
    {
        // With one url nothing is asked, and with none the loop does nothing.
        if (urls.Count > 1 && MessageBox.Show($"You have {urls.Count} {what} selected. Open {urls.Count} tabs?",
                "Open Browser Tabs", MessageBoxButtons.YesNo) == DialogResult.No)
            return;
        foreach (string url in urls)
        {
            try
            {
                // UseShellExecute hands the url to the system's default handler rather than
                // running it as a program.
                Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // After the first failure the remaining urls are skipped, so the error is logged
                // only once.
                Log.Append(RTLog.ELevel.ERROR, "Can't launch browser: {0}", ex.Message);
                break;
            }
        }
    }

    /// <summary>
    /// Each selected series moves one step from its own current priority. A mixed selection keeps
    /// its differences.
    /// </summary>
    private void dgvSeries_KeyDown(object? sender, KeyEventArgs e)
    {
        int delta = PriorityKeyDelta(e);
        if (delta == 0)
            return;
        foreach (Database.Series series in _selectedSeries())
            SetSeriesPriority(series, series.priority + delta);
        // The key is suppressed only when it was a priority key; other keys pass through to the
        // grid.
        e.SuppressKeyPress = true;
    }

    private void menuSeriesViewOnMangadex_Click(object sender, EventArgs e)
    {
        // One url per selected series, built by _mangadex.GetSeriesViewUrl, so several selected
        // rows lead to the tab prompt.
        OpenInBrowser("Series", _selectedSeries().Select(_mangadex.GetSeriesViewUrl).ToList());
    }
}
