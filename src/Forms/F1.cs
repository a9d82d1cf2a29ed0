/*
 * Shows a read-only window listing keyboard shortcuts, grouped by the main window's tabs. Each
 * group is a static table of lines, and the constructor puts the group names into the list box.
 * Both switchTab and a click in the list change the list's selection, and the selection handler
 * rebuilds the grid from that group's lines. When the user closes the window it is only hidden, so
 * the same instance and its chosen group survive to be shown again.
 */
namespace PoliteMangadexDL.Forms
{
    public partial class F1 : Form
    {
        /// <summary>
        /// A bold line is a section heading: its text sits in the key column and its function is
        /// empty. A non-bold line is an indented shortcut with its description.
        /// </summary>
        public class F1Line(bool bold, string key, string func)
        {
            public readonly bool bold = bold;
            public readonly string keys = key;
            public readonly string function = func;
        }

        /// <summary>
        /// The name is the list box entry, and the lines are what the grid shows when that entry is
        /// selected.
        /// </summary>
        public class F1Tab(string name, List<F1Line> lines)
        {
            public readonly string name = name;
            public readonly List<F1Line> lines = lines;
        }

        /// <summary>
        /// A single shared instance is reused as a spacer row in more than one table. It is never
        /// changed, because its fields are readonly.
        /// </summary>
        private static readonly F1Line BlankLine = new(false, "", "");
        /// <summary>
        /// Created on the first loadTab from the grid's default cell font, then reused for every
        /// heading row after that.
        /// </summary>
        private Font boldFont;

        private static readonly List<F1Line> QueueLines =
        [
            new(true, "General Functions",  ""),
            new(false, "F5",                "Find new chapters (and download if set in Options)"),
            new(false, "Ctrl-R",            "Re-sort queue"),
            new(false, "Ctrl-D",            "Download chapters"),
            new(false, "Ctrl-X",            "Clear finished chapters"),
            new(false, "Ctrl-U",            "Add and download new favorite series from MD URLs"),
            new(false, "Ctrl-O",            "Download series from MD URLs, but don't favorite"),
            BlankLine,
            new(true, "Selected Chapters",  ""),
            new(false, "+/-", "Increase/Decrease series priority"),
            new(false, "Shift-Up/Down", "Select adjacent chapters"),
            new(false, "Ctrl-LeftClick", "Select additional chapter"),
            new(false, "Delete", "Remove selected chapter(s) from queue"),
            new(false, "Shift-Delete", "Remove selected chapter(s) from queue, mark them as read"),
            new(false, "Ctrl-M", "View selected chapter(s) at MD in your browser"),
            new(false, "Ctrl-S", "Go to (first) selected chapter in Known Series tab")
        ];
        private static readonly List<F1Line> SeriesLines =
        [
            new(true, "Search",             ""),
            new(false, "(just start typing)", "finds the series that *starts* with what you typed"),
            new(false, "(use the Filter box)", "finds any series that *contains* what you typed"),
            BlankLine,
            new(true, "Selected Series",    ""),
            new(false, "+/-", "Increase/Decrease series priority"),
            new(false, "Shift-Up/Down", "Select adjacent series"),
            new(false, "Ctrl-LeftClick", "Select additional series"),
            new(false, "Ctrl-I", "Re-check cover image(s)"),
            new(false, "Ctrl-M", "View series at MD in your browser"),
            new(false, "Ctrl-N", "Change series name (one series at a time only)"),
            new(false, "Del", "Unfavorite selected series"),
            new(false, "Ins", "Favorite selected series"),
            new(false, "Ctrl-Del", "Unfavorite and forget selected series (and their chapters)")
        ];
        private static readonly List<F1Line> GroupsLines =
        [
            new(true, "Selected Groups",    ""),
            new(false, "Ctrl-M", "View group pages at MD in your browser")
        ];
        private static readonly List<F1Line> AuthorsLines =
        [
            new(true, "Selected Author/Artists", ""),
            new(false, "Ctrl-M", "View Author/Artist pages at MD in your browser")
        ];
        /// <summary>
        /// The order here gives the list box item indexes, and the values in mainToTabs are
        /// positions in this array.
        /// </summary>
        private static readonly F1Tab[] tabs =
        [
            new("Download Queue", QueueLines),
            new("Known Series", SeriesLines),
            new("Translation Groups", GroupsLines),
            new("Authors/Artists", AuthorsLines)
        ];
        /// <summary>
        /// A main-window tab that has no entry here falls back to index 0, the Download Queue
        /// group, through GetValueOrDefault.
        /// </summary>
        private readonly Dictionary<MainForm.eTabs, int> mainToTabs = new()
        {
            { MainForm.eTabs.DLQueue, 0 },
            { MainForm.eTabs.Series, 1 },
            { MainForm.eTabs.Groups, 2 },
            { MainForm.eTabs.Authors, 3 }
        };

        /// <summary>
        /// Starts at -1, so the first switchTab call always selects a group, whichever main tab it
        /// is given.
        /// </summary>
        private int _myTab = -1;
        
        public F1()
        {
            InitializeComponent();
            foreach (var tab in tabs) listF1Tab.Items.Add(tab.name);
        }

        /// <summary>
        /// For example, switchTab(Groups) while group 2 is already showing does nothing unless
        /// force is true.
        /// </summary>
        public void switchTab(MainForm.eTabs mainTab, bool force = false)
        {
            int t = mainToTabs.GetValueOrDefault(mainTab, 0);
            if (force || t != _myTab) {
                _myTab = t;
                listF1Tab.SelectedIndex = t;
            }
        }

        private static readonly Padding leftPadding = new(40, 0, 0, 0);

        private void listF1Tab_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The index is -1 when the selection is cleared, and reading tabs[-1] would throw.
            if (listF1Tab.SelectedIndex < 0) return;
            _myTab = listF1Tab.SelectedIndex;
            loadTab(tabs[_myTab].lines);
        }

        private void loadTab(List<F1Line> lines)
        {
            if (boldFont is null && dgvF1.DefaultCellStyle.Font is not null) boldFont = new(dgvF1.DefaultCellStyle.Font, FontStyle.Bold);
            // Making the selection colours match the normal colours hides the highlight on the
            // clicked cell, so the grid reads as plain text.
            dgvF1.DefaultCellStyle.SelectionForeColor = dgvF1.DefaultCellStyle.ForeColor;
            dgvF1.DefaultCellStyle.SelectionBackColor = dgvF1.DefaultCellStyle.BackColor;
            // The auto-size modes returned here are passed back to ResumeDgvUpdates once the rows are
            // rebuilt.
            var autoSizeModes = Global.PauseDgvUpdates(dgvF1);
            dgvF1.Rows.Clear();
            foreach (var line in lines)
            {
                var irow = dgvF1.Rows.Add();
                var row = dgvF1.Rows[irow];
                row.Cells[0].Value = line.keys;
                // Only shortcut rows get the 40-pixel left padding, which indents them under their
                // bold heading.
                if (!line.bold) row.DefaultCellStyle.Padding = leftPadding;
                row.Cells[1].Value = line.function;
                if (line.bold) row.DefaultCellStyle.Font = boldFont;
            }
            Global.ResumeDgvUpdates(dgvF1, autoSizeModes);
        }

        /// <summary>
        /// Only a close started by the user is cancelled and turned into Hide. Other close reasons
        /// let the form close normally.
        /// </summary>
        private void F1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                Hide();
                e.Cancel = true;
            }
        }
    }
}
