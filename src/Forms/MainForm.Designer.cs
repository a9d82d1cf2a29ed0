using PoliteMangadexDL.UIElements;

namespace PoliteMangadexDL.Forms
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        // Option pages are laid out in rows: a label on the left, its control at OptX.
        private const int OptX = 270;

        private static Label OptLabel(Control page, string text, int y, int x = 20)
        {
            var l = new Label { AutoSize = true, Location = new Point(x, y + 3), Text = text };
            page.Controls.Add(l);
            return l;
        }

        private static T Opt<T>(Control page, T c, int y, int x = OptX, int width = 0) where T : Control
        {
            c.Location = new Point(x, y);
            if (width > 0)
                c.Width = width;
            if (c is CheckBox cb)
                cb.AutoSize = true;
            page.Controls.Add(c);
            return c;
        }

        private static DataGridView NewGrid(string name)
        {
            return new DataGridView
            {
                Name = name,
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                MultiSelect = true,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                RowHeadersVisible = false,
                BorderStyle = BorderStyle.None,
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize,
            };
        }

        private static T Col<T>(string name, string header, string dataProperty, bool readOnly = true) where T : DataGridViewColumn, new()
        {
            return new T
            {
                Name = name,
                HeaderText = header,
                DataPropertyName = dataProperty,
                ReadOnly = readOnly,
                AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells,
                SortMode = DataGridViewColumnSortMode.Programmatic,
            };
        }

        private static ToolStripMenuItem Item(string name, string text, EventHandler click, Keys keys = Keys.None)
        {
            var item = new ToolStripMenuItem { Name = name, Text = text, ShortcutKeys = keys };
            item.Click += click;
            return item;
        }

        // Context-menu shortcuts are run by _contextMenuKeys for the grid that has the menu, so a key
        // works only in its own grid (Mono would take a ShortcutKeys key from every control).
        private static ToolStripMenuItem ContextItem(string name, string text, EventHandler click, Keys keys = Keys.None)
        {
            var item = Item(name, text, click);
            if (keys != Keys.None)
            {
                item.Tag = keys;
                item.ShortcutKeyDisplayString = new KeysConverter().ConvertToString(keys);
            }
            return item;
        }

        private static Panel FilterBar(Control page, TextBox tb, RoundedButton clear, Label typeSearch)
        {
            var bar = new Panel { Dock = DockStyle.Top, Height = 34 };
            bar.Controls.Add(new Label { AutoSize = true, Location = new Point(6, 8), Text = "Filter:" });
            tb.Location = new Point(60, 5);
            tb.Width = 220;
            clear.Location = new Point(284, 4);
            clear.Size = new Size(26, 26);
            clear.Text = "X";
            typeSearch.AutoSize = true;
            typeSearch.Location = new Point(320, 8);
            bar.Controls.AddRange(new Control[] { tb, clear, typeSearch });
            page.Controls.Add(bar);
            return bar;
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();

            // ###### Menus
            mainMenu = new MenuStrip { Name = "mainMenu", Dock = DockStyle.Top };
            actionsToolStripMenuItem = new ToolStripMenuItem { Name = "actionsToolStripMenuItem", Text = "&Actions" };
            findNewToolStripMenuItem = Item("findNewToolStripMenuItem", "&Find New Chapters", btnFindNew_Click, Keys.F5);
            downloadToolStripMenuItem = Item("downloadToolStripMenuItem", "&Download Chapters", btnDlQueue_Click, Keys.Control | Keys.D);
            clearFinishedToolStripMenuItem = Item("clearFinishedToolStripMenuItem", "&Clear Finished Chapters", btnDlClear_Click, Keys.Control | Keys.X);
            addSeriesFromURLToolStripMenuItem = Item("addSeriesFromURLToolStripMenuItem", "Add Favorite Series from &URLs...", addSeriesFromURLToolStripMenuItem_Click, Keys.Control | Keys.U);
            downloadOneshotsToolStripMenuItem = Item("downloadOneshotsToolStripMenuItem", "Download Series from URLs, no Fav&orite...", downloadOneshotsToolStripMenuItem_Click, Keys.Control | Keys.O);
            recheckKnownGroupsSLOWToolStripMenuItem = Item("recheckKnownGroupsSLOWToolStripMenuItem", "Recheck Known Groups (SLOW)", recheckKnownGroupsSLOWToolStripMenuItem_Click);
            recheckKnownAuthorsArtistsSLOWToolStripMenuItem = Item("recheckKnownAuthorsArtistsSLOWToolStripMenuItem", "Recheck Known Authors/Artists (SLOW)", recheckKnownAuthorsArtistsSLOWToolStripMenuItem_Click);
            actionsToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                findNewToolStripMenuItem, downloadToolStripMenuItem, clearFinishedToolStripMenuItem, new ToolStripSeparator(),
                addSeriesFromURLToolStripMenuItem, downloadOneshotsToolStripMenuItem, new ToolStripSeparator(),
                recheckKnownGroupsSLOWToolStripMenuItem, recheckKnownAuthorsArtistsSLOWToolStripMenuItem });
            helpToolStripMenuItem = new ToolStripMenuItem { Name = "helpToolStripMenuItem", Text = "&Help" };
            f1ToolStripMenuItem = Item("f1ToolStripMenuItem", "&Keyboard Help", f1ToolStripMenuItem_Click, Keys.F1);
            aboutPoliteMangadexDownloaderToolStripMenuItem = Item("aboutPoliteMangadexDownloaderToolStripMenuItem", "&About PoliteMangadexDL", aboutPoliteMangadexDownloaderToolStripMenuItem_Click);
            helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { f1ToolStripMenuItem, aboutPoliteMangadexDownloaderToolStripMenuItem });
            mainMenu.Items.AddRange(new ToolStripItem[] { actionsToolStripMenuItem, helpToolStripMenuItem });

            menuSeries = new ContextMenuStrip(components) { Name = "menuSeries" };
            favoriteSeriesInfoToolStripMenuItem = ContextItem("favoriteSeriesInfoToolStripMenuItem", "Favorite", favoriteSeriesInfoToolStripMenuItem_Click, Keys.Insert);
            unfavoriteSeriesInfoToolStripMenuItem = ContextItem("unfavoriteSeriesInfoToolStripMenuItem", "Unfavorite", unfavoriteSeriesInfoToolStripMenuItem_Click, Keys.Delete);
            unfavoriteDeleteSeriesInfoToolStripMenuItem = ContextItem("unfavoriteDeleteSeriesInfoToolStripMenuItem", "Unfavorite and Forget...", unfavoriteDeleteSeriesInfoToolStripMenuItem_Click, Keys.Control | Keys.Delete);
            overrideSeriesNameToolStripMenuItem = ContextItem("overrideSeriesNameToolStripMenuItem", "Change Series Name...", overrideSeriesNameToolStripMenuItem_Click, Keys.Control | Keys.N);
            menuSeriesViewOnMangadex = ContextItem("menuSeriesViewOnMangadex", "View at MangaDex", menuSeriesViewOnMangadex_Click, Keys.Control | Keys.M);
            menuSeriesRecheckCovers = ContextItem("menuSeriesRecheckCovers", "Re-check Cover Images", menuSeriesRecheckCovers_Click, Keys.Control | Keys.I);
            menuSeriesCopyName = ContextItem("menuSeriesCopyName", "Copy Names", menuSeriesCopyName_Click);
            recheckSeriesChaptersToolStripMenuItem = ContextItem("recheckSeriesChaptersToolStripMenuItem", "Recheck Series Chapters", recheckSeriesChaptersToolStripMenuItem_Click);
            menuSeriesRecheckFavorites = ContextItem("menuSeriesRecheckFavorites", "Recheck All Favorites...", menuSeriesRecheckFavorites_Click);
            menuSeries.Items.AddRange(new ToolStripItem[] {
                favoriteSeriesInfoToolStripMenuItem, unfavoriteSeriesInfoToolStripMenuItem, unfavoriteDeleteSeriesInfoToolStripMenuItem,
                new ToolStripSeparator(), overrideSeriesNameToolStripMenuItem, menuSeriesViewOnMangadex, menuSeriesRecheckCovers, menuSeriesCopyName,
                new ToolStripSeparator(), recheckSeriesChaptersToolStripMenuItem, menuSeriesRecheckFavorites });

            menuChapters = new ContextMenuStrip(components) { Name = "menuChapters" };
            menuChaptersViewAtMangadex = ContextItem("menuChaptersViewAtMangadex", "View at MangaDex", menuChaptersViewAtMangadex_Click, Keys.Control | Keys.M);
            menuChaptersAddToQueue = ContextItem("menuChaptersAddToQueue", "Add to Queue", menuChaptersAddToQueue_Click);
            menuChaptersDownloadNow = ContextItem("menuChaptersDownloadNow", "Download Now", menuChaptersDownloadNow_Click);
            menuChaptersMarkAsRead = ContextItem("menuChaptersMarkAsRead", "Mark as Read", menuChaptersMarkAsRead_Click);
            menuChaptersMarkAsUnread = ContextItem("menuChaptersMarkAsUnread", "Mark as Unread", menuChaptersMarkAsUnread_Click);
            var recheckChapters = ContextItem("menuChaptersRecheckSeriesChapters", "Recheck Series Chapters", recheckSeriesChaptersToolStripMenuItem_Click);
            menuChapters.Items.AddRange(new ToolStripItem[] {
                menuChaptersViewAtMangadex, new ToolStripSeparator(), menuChaptersAddToQueue, menuChaptersDownloadNow,
                new ToolStripSeparator(), menuChaptersMarkAsRead, menuChaptersMarkAsUnread, new ToolStripSeparator(), recheckChapters });

            menuGroups = new ContextMenuStrip(components) { Name = "menuGroups" };
            menuGroupsViewOnMangadex = ContextItem("menuGroupsViewOnMangadex", "View at MangaDex", menuGroupsViewOnMangadex_Click, Keys.Control | Keys.M);
            menuGroupsIgnore = ContextItem("menuGroupsIgnore", "Ignore", menuGroupsIgnore_Click);
            menuGroupsUnignore = ContextItem("menuGroupsUnignore", "Unignore", menuGroupsUnignore_Click);
            menuGroupsFake = ContextItem("menuGroupsFake", "Mark Fake", menuGroupsFake_Click);
            menuGroupsUnfake = ContextItem("menuGroupsUnfake", "Unmark Fake", menuGroupsUnfake_Click);
            recheckSelectedGroupsToolStripMenuItem = ContextItem("recheckSelectedGroupsToolStripMenuItem", "Recheck Selected Groups", recheckSelectedGroupsToolStripMenuItem_Click);
            menuGroups.Items.AddRange(new ToolStripItem[] {
                menuGroupsViewOnMangadex, new ToolStripSeparator(), menuGroupsIgnore, menuGroupsUnignore, menuGroupsFake, menuGroupsUnfake,
                new ToolStripSeparator(), recheckSelectedGroupsToolStripMenuItem });

            menuAuthors = new ContextMenuStrip(components) { Name = "menuAuthors" };
            menuAuthorsViewOnMangadex = ContextItem("menuAuthorsViewOnMangadex", "View at MangaDex", menuAuthorsViewOnMangadex_Click, Keys.Control | Keys.M);
            menuAuthorsIgnore = ContextItem("menuAuthorsIgnore", "Ignore", menuAuthorsIgnore_Click);
            menuAuthorsUnignore = ContextItem("menuAuthorsUnignore", "Unignore", menuAuthorsUnignore_Click);
            menuAuthorsFavorite = ContextItem("menuAuthorsFavorite", "Favorite", menuAuthorsFavorite_Click);
            menuAuthorsUnfavorite = ContextItem("menuAuthorsUnfavorite", "Unfavorite", menuAuthorsUnfavorite_Click);
            menuAuthors.Items.AddRange(new ToolStripItem[] {
                menuAuthorsViewOnMangadex, new ToolStripSeparator(), menuAuthorsIgnore, menuAuthorsUnignore, menuAuthorsFavorite, menuAuthorsUnfavorite });

            // ###### Left side: navigation tree and cover
            pnlLeft = new Panel { Name = "pnlLeft", Dock = DockStyle.Left, Width = 210 };
            tvMain = new TreeView
            {
                Name = "tvMain",
                Dock = DockStyle.Fill,
                DrawMode = TreeViewDrawMode.OwnerDrawText,
                HideSelection = false,
                FullRowSelect = true,
                ShowLines = false,
                ItemHeight = 24,
            };
            tvMain.Nodes.AddRange(new TreeNode[] {
                new TreeNode("Download Queue") { Name = "nodeDLQueue", Tag = "0" },
                new TreeNode("Known Series") { Name = "nodeSeries", Tag = "1" },
                new TreeNode("Translation Groups") { Name = "nodeGroups", Tag = "3" },
                new TreeNode("Authors/Artists") { Name = "nodeAuthors", Tag = "4" },
                new TreeNode("Options", new TreeNode[] {
                    new TreeNode("General") { Name = "nodeOptionsGeneral", Tag = "5" },
                    new TreeNode("Login") { Name = "nodeOptionsLogin", Tag = "6" },
                    new TreeNode("Languages") { Name = "nodeOptionsLanguage", Tag = "7" },
                    new TreeNode("Save") { Name = "nodeOptionsSave", Tag = "8" },
                    new TreeNode("Advanced") { Name = "nodeOptionsAdvanced", Tag = "9" },
                    new TreeNode("Colors") { Name = "nodeOptionsColor", Tag = "10" },
                }) { Name = "nodeOptions", Tag = "5" },
                new TreeNode("New Series") { Name = "nodeNewSeries", Tag = "2" },
            });
            tvMain.DrawNode += tvMain_DrawNode;
            tvMain.AfterSelect += tvMain_AfterSelect;
            pbCover = new PictureBox { Name = "pbCover", Dock = DockStyle.Bottom, Height = 280, SizeMode = PictureBoxSizeMode.Zoom };
            pnlLeft.Controls.Add(tvMain);
            pnlLeft.Controls.Add(pbCover);

            // ###### Bottom: buttons, progress and log
            pnlBottom = new Panel { Name = "pnlBottom", Dock = DockStyle.Bottom, Height = 180 };
            pnlButtons = new Panel { Name = "pnlButtons", Dock = DockStyle.Top, Height = 36, Padding = new Padding(4) };
            btnFindNew = new RoundedButton { Name = "btnFindNew", Text = "Find New", Dock = DockStyle.Left, Width = 100 };
            btnFindNew.Click += btnFindNew_Click;
            btnDownload = new RoundedButton { Name = "btnDownload", Text = "Download", Dock = DockStyle.Left, Width = 100 };
            btnDownload.Click += btnDlQueue_Click;
            btnDlClear = new RoundedButton { Name = "btnDlClear", Text = "Clear Done", Dock = DockStyle.Left, Width = 100 };
            btnDlClear.Click += btnDlClear_Click;
            btnCancel = new RoundedButton { Name = "btnCancel", Text = "Cancel", Dock = DockStyle.Right, Width = 100 };
            btnCancel.Click += btnCancel_Click;
            pbProgress = new TextProgressBar { Name = "pbProgress", Dock = DockStyle.Fill, Maximum = 1 };
            pnlButtons.Controls.Add(pbProgress);
            pnlButtons.Controls.Add(btnCancel);
            pnlButtons.Controls.Add(btnDlClear);
            pnlButtons.Controls.Add(btnDownload);
            pnlButtons.Controls.Add(btnFindNew);
            lbLog = new ListBox { Name = "lbLog", Dock = DockStyle.Fill, IntegralHeight = false, HorizontalScrollbar = true };
            pnlBottom.Controls.Add(lbLog);
            pnlBottom.Controls.Add(pnlButtons);

            // ###### Tabs, in eTabs order
            tabs = new TabControl { Name = "tabs", Dock = DockStyle.Fill, Appearance = TabAppearance.FlatButtons };
            tabDLQueue = new TabPage { Name = "tabDLQueue", Text = "Download Queue" };
            tabSeries = new TabPage { Name = "tabSeries", Text = "Known Series" };
            tabNewSeries = new TabPage { Name = "tabNewSeries", Text = "New Series" };
            tabGroups = new TabPage { Name = "tabGroups", Text = "Translation Groups" };
            tabAuthors = new TabPage { Name = "tabAuthors", Text = "Authors/Artists" };
            tabOptionsGeneral = new TabPage { Name = "tabOptionsGeneral", Text = "General", AutoScroll = true };
            tabOptionsLogin = new TabPage { Name = "tabOptionsLogin", Text = "Login", AutoScroll = true };
            tabOptionsLanguage = new TabPage { Name = "tabOptionsLanguage", Text = "Languages" };
            tabOptionsSave = new TabPage { Name = "tabOptionsSave", Text = "Save", AutoScroll = true };
            tabOptionsAdvanced = new TabPage { Name = "tabOptionsAdvanced", Text = "Advanced", AutoScroll = true };
            tabOptionsColor = new TabPage { Name = "tabOptionsColor", Text = "Colors" };
            tabOptionsNoDb = new TabPage { Name = "tabOptionsNoDb", Text = "Getting Started" };
            tabs.TabPages.AddRange(new TabPage[] {
                tabDLQueue, tabSeries, tabNewSeries, tabGroups, tabAuthors, tabOptionsGeneral, tabOptionsLogin,
                tabOptionsLanguage, tabOptionsSave, tabOptionsAdvanced, tabOptionsColor, tabOptionsNoDb });
            tabs.SelectedIndexChanged += tabs_SelectedIndexChanged;

            // ###### Download queue
            dgvQueue = NewGrid("dgvQueue");
            dgvQueue.ReadOnly = true;
            colDlStatus = Col<DataGridViewTextBoxColumn>("colDlStatus", "Status", "");
            colDlGet = Col<DataGridViewCheckBoxColumn>("colDlGet", "Get", "");
            colDlPriority = Col<DataGridViewTextBoxColumn>("colDlPriority", "Pri", "");
            colDlSeries = Col<DataGridViewTextBoxColumn>("colDlSeries", "Series", "");
            colDlVol = Col<DataGridViewTextBoxColumn>("colDlVol", "Vol", "");
            colDlChap = Col<DataGridViewTextBoxColumn>("colDlChap", "Chap", "");
            colDlTitle = Col<DataGridViewTextBoxColumn>("colDlTitle", "Title", "");
            colDlLang = Col<DataGridViewTextBoxColumn>("colDlLang", "Lang", "");
            colDlGroup = Col<DataGridViewTextBoxColumn>("colDlGroup", "Group", "");
            colDlGroup.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            colDlSeries.MinimumWidth = 180;
            colDlTitle.MinimumWidth = 180;
            colDlGroup.MinimumWidth = 120;
            // Hidden cells holding the row's objects; the cover code reads the cell named "series".
            colDlSeriesData = new DataGridViewTextBoxColumn { Name = "series", Visible = false };
            colDlChapterData = new DataGridViewTextBoxColumn { Name = "chapter", Visible = false };
            dgvQueue.Columns.AddRange(new DataGridViewColumn[] {
                colDlStatus, colDlGet, colDlPriority, colDlSeries, colDlVol, colDlChap, colDlTitle, colDlLang, colDlGroup,
                colDlSeriesData, colDlChapterData });
            dgvQueue.Enter += dgvQueue_Enter;
            dgvQueue.Leave += dgvQueue_Leave;
            dgvQueue.SelectionChanged += dgvQueue_SelectionChanged;
            tabDLQueue.Controls.Add(dgvQueue);

            // ###### Known series and their chapters
            tbFilterSeries = new TextBox { Name = "tbFilterSeries" };
            btnClearSeriesFilter = new RoundedButton { Name = "btnClearSeriesFilter" };
            lblSeriesTypeSearch = new Label { Name = "lblSeriesTypeSearch" };
            var seriesBar = FilterBar(tabSeries, tbFilterSeries, btnClearSeriesFilter, lblSeriesTypeSearch);
            cbShowUnfavorited = new CheckBox { Name = "cbShowUnfavorited", Text = "Show unfavorited", AutoSize = true, Location = new Point(420, 7) };
            cbShowUnfavorited.CheckedChanged += cbShowSeries_CheckedChanged;
            cbShowOneshots = new CheckBox { Name = "cbShowOneshots", Text = "Show oneshots", AutoSize = true, Location = new Point(580, 7), Checked = true };
            cbShowOneshots.CheckedChanged += cbShowSeries_CheckedChanged;
            linkLabelFavorites = new LinkLabel { Name = "linkLabelFavorites", Text = "https://mangadex.org/titles/follows", AutoSize = true, Location = new Point(730, 8) };
            linkLabelFavorites.LinkClicked += linkLabelFavorites_LinkClicked;
            seriesBar.Controls.AddRange(new Control[] { cbShowUnfavorited, cbShowOneshots, linkLabelFavorites });

            splitSeries = new SplitContainer { Name = "splitSeries", Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            dgvSeries = NewGrid("dgvSeries");
            dgvSeries.KeyDown += _contextMenuKeys;
            dgvSeries.ContextMenuStrip = menuSeries;
            colSeriesFavorite = Col<DataGridViewCheckBoxColumn>("colSeriesFavorite", "Fav", "Favorite");
            colSeriesPriority = Col<DataGridViewTextBoxColumn>("colSeriesPriority", "Pri", "Priority", false);
            colSeriesOneshot = Col<DataGridViewCheckBoxColumn>("colSeriesOneshot", "1-shot", "Oneshot");
            colSeriesH = Col<DataGridViewCheckBoxColumn>("colSeriesH", "H", "H", false);
            colSeriesCustomSave = Col<DataGridViewCheckBoxColumn>("colSeriesCustomSave", "Custom Save", "CustomSave", false);
            colSeriesName = Col<DataGridViewTextBoxColumn>("colSeriesName", "Name", "Name");
            colSeriesName.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            // Mono sizes AllCells and Fill columns only once, before any rows: minimum widths keep them readable.
            colSeriesName.MinimumWidth = 300;
            colSeriesLastUpdate = Col<DataGridViewTextBoxColumn>("colSeriesLastUpdate", "Last Update", "LastUpdate");
            colSeriesLastUpdate.MinimumWidth = 140;
            dgvSeries.Columns.AddRange(new DataGridViewColumn[] {
                colSeriesFavorite, colSeriesPriority, colSeriesOneshot, colSeriesH, colSeriesCustomSave, colSeriesName, colSeriesLastUpdate });
            dgvSeries.CellContentClick += DgvSeries_CellContentClick;
            dgvSeries.SelectionChanged += DgvSeries_SelectionChanged;
            dgvSeries.KeyDown += dgvSeries_KeyDown;

            dgvChapters = NewGrid("dgvChapters");
            dgvChapters.KeyDown += _contextMenuKeys;
            dgvChapters.ContextMenuStrip = menuChapters;
            colChaptersDone = Col<DataGridViewCheckBoxColumn>("colChaptersDone", "Read", "colChaptersDone", false);
            colChaptersVol = Col<DataGridViewTextBoxColumn>("colChaptersVol", "Vol", "colChaptersVol");
            colChaptersChap = Col<DataGridViewTextBoxColumn>("colChaptersChap", "Chap", "colChaptersChap");
            colChaptersLang = Col<DataGridViewTextBoxColumn>("colChaptersLang", "Lang", "colChaptersLang");
            colChaptersTitle = Col<DataGridViewTextBoxColumn>("colChaptersTitle", "Title", "colChaptersTitle");
            colChaptersTitle.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            colChaptersGroup = Col<DataGridViewTextBoxColumn>("colChaptersGroup", "Group", "colChaptersGroup");
            colChaptersTime = Col<DataGridViewTextBoxColumn>("colChaptersTime", "Time", "colChaptersTime");
            colChaptersTime.MinimumWidth = 140;
            colChaptersGroup.MinimumWidth = 120;
            dgvChapters.Columns.AddRange(new DataGridViewColumn[] {
                colChaptersDone, colChaptersVol, colChaptersChap, colChaptersLang, colChaptersTitle, colChaptersGroup, colChaptersTime });
            dgvChapters.Enter += dgvChapters_Enter;
            dgvChapters.Leave += dgvChapters_Leave;
            dgvChapters.KeyDown += dgvChapters_KeyDown;
            dgvChapters.KeyPress += dgvChapters_KeyPress;
            splitSeries.Panel1.Controls.Add(dgvSeries);
            splitSeries.Panel2.Controls.Add(dgvChapters);
            tabSeries.Controls.Add(splitSeries);
            splitSeries.BringToFront();

            // ###### New series
            tblNewSeries = new TableLayoutPanel { Name = "tblNewSeries", Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 5, AutoScroll = true };
            tblNewSeries.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            for (int i = 0; i < 5; i++)
                tblNewSeries.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tblNewSeries.Controls.Add(new Label { AutoSize = true, Text = "New series (preview)", Padding = new Padding(4) }, 0, 0);
            tblNewSeries.PreviewKeyDown += tblNewSeries_PreviewKeyDown;
            tabNewSeries.Controls.Add(tblNewSeries);

            // ###### Groups
            dgvGroups = NewGrid("dgvGroups");
            dgvGroups.KeyDown += _contextMenuKeys;
            dgvGroups.ContextMenuStrip = menuGroups;
            colGroupsIgnore = Col<DataGridViewCheckBoxColumn>("colGroupsIgnore", "Ignore", "Ignore", false);
            colGroupsFake = Col<DataGridViewCheckBoxColumn>("colGroupsFake", "Fake", "Fake", false);
            colGroupsName = Col<DataGridViewTextBoxColumn>("colGroupsName", "Name", "Name");
            colGroupsName.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            colGroupsName.MinimumWidth = 300;
            dgvGroups.Columns.AddRange(new DataGridViewColumn[] { colGroupsIgnore, colGroupsFake, colGroupsName });
            dgvGroups.KeyPress += dgvGroups_KeyPress;
            tabGroups.Controls.Add(dgvGroups);
            tbFilterGroups = new TextBox { Name = "tbFilterGroups" };
            btnClearGroupsFilter = new RoundedButton { Name = "btnClearGroupsFilter" };
            lblGroupsTypeSearch = new Label { Name = "lblGroupsTypeSearch" };
            FilterBar(tabGroups, tbFilterGroups, btnClearGroupsFilter, lblGroupsTypeSearch);

            // ###### Authors
            dgvAuthors = NewGrid("dgvAuthors");
            dgvAuthors.KeyDown += _contextMenuKeys;
            dgvAuthors.ContextMenuStrip = menuAuthors;
            colAuthorsIgnore = Col<DataGridViewCheckBoxColumn>("colAuthorsIgnore", "Ignore", "Ignore", false);
            colAuthorsFavorite = Col<DataGridViewCheckBoxColumn>("colAuthorsFavorite", "Favorite", "Favorite", false);
            colAuthorsName = Col<DataGridViewTextBoxColumn>("colAuthorsName", "Name", "Name");
            colAuthorsName.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            colAuthorsName.MinimumWidth = 300;
            dgvAuthors.Columns.AddRange(new DataGridViewColumn[] { colAuthorsIgnore, colAuthorsFavorite, colAuthorsName });
            dgvAuthors.KeyPress += dgvAuthors_KeyPress;
            tabAuthors.Controls.Add(dgvAuthors);
            tbFilterAuthors = new TextBox { Name = "tbFilterAuthors" };
            btnClearAuthorsFilter = new RoundedButton { Name = "btnClearAuthorsFilter" };
            lblAuthorsTypeSearch = new Label { Name = "lblAuthorsTypeSearch" };
            var authorsBar = FilterBar(tabAuthors, tbFilterAuthors, btnClearAuthorsFilter, lblAuthorsTypeSearch);
            btnAuthorsFixErrors = new RoundedButton { Name = "btnAuthorsFixErrors", Text = "Fix Errors", Location = new Point(560, 3), Size = new Size(110, 28) };
            btnAuthorsFixErrors.Click += btnAuthorsFixErrors_Click;
            authorsBar.Controls.Add(btnAuthorsFixErrors);

            // ###### Options: General
            var page = tabOptionsGeneral;
            OptLabel(page, "On startup:", 16);
            cbStartup = Opt(page, new ComboBox { Name = "cbStartup", DropDownStyle = ComboBoxStyle.DropDownList }, 16, width: 260);
            cbStartup.Items.AddRange(new object[] { "Don't log in", "Log in only", "Log in and find new chapters", "Log in, find and download new chapters" });
            cbStartup.SelectedIndexChanged += cbStartup_SelectedIndexChanged;
            cbSchedule = Opt(page, new CheckBox { Name = "cbSchedule", Text = "Find new chapters every" }, 50, 20);
            cbSchedule.CheckedChanged += cbSchedule_CheckedChanged;
            udScheduleHours = Opt(page, new NumericUpDown { Name = "udScheduleHours", Minimum = 1, Maximum = 168, Value = 2 }, 48, width: 60);
            udScheduleHours.ValueChanged += udScheduleHours_ValueChanged;
            OptLabel(page, "hours", 50, OptX + 66);
            lblSchedule = OptLabel(page, "", 50, OptX + 120);
            lblSchedule.Name = "lblSchedule";
            OptLabel(page, "Last check time:", 84);
            lblLastCheckTime = OptLabel(page, "", 84, OptX);
            lblLastCheckTime.Name = "lblLastCheckTime";
            OptLabel(page, "Set last check time to days ago:", 116);
            udDaysAgo = Opt(page, new NumericUpDown { Name = "udDaysAgo", Minimum = 0, Maximum = 3650, Value = 7 }, 114, width: 70);
            btnSetLastTime = Opt(page, new RoundedButton { Name = "btnSetLastTime", Text = "Set", Size = new Size(70, 26) }, 113, OptX + 80);
            btnSetLastTime.Click += btnSetLastTime_Click;
            cbPmdUpdate = Opt(page, new CheckBox { Name = "cbPmdUpdate", Text = "Check for program updates once a day" }, 150, 20);
            cbPmdUpdate.CheckedChanged += cbPmdUpdate_CheckedChanged;
            cbGetOldChapters = Opt(page, new CheckBox { Name = "cbGetOldChapters", Text = "Get old chapters of new series" }, 178, 20);
            cbGetOldChapters.CheckedChanged += cbGetOldChapters_CheckedChanged;
            cbDontAddToQueue = Opt(page, new CheckBox { Name = "cbDontAddToQueue", Text = "Don't add new chapters to the queue" }, 206, 20);
            cbDontAddToQueue.CheckedChanged += cbDontAddToQueue_CheckedChanged;
            OptLabel(page, "Priority of new series:", 238);
            udNewPri = Opt(page, new NumericUpDown { Name = "udNewPri", Minimum = -5, Maximum = 5 }, 236, width: 60);
            udNewPri.ValueChanged += udNewPri_ValueChanged;
            OptLabel(page, "Priority of new H series:", 270);
            udNewPriH = Opt(page, new NumericUpDown { Name = "udNewPriH", Minimum = -5, Maximum = 5 }, 268, width: 60);
            udNewPriH.ValueChanged += udNewPriH_ValueChanged;
            cbCheckSeries = Opt(page, new CheckBox { Name = "cbCheckSeries", Text = "Recheck series info every" }, 304, 20);
            cbCheckSeries.CheckedChanged += cbCheckSeries_CheckedChanged;
            udCheckSeries = Opt(page, new NumericUpDown { Name = "udCheckSeries", Minimum = 1, Maximum = 999, Value = 1 }, 302, width: 60);
            udCheckSeries.ValueChanged += udCheckSeries_ValueChanged;
            listCheckSeries = Opt(page, new ComboBox { Name = "listCheckSeries", DropDownStyle = ComboBoxStyle.DropDownList }, 302, OptX + 66, 100);
            listCheckSeries.Items.AddRange(new object[] { "days", "weeks", "months" });
            listCheckSeries.SelectedIndexChanged += listCheckSeries_SelectedIndexChanged;
            cbShowCovers = Opt(page, new CheckBox { Name = "cbShowCovers", Text = "Download and display series covers" }, 340, 20);
            cbShowCovers.CheckedChanged += cbCovers_CheckedChanged;
            cbShowCoversH = Opt(page, new CheckBox { Name = "cbShowCoversH", Text = "Show covers of H series" }, 368, 40);
            cbShowCoversH.CheckedChanged += cbShowCoversH_CheckedChanged;
            cbShowCoversOneshot = Opt(page, new CheckBox { Name = "cbShowCoversOneshot", Text = "Show covers of oneshots" }, 396, 40);
            cbShowCoversOneshot.CheckedChanged += cbShowCoversOneshot_CheckedChanged;
            cbLimitCovers = Opt(page, new CheckBox { Name = "cbLimitCovers", Text = "Limit cover size to (pixels)" }, 424, 20);
            cbLimitCovers.CheckedChanged += cbLimitCovers_CheckedChanged;
            udLimitCoverSize = Opt(page, new NumericUpDown { Name = "udLimitCoverSize", Minimum = 50, Maximum = 10000, Value = 500 }, 422, width: 80);
            udLimitCoverSize.ValueChanged += udLimitCoverSize_ValueChanged;
            btnDeleteCovers = Opt(page, new RoundedButton { Name = "btnDeleteCovers", Text = "Delete Covers", Size = new Size(130, 28) }, 458, 20);
            btnDeleteCovers.Click += btnDeleteCovers_Click;
            btnResizeCovers = Opt(page, new RoundedButton { Name = "btnResizeCovers", Text = "Resize Covers", Size = new Size(130, 28) }, 458, 160);
            btnResizeCovers.Click += btnResizeCovers_Click;

            // ###### Options: Login
            page = tabOptionsLogin;
            OptLabel(page, "MangaDex username:", 16);
            tbUsername = Opt(page, new TextBox { Name = "tbUsername" }, 14, width: 260);
            tbUsername.TextChanged += tbUsername_TextChanged;
            OptLabel(page, "MangaDex password:", 50);
            tbPassword = Opt(page, new TextBox { Name = "tbPassword", UseSystemPasswordChar = true }, 48, width: 260);
            tbPassword.TextChanged += tbPassword_TextChanged;
            OptLabel(page, "API client id:", 84);
            tbApiKeyName = Opt(page, new TextBox { Name = "tbApiKeyName" }, 82, width: 260);
            tbApiKeyName.TextChanged += tbApiKeyName_TextChanged;
            OptLabel(page, "API client secret:", 118);
            tbApiSecret = Opt(page, new TextBox { Name = "tbApiSecret", UseSystemPasswordChar = true }, 116, width: 260);
            tbApiSecret.TextChanged += tbApiSecret_TextChanged;
            OptLabel(page, "Make a personal API client at:", 156);
            linkLabelSignup = Opt(page, new LinkLabel { Name = "linkLabelSignup", Text = "https://mangadex.org/settings", AutoSize = true }, 159);
            linkLabelSignup.LinkClicked += linkLabelSignup_LinkClicked;

            // ###### Options: Languages
            dgvLanguages = NewGrid("dgvLanguages");
            dgvLanguages.MultiSelect = false;
            colLangGet = new DataGridViewCheckBoxColumn { Name = "colLangGet", HeaderText = "Get Chapters", AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells };
            colLangTitle = new DataGridViewCheckBoxColumn { Name = "colLangTitle", HeaderText = "Title", AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells };
            colLangAbbrev = new DataGridViewTextBoxColumn { Name = "colLangAbbrev", HeaderText = "Code", ReadOnly = true, AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells };
            colLangFull = new DataGridViewTextBoxColumn { Name = "colLangFull", HeaderText = "Language", ReadOnly = true, AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill };
            dgvLanguages.Columns.AddRange(new DataGridViewColumn[] { colLangGet, colLangTitle, colLangAbbrev, colLangFull });
            tabOptionsLanguage.Controls.Add(dgvLanguages);
            tabOptionsLanguage.Controls.Add(new Label
            {
                Dock = DockStyle.Top, Height = 40, Padding = new Padding(6),
                Text = "Tick the languages to download, and the languages to take series titles from. Drag rows to order the title languages.",
            });

            // ###### Options: Save
            page = tabOptionsSave;
            OptLabel(page, "Save directory:", 16);
            tbDirectory = Opt(page, new TextBox { Name = "tbDirectory" }, 14, width: 380);
            tbDirectory.TextChanged += tbDirectory_TextChanged;
            btnDirectory = Opt(page, new RoundedButton { Name = "btnDirectory", Text = "...", Size = new Size(36, 26) }, 13, OptX + 386);
            btnDirectory.Click += btnDirectory_Click;
            OptLabel(page, "Save directory for H series:", 50);
            tbHDirectory = Opt(page, new TextBox { Name = "tbHDirectory" }, 48, width: 380);
            tbHDirectory.TextChanged += tbHDirectory_TextChanged;
            btnHDirectory = Opt(page, new RoundedButton { Name = "btnHDirectory", Text = "...", Size = new Size(36, 26) }, 47, OptX + 386);
            btnHDirectory.Click += btnHDirectory_Click;
            OptLabel(page, "Save name:", 84);
            tbName = Opt(page, new TextBox { Name = "tbName" }, 82, width: 420);
            tbName.TextChanged += tbName_TextChanged;
            OptLabel(page, "Save name for H series:", 118);
            tbHName = Opt(page, new TextBox { Name = "tbHName" }, 116, width: 420);
            tbHName.TextChanged += tbHName_TextChanged;
            OptLabel(page, "Save as:", 152);
            cbFormat = Opt(page, new ComboBox { Name = "cbFormat", DropDownStyle = ComboBoxStyle.DropDownList }, 150, width: 120);
            cbFormat.Items.AddRange(new object[] { ".cbz", ".zip", "directory" });
            cbFormat.SelectedIndexChanged += cbFormat_SelectedIndexChanged;
            cbNoTilde = Opt(page, new CheckBox { Name = "cbNoTilde", Text = "Replace ~ in names with _" }, 186, 20);
            cbNoTilde.CheckedChanged += cbNoTilde_CheckedChanged;
            cbChapInitialPad = Opt(page, new CheckBox { Name = "cbChapInitialPad", Text = "Pad the whole part of chapter numbers like 5.5" }, 214, 20);
            cbChapInitialPad.CheckedChanged += cbChapInitialPad_CheckedChanged;
            cbRenameFolder = Opt(page, new CheckBox { Name = "cbRenameFolder", Text = "Rename series folders when a series name changes" }, 242, 20);
            cbRenameFolder.CheckedChanged += cbRenameFolder_CheckedChanged;
            cbNoNameChanges = Opt(page, new CheckBox { Name = "cbNoNameChanges", Text = "Keep series names when MangaDex changes them" }, 270, 20);
            cbNoNameChanges.CheckedChanged += cbNoNameChanges_CheckedChanged;
            cbExecute = Opt(page, new CheckBox { Name = "cbExecute", Text = "After each chapter run:" }, 300, 20);
            cbExecute.CheckedChanged += cbExecute_CheckedChanged;
            tbExecute = Opt(page, new TextBox { Name = "tbExecute" }, 298, width: 420);
            tbExecute.TextChanged += tbExecute_TextChanged;
            lblNameErr = OptLabel(page, "", 332);
            lblNameErr.Name = "lblNameErr";
            lblNameErr.ForeColor = Color.Red;
            tbNameHelp = Opt(page, new TextBox { Name = "tbNameHelp", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Height = 220 }, 360, 20, 670);

            // ###### Options: Advanced
            page = tabOptionsAdvanced;
            OptLabel(page, "Wait between requests, minimum (seconds):", 16);
            udDelayMin = Opt(page, new NumericUpDown { Name = "udDelayMin", Minimum = 1, Maximum = 60, Value = 1 }, 14, OptX + 100, 60);
            udDelayMin.ValueChanged += UdMinDelay_ValueChanged;
            OptLabel(page, "Wait between requests, maximum (seconds):", 50);
            udDelayMax = Opt(page, new NumericUpDown { Name = "udDelayMax", Minimum = 1, Maximum = 60, Value = 1 }, 48, OptX + 100, 60);
            udDelayMax.ValueChanged += UdMaxDelay_ValueChanged;
            cbRetryErrors = Opt(page, new CheckBox { Name = "cbRetryErrors", Text = "Retry chapters that failed, up to (times)" }, 86, 20);
            cbRetryErrors.CheckedChanged += cbRetryErrors_CheckedChanged;
            udRetryTimes = Opt(page, new NumericUpDown { Name = "udRetryTimes", Minimum = 0, Maximum = 100, Value = 10 }, 84, OptX + 100, 60);
            udRetryTimes.ValueChanged += udRetryTimes_ValueChanged;
            cbJiggleWindow1 = Opt(page, new CheckBox { Name = "cbJiggleWindow1", Text = "Move the window a little when starting" }, 120, 20);
            cbJiggleWindow1.CheckedChanged += cbJiggleWindow1_CheckedChanged;
            cbJiggleWindow2 = Opt(page, new CheckBox { Name = "cbJiggleWindow2", Text = "Move the window a little on scheduled finds" }, 148, 20);
            cbJiggleWindow2.CheckedChanged += cbJiggleWindow2_CheckedChanged;
            OptLabel(page, "Move by at least (pixels):", 180);
            udJiggleMin = Opt(page, new NumericUpDown { Name = "udJiggleMin", Minimum = 0, Maximum = 200, Value = 10 }, 178, width: 60);
            udJiggleMin.ValueChanged += udJiggleMin_ValueChanged;
            OptLabel(page, "Move by at most (pixels):", 214);
            udJiggleMax = Opt(page, new NumericUpDown { Name = "udJiggleMax", Minimum = 0, Maximum = 200, Value = 30 }, 212, width: 60);
            udJiggleMax.ValueChanged += udJiggleMax_ValueChanged;
            cbSkipGifs = Opt(page, new CheckBox { Name = "cbSkipGifs", Text = "Skip GIF pages" }, 250, 20);
            cbSkipGifs.CheckedChanged += cbSkipGifs_CheckedChanged;
            cbSkipLastColor = Opt(page, new CheckBox { Name = "cbSkipLastColor", Text = "Skip colour pages at the end of a chapter, up to" }, 278, 20);
            cbSkipLastColor.CheckedChanged += cbSkipLastColor_CheckedChanged;
            udSkipLastColor = Opt(page, new NumericUpDown { Name = "udSkipLastColor", Minimum = 0, Maximum = 20, Value = 3 }, 276, OptX + 130, 60);
            udSkipLastColor.ValueChanged += udSkipLastColor_ValueChanged;

            // ###### Options: Colors (the grid's columns are added by ColorTabInit)
            page = tabOptionsColor;
            var colorBar = new Panel { Dock = DockStyle.Top, Height = 72 };
            OptLabel(colorBar, "Theme:", 8, 8);
            cbThemeNames = Opt(colorBar, new ComboBox { Name = "cbThemeNames", DropDownStyle = ComboBoxStyle.DropDownList }, 6, 70, 220);
            btnThemeSave = Opt(colorBar, new RoundedButton { Name = "btnThemeSave", Text = "Save", Size = new Size(90, 28) }, 4, 300);
            btnThemeSave.Click += btnThemeSave_Click;
            btnThemeSaveNew = Opt(colorBar, new RoundedButton { Name = "btnThemeSaveNew", Text = "Save As New", Size = new Size(110, 28) }, 4, 396);
            btnThemeSaveNew.Click += btnThemeSaveNew_Click;
            btnThemeDelete = Opt(colorBar, new RoundedButton { Name = "btnThemeDelete", Text = "Delete", Size = new Size(90, 28) }, 4, 512);
            btnThemeDelete.Click += btnThemeDelete_Click;
            btnThemeExport = Opt(colorBar, new RoundedButton { Name = "btnThemeExport", Text = "Export", Size = new Size(90, 28) }, 38, 300);
            btnThemeExport.Click += btnThemeExport_Click;
            btnThemeImport = Opt(colorBar, new RoundedButton { Name = "btnThemeImport", Text = "Import", Size = new Size(90, 28) }, 38, 396);
            btnThemeImport.Click += btnThemeImport_Click;
            btnThemeSetBg = Opt(colorBar, new RoundedButton { Name = "btnThemeSetBg", Text = "Set Background", Size = new Size(130, 28) }, 38, 8);
            btnThemeSetBg.Click += btnThemeSetBg_Click;
            btnColorsApply = Opt(colorBar, new RoundedButton { Name = "btnColorsApply", Text = "Apply", Size = new Size(90, 28) }, 38, 512);
            btnColorsApply.Click += btnColorsApply_Click;
            btnColorsCancel = Opt(colorBar, new RoundedButton { Name = "btnColorsCancel", Text = "Cancel", Size = new Size(90, 28) }, 38, 608);
            btnColorsCancel.Click += btnColorsCancel_Click;
            dgvColors = NewGrid("dgvColors");
            dgvColors.MultiSelect = false;
            dgvColors.SelectionMode = DataGridViewSelectionMode.CellSelect;
            page.Controls.Add(dgvColors);
            page.Controls.Add(colorBar);

            // ###### Getting started (no database or no login yet)
            tabOptionsNoDb.Controls.Add(new Label
            {
                Dock = DockStyle.Fill, Padding = new Padding(20),
                Text = "Welcome!\r\n\r\nThis program needs your MangaDex account to find the chapters of the series you follow.\r\n\r\n" +
                       "Enter your username, password and a personal API client id and secret under Options > Login, then choose\r\n" +
                       "what to do on startup under Options > General, and where to save chapters under Options > Save.\r\n\r\n" +
                       "Then press Find New (F5) on the Download Queue page.",
            });

            // ###### Form
            AutoScaleDimensions = new SizeF(9F, 18F);
            AutoScaleMode = AutoScaleMode.Font;
            Font = new Font("Segoe UI", 10F);
            ClientSize = new Size(1200, 800);
            Controls.Add(tabs);
            Controls.Add(pnlLeft);
            Controls.Add(pnlBottom);
            Controls.Add(mainMenu);
            MainMenuStrip = mainMenu;
            Name = "MainForm";
            StartPosition = FormStartPosition.Manual;
            Shown += MainForm_Shown;
            Move += MainForm_Move;
            FormClosing += Main_FormClosing;
        }

        #endregion

        private MenuStrip mainMenu;
        private ToolStripMenuItem actionsToolStripMenuItem;
        private ToolStripMenuItem findNewToolStripMenuItem;
        private ToolStripMenuItem downloadToolStripMenuItem;
        private ToolStripMenuItem clearFinishedToolStripMenuItem;
        private ToolStripMenuItem addSeriesFromURLToolStripMenuItem;
        private ToolStripMenuItem downloadOneshotsToolStripMenuItem;
        private ToolStripMenuItem recheckKnownGroupsSLOWToolStripMenuItem;
        private ToolStripMenuItem recheckKnownAuthorsArtistsSLOWToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem f1ToolStripMenuItem;
        private ToolStripMenuItem aboutPoliteMangadexDownloaderToolStripMenuItem;
        private ContextMenuStrip menuSeries;
        private ToolStripMenuItem favoriteSeriesInfoToolStripMenuItem;
        private ToolStripMenuItem unfavoriteSeriesInfoToolStripMenuItem;
        private ToolStripMenuItem unfavoriteDeleteSeriesInfoToolStripMenuItem;
        private ToolStripMenuItem overrideSeriesNameToolStripMenuItem;
        private ToolStripMenuItem menuSeriesViewOnMangadex;
        private ToolStripMenuItem menuSeriesRecheckCovers;
        private ToolStripMenuItem menuSeriesCopyName;
        private ToolStripMenuItem recheckSeriesChaptersToolStripMenuItem;
        private ToolStripMenuItem menuSeriesRecheckFavorites;
        private ContextMenuStrip menuChapters;
        private ToolStripMenuItem menuChaptersViewAtMangadex;
        private ToolStripMenuItem menuChaptersAddToQueue;
        private ToolStripMenuItem menuChaptersDownloadNow;
        private ToolStripMenuItem menuChaptersMarkAsRead;
        private ToolStripMenuItem menuChaptersMarkAsUnread;
        private ContextMenuStrip menuGroups;
        private ToolStripMenuItem menuGroupsViewOnMangadex;
        private ToolStripMenuItem menuGroupsIgnore;
        private ToolStripMenuItem menuGroupsUnignore;
        private ToolStripMenuItem menuGroupsFake;
        private ToolStripMenuItem menuGroupsUnfake;
        private ToolStripMenuItem recheckSelectedGroupsToolStripMenuItem;
        private ContextMenuStrip menuAuthors;
        private ToolStripMenuItem menuAuthorsViewOnMangadex;
        private ToolStripMenuItem menuAuthorsIgnore;
        private ToolStripMenuItem menuAuthorsUnignore;
        private ToolStripMenuItem menuAuthorsFavorite;
        private ToolStripMenuItem menuAuthorsUnfavorite;
        private Panel pnlLeft;
        private TreeView tvMain;
        private PictureBox pbCover;
        private Panel pnlBottom;
        private Panel pnlButtons;
        private RoundedButton btnFindNew;
        private RoundedButton btnDownload;
        private RoundedButton btnDlClear;
        private RoundedButton btnCancel;
        private TextProgressBar pbProgress;
        private ListBox lbLog;
        private TabControl tabs;
        private TabPage tabDLQueue;
        private TabPage tabSeries;
        private TabPage tabNewSeries;
        private TabPage tabGroups;
        private TabPage tabAuthors;
        private TabPage tabOptionsGeneral;
        private TabPage tabOptionsLogin;
        private TabPage tabOptionsLanguage;
        private TabPage tabOptionsSave;
        private TabPage tabOptionsAdvanced;
        private TabPage tabOptionsColor;
        private TabPage tabOptionsNoDb;
        internal DataGridView dgvQueue;
        internal DataGridViewTextBoxColumn colDlStatus;
        internal DataGridViewCheckBoxColumn colDlGet;
        internal DataGridViewTextBoxColumn colDlPriority;
        internal DataGridViewTextBoxColumn colDlSeries;
        internal DataGridViewTextBoxColumn colDlVol;
        internal DataGridViewTextBoxColumn colDlChap;
        internal DataGridViewTextBoxColumn colDlTitle;
        internal DataGridViewTextBoxColumn colDlLang;
        internal DataGridViewTextBoxColumn colDlGroup;
        internal DataGridViewTextBoxColumn colDlSeriesData;
        internal DataGridViewTextBoxColumn colDlChapterData;
        private TextBox tbFilterSeries;
        private RoundedButton btnClearSeriesFilter;
        private Label lblSeriesTypeSearch;
        private CheckBox cbShowUnfavorited;
        private CheckBox cbShowOneshots;
        private LinkLabel linkLabelFavorites;
        private SplitContainer splitSeries;
        private DataGridView dgvSeries;
        private DataGridViewCheckBoxColumn colSeriesFavorite;
        private DataGridViewTextBoxColumn colSeriesPriority;
        private DataGridViewCheckBoxColumn colSeriesOneshot;
        private DataGridViewCheckBoxColumn colSeriesH;
        private DataGridViewCheckBoxColumn colSeriesCustomSave;
        private DataGridViewTextBoxColumn colSeriesName;
        private DataGridViewTextBoxColumn colSeriesLastUpdate;
        private DataGridView dgvChapters;
        private DataGridViewCheckBoxColumn colChaptersDone;
        private DataGridViewTextBoxColumn colChaptersVol;
        private DataGridViewTextBoxColumn colChaptersChap;
        private DataGridViewTextBoxColumn colChaptersLang;
        private DataGridViewTextBoxColumn colChaptersTitle;
        private DataGridViewTextBoxColumn colChaptersGroup;
        private DataGridViewTextBoxColumn colChaptersTime;
        private TableLayoutPanel tblNewSeries;
        private DataGridView dgvGroups;
        private DataGridViewCheckBoxColumn colGroupsIgnore;
        private DataGridViewCheckBoxColumn colGroupsFake;
        private DataGridViewTextBoxColumn colGroupsName;
        private TextBox tbFilterGroups;
        private RoundedButton btnClearGroupsFilter;
        private Label lblGroupsTypeSearch;
        private DataGridView dgvAuthors;
        private DataGridViewCheckBoxColumn colAuthorsIgnore;
        private DataGridViewCheckBoxColumn colAuthorsFavorite;
        private DataGridViewTextBoxColumn colAuthorsName;
        private TextBox tbFilterAuthors;
        private RoundedButton btnClearAuthorsFilter;
        private Label lblAuthorsTypeSearch;
        private RoundedButton btnAuthorsFixErrors;
        private ComboBox cbStartup;
        private CheckBox cbSchedule;
        private NumericUpDown udScheduleHours;
        private Label lblSchedule;
        private Label lblLastCheckTime;
        private NumericUpDown udDaysAgo;
        private RoundedButton btnSetLastTime;
        private CheckBox cbPmdUpdate;
        private CheckBox cbGetOldChapters;
        private CheckBox cbDontAddToQueue;
        private NumericUpDown udNewPri;
        private NumericUpDown udNewPriH;
        private CheckBox cbCheckSeries;
        private NumericUpDown udCheckSeries;
        private ComboBox listCheckSeries;
        private CheckBox cbShowCovers;
        private CheckBox cbShowCoversH;
        private CheckBox cbShowCoversOneshot;
        private CheckBox cbLimitCovers;
        private NumericUpDown udLimitCoverSize;
        private RoundedButton btnDeleteCovers;
        private RoundedButton btnResizeCovers;
        private TextBox tbUsername;
        private TextBox tbPassword;
        private TextBox tbApiKeyName;
        private TextBox tbApiSecret;
        private LinkLabel linkLabelSignup;
        private DataGridView dgvLanguages;
        private DataGridViewCheckBoxColumn colLangGet;
        private DataGridViewCheckBoxColumn colLangTitle;
        private DataGridViewTextBoxColumn colLangAbbrev;
        private DataGridViewTextBoxColumn colLangFull;
        private TextBox tbDirectory;
        private RoundedButton btnDirectory;
        private TextBox tbHDirectory;
        private RoundedButton btnHDirectory;
        private TextBox tbName;
        private TextBox tbHName;
        private ComboBox cbFormat;
        private CheckBox cbNoTilde;
        private CheckBox cbChapInitialPad;
        private CheckBox cbRenameFolder;
        private CheckBox cbNoNameChanges;
        private CheckBox cbExecute;
        private TextBox tbExecute;
        private Label lblNameErr;
        private TextBox tbNameHelp;
        private NumericUpDown udDelayMin;
        private NumericUpDown udDelayMax;
        private CheckBox cbRetryErrors;
        private NumericUpDown udRetryTimes;
        private CheckBox cbJiggleWindow1;
        private CheckBox cbJiggleWindow2;
        private NumericUpDown udJiggleMin;
        private NumericUpDown udJiggleMax;
        private CheckBox cbSkipGifs;
        private CheckBox cbSkipLastColor;
        private NumericUpDown udSkipLastColor;
        private ComboBox cbThemeNames;
        private RoundedButton btnThemeSave;
        private RoundedButton btnThemeSaveNew;
        private RoundedButton btnThemeDelete;
        private RoundedButton btnThemeExport;
        private RoundedButton btnThemeImport;
        private RoundedButton btnThemeSetBg;
        private RoundedButton btnColorsApply;
        private RoundedButton btnColorsCancel;
        private DataGridView dgvColors;
    }
}
