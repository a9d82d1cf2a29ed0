/*
 * Tests the small dialogs and the main window's New Series tab by setting control text and calling
 * private click and key handlers directly, without showing the dialogs. CustomSaveName and
 * SeriesName both keep OK disabled while their input is unusable. After btnOk_Click, each exposes
 * the accepted value in a public field. The crash test only checks that ExceptionLogger.Append
 * writes the message into a file beside the database file.
 */
using System.IO;
using PoliteMangadexDL.Forms;

namespace PoliteMangadexDL.Tests
{
    public class DialogTests
    {
        [Fact]
        public void CustomSaveNameRefusesAnInvalidPatternAndABlankOneClearsIt()
        {
            using var form = new CustomSaveName(new Database.Series { id = "s1", name = "First", saveName = "{%s}" });
            var tb = TestSupport.Get<TextBox>(form, "tbPattern");
            var ok = TestSupport.Get<Button>(form, "btnOk");

            // An unclosed brace fails parsing, so OK is disabled and the parser's message shows in
            // lblError.
            tb.Text = "{%s";
            Assert.False(ok.Enabled);
            Assert.Contains("'{' is not closed", TestSupport.Get<Label>(form, "lblError").Text);

            // Two groups, one with a literal prefix and a padded chapter, parse cleanly and are
            // returned unchanged.
            tb.Text = "{%s}{ c%3c}";
            Assert.True(ok.Enabled);
            TestSupport.Call(form, "btnOk_Click", ok, EventArgs.Empty);
            Assert.Equal("{%s}{ c%3c}", form.custom);

            // A blank pattern is accepted and clears the series' own pattern, giving null rather
            // than an empty string.
            tb.Text = " ";
            TestSupport.Call(form, "btnOk_Click", ok, EventArgs.Empty);
            Assert.Null(form.custom);
        }

        [Fact]
        public void SeriesNameOkGivesTheTrimmedNameAndLock()
        {
            using var form = new SeriesName("Old Name");
            var tb = TestSupport.Get<TextBox>(form, "tbName");
            var ok = TestSupport.Get<Button>(form, "btnOk");

            // A blank name keeps OK disabled; the later name is padded with spaces to show it
            // comes back trimmed.
            tb.Text = " ";
            Assert.False(ok.Enabled);
            tb.Text = " New Name ";
            // Unticked, so the result shows the checkbox state reaches nameLock instead of a
            // default.
            TestSupport.Get<CheckBox>(form, "cbLock").Checked = false;
            TestSupport.Call(form, "btnOk_Click", ok, EventArgs.Empty);

            Assert.False(form.canceled);
            Assert.Equal(("New Name", false), (form.name, form.nameLock));
        }

        [Fact]
        public void CrashIsLoggedBesideTheDatabase()
        {
            // The crash handler's first step; the handler itself ends the message loops
            // (Application.Exit), which would leave later tests in this process without one.
            string db = TestSupport.NewDbFile();
            ExceptionLogger.Append(new InvalidOperationException("boom at page 3"));
            Assert.Contains("boom at page 3", File.ReadAllText(Path.Combine(Path.GetDirectoryName(db), ExceptionLogger.FileName)));
        }

        [Fact]
        public void NewSeriesTabIsFilledOnceAndUpDownMoveThroughItsRows()
        {
            TestSupport.NewDbFile();
            using var form = new MainForm();
            var tree = TestSupport.Get<TreeView>(form, "tvMain");
            var table = TestSupport.Get<TableLayoutPanel>(form, "tblNewSeries");
            // Forcing the handles makes node selection raise the tree's selection events, as in a
            // shown window.
            _ = tree.Handle;
            _ = TestSupport.Get<TabControl>(form, "tabs").Handle;
            // Leaving the tab and coming back must not add its rows a second time.
            tree.SelectedNode = tree.Nodes["nodeNewSeries"];
            tree.SelectedNode = tree.Nodes["nodeDLQueue"];
            tree.SelectedNode = tree.Nodes["nodeNewSeries"];
            // The heading label and four series rows.
            Assert.Equal(5, table.Controls.Count);

            // More Downs than the table has series rows, then one Up, so the row index is pushed
            // against the end of the table before it turns back.
            foreach (Keys key in new[] { Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Up })
                TestSupport.Call(form, "tblNewSeries_PreviewKeyDown", table, new PreviewKeyDownEventArgs(key));
            Assert.Equal(3, TestSupport.Get<int>(form, "_currentRow"));
            TestSupport.Call(form, "_closeDB");
        }
    }
}
