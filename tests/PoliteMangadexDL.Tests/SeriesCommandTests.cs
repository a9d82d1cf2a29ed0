/*
 * Tests the Known Series commands. Each test saves series, picks rows in the series grid through
 * _seriesGrid, and then calls the menu handler a user would click. TestSupport.Answer closes the
 * next dialog of the given type with a set result, optionally filling it in first, so a handler
 * that shows a modal dialog can return. _idle waits until the site layer has nothing queued or
 * running and no fetch items remain, and Dispose calls it before the database is closed. Follow
 * changes are read back from the StandIn site's state text through _follows.
 */
using System.Data;
using PoliteMangadexDL.Forms;

namespace PoliteMangadexDL.Tests
{
    /// <summary>
    /// The Known Series commands, add-from-URL and the authors fix, through the main window's own
    /// handlers against the stand-in site (site-data.json), with their dialogs answered.
    /// </summary>
    public class SeriesCommandTests : IDisposable
    {
        private const string Series1 = "aaaa0001-0000-4000-8000-000000000001", Series2 = "aaaa0002-0000-4000-8000-000000000002",
            Series3 = "aaaa0003-0000-4000-8000-000000000003";
        private readonly StandIn _site = new("site-data.json");
        private readonly MainForm _form;
        private readonly SiteComplex _mangadex;

        public SeriesCommandTests()
        {
            TestSupport.NewDbFile();
            _form = new MainForm();
            Global.settings.pmdUpdate = Global.settings.showHelpOnce = false;
            // Credentials for the StandIn site must be in the settings before Shown logs in.
            StandIn.LogIn(Global.settings);
            // Shown, as grids make their rows only then; Shown logs in.
            _form.Show();
            Assert.False(string.IsNullOrEmpty(Global.settings.authToken));
            _mangadex = TestSupport.Get<SiteComplex>(_form, "_mangadex");
        }

        public void Dispose()
        {
            // Outstanding site work is waited out before the database it writes to is closed.
            _idle();
            TestSupport.Call(_form, "_closeDB");
            _form.Dispose();
            _site.Dispose();
        }

        // Nothing queued or in flight, and nothing left to look up.
        private void _idle() => TestSupport.WaitForIdle(_mangadex, () => Global.db.GetAllFetchItems().Count == 0);

        /// <summary>
        /// Cuts the state text at the "read" key, keeping only the part before it, so an id found
        /// there counts as followed and ids in the read part are not counted.
        /// </summary>
        private string _follows()
        {
            string state = _site.State();
            return state.Substring(0, state.IndexOf("\"read\""));
        }

        /// <summary>
        /// Selects the second tree node and forces the handles so the series grid has rows; each
        /// row is selected exactly when its Id is in select, so calling it with no ids clears the
        /// selection.
        /// </summary>
        private DataGridView _seriesGrid(params string[] select)
        {
            var tree = TestSupport.Get<TreeView>(_form, "tvMain");
            _ = tree.Handle;
            tree.SelectedNode = tree.Nodes[1];
            var grid = TestSupport.Get<DataGridView>(_form, "dgvSeries");
            _ = grid.Handle;
            grid.ClearSelection();
            foreach (DataGridViewRow row in grid.Rows)
                row.Selected = select.Contains(((DataRowView)row.DataBoundItem)["Id"]);
            return grid;
        }

        [Fact]
        public void AddFromUrlsAddsEachGoodLineAndReportsABadOne()
        {
            // Three lines: a title URL with a slug, a line that is not a URL, and a title URL on
            // mangadex.com without a slug; the good lines are added and the bad one is only
            // logged.
            using (TestSupport.Answer<URLsDialog>(DialogResult.OK, f => f.tbUrls.Text =
                $"https://mangadex.org/title/{Series3}/not-followed\r\nnot a series url\r\nhttps://mangadex.com/title/{Series2}"))
                TestSupport.Call(_form, "addSeriesFromURLToolStripMenuItem_Click", null, EventArgs.Empty);
            _idle();

            Assert.Equal("Not Followed", Global.db.GetSeries(Series3)?.name);
            // Added series are saved as favorites and followed at the site, which the _follows
            // check at the end confirms.
            Assert.True(Global.db.GetSeries(Series3)!.favorite);
            Assert.Equal("Second Wind", Global.db.GetSeries(Series2)?.name);
            // The new series' chapter list is fetched as well.
            Assert.Equal(["eeee0005-0000-4000-8000-000000000005"], Global.db.GetAllChaptersForSeries(Series3).Select(c => c.id));
            Assert.Contains("not a series url didn't match", Log.log.CopyToClipboard(false));
            Assert.Contains(Series3, _follows());
        }

        [Fact]
        public void SeriesCommandsChangeTheGridTheDatabaseAndTheSite()
        {
            foreach (string id in new[] { Series1, Series3 })
                Global.db.SaveSeries(new Database.Series { id = id, name = "Series " + id[7], favorite = id == Series1 });
            var grid = _seriesGrid();
            Assert.Single(grid.Rows);       // unfavorited series are hidden

            TestSupport.Get<CheckBox>(_form, "cbShowUnfavorited").Checked = true;
            TestSupport.WaitFor(() => grid.Rows.Count == 2);
            // Favoriting follows the series at the site; unfavoriting Series1 below unfollows it.
            _seriesGrid(Series3);
            TestSupport.Call(_form, "favoriteSeriesInfoToolStripMenuItem_Click", null, EventArgs.Empty);
            _seriesGrid(Series1);
            TestSupport.Call(_form, "unfavoriteSeriesInfoToolStripMenuItem_Click", null, EventArgs.Empty);
            _idle();
            Assert.True(Global.db.GetSeries(Series3)!.favorite);
            Assert.False(Global.db.GetSeries(Series1)!.favorite);
            Assert.Contains(Series3, _follows());
            Assert.DoesNotContain(Series1, _follows());

            _seriesGrid(Series3);
            using (TestSupport.Answer<SeriesName>(DialogResult.OK, f =>
            {
                TestSupport.Get<TextBox>(f, "tbName").Text = "My Own Name";
                TestSupport.Call(f, "btnOk_Click", null, EventArgs.Empty);
            }))
                TestSupport.Call(_form, "overrideSeriesNameToolStripMenuItem_Click", null, EventArgs.Empty);
            // The override is stored as forceName, and the grid shows it in place of the name.
            Assert.Equal("My Own Name", Global.db.GetSeries(Series3)!.forceName);
            Assert.Contains(grid.Rows.Cast<DataGridViewRow>(), r => (string)r.Cells["colSeriesName"].Value == "My Own Name");

            _seriesGrid(Series1);
            using (TestSupport.Answer<DeleteWarning>(DialogResult.OK))
                TestSupport.Call(_form, "unfavoriteDeleteSeriesInfoToolStripMenuItem_Click", null, EventArgs.Empty);
            // Once the warning is confirmed, the series is gone from both the database and the
            // grid.
            Assert.Null(Global.db.GetSeries(Series1));
            Assert.Single(grid.Rows);
            _idle();
        }

        [Fact]
        public void CustomSaveNameCellSetsTheSeriesOwnPatternAndTheColumnFollowsIt()
        {
            Global.db.SaveSeries(new Database.Series { id = Series1, name = "First", favorite = true });
            Global.db.SaveSeries(new Database.Series { id = Series2, name = "Second", favorite = true, forceName = "Own Name" });
            var grid = _seriesGrid(Series1);
            int column = TestSupport.Get<DataGridViewColumn>(_form, "colSeriesCustomSave").Index;
            int row = grid.Rows.Cast<DataGridViewRow>().First(r => r.Selected).Index;
            // A click as the grid takes it: the cell toggles in edit mode, then the handler runs.
            void click(DialogResult result, string pattern)
            {
                // Made current so that the checkbox cell enters edit mode on the click.
                grid.CurrentCell = grid.Rows[row].Cells[column];
                using (TestSupport.Answer<CustomSaveName>(result, f =>
                {
                    TestSupport.Get<TextBox>(f, "tbPattern").Text = pattern;
                    if (result == DialogResult.OK)
                        TestSupport.Call(f, "btnOk_Click", null, EventArgs.Empty);
                }))
                    TestSupport.Call(grid, "OnCellContentClick", new DataGridViewCellEventArgs(column, row));
                Assert.False(grid.IsCurrentCellInEditMode);
                // What the cell paints (Mono), not only its value.
                Assert.Equal(CheckState.Checked, TestSupport.Call(grid.Rows[row].Cells[column], "GetCurrentValue"));
            }
            click(DialogResult.OK, "{%s}\\{c%c}");
            Assert.Equal("{%s}\\{c%c}", Global.db.GetSeries(Series1)!.saveName);
            // Cancelling keeps the earlier pattern.
            click(DialogResult.Cancel, "");
            Assert.Equal("{%s}\\{c%c}", Global.db.GetSeries(Series1)!.saveName);

            // After a reload, the column is ticked only where saveName is set; Series2's forceName
            // alone does not tick it.
            TestSupport.Call(_form, "_loadSeriesDgv");
            Assert.Equal([(Series1, true), (Series2, false)], grid.Rows.Cast<DataGridViewRow>()
                .Select(r => ((string)((DataRowView)r.DataBoundItem)["Id"], (bool)r.Cells[column].Value)).OrderBy(x => x.Item1));
        }

        [Fact]
        public void RecheckAllFavoritesFollowsWhatTheSiteFollowsNow()
        {
            // Series1 and Series2 start as favorites and Series3 does not; the site is then
            // changed by unfollowing Series2 and following Series3.
            foreach (string id in new[] { Series1, Series2, Series3 })
                Global.db.SaveSeries(new Database.Series { id = id, name = "Series " + id[7], favorite = id != Series3 });
            _mangadex.UnfollowSeries(Global.db.GetSeries(Series2)!);
            _mangadex.FollowSeries(Global.db.GetSeries(Series3)!);
            _idle();
            // Confirms the recheck prompt.
            using (TestSupport.Answer<Form>(DialogResult.Yes))
                TestSupport.Call(_form, "menuSeriesRecheckFavorites_Click", null, EventArgs.Empty);
            _idle();
            Assert.Equal([true, false, true], new[] { Series1, Series2, Series3 }.Select(id => Global.db.GetSeries(id)!.favorite));
            // Favorites now follow the site, and the log counts the two series followed there.
            Assert.Contains("Favorite Series Check OK: 2 series", Log.log.CopyToClipboard(false));
        }

        [Fact]
        public void FilterTextWithBracketsAndWildcardsMatchesThemLiterally()
        {
            // Not at the site, with no cover to fetch.
            Global.db.SaveSeries(new Database.Series { id = "odd1", name = "Odd [One]* 100%", favorite = true, fixedImage = true });
            Global.db.SaveSeries(new Database.Series { id = "odd2", name = "Odd One 100", favorite = true, fixedImage = true });
            var grid = _seriesGrid();
            var filter = TestSupport.Get<TextBox>(_form, "tbFilterSeries");
            // Brackets, * and % are special in a DataView LIKE filter; here they must match as
            // plain characters, so only the first name passes.
            filter.Text = "[One]* 100%";
            TestSupport.WaitFor(() => grid.Rows.Count == 1);
            Assert.Equal("Odd [One]* 100%", grid.Rows[0].Cells["colSeriesName"].Value);
            // Taken literally, "a[b]" is in neither name, so the grid empties.
            filter.Text = "a[b]";
            TestSupport.WaitFor(() => grid.Rows.Count == 0);
        }

        [Fact]
        public void FixErrorsRemovesAuthorsNoFavoriteSeriesHas()
        {
            const string orphan = "cccc0009-0000-4000-8000-000000000009";
            Global.db.SaveAuthor(new Database.Author { id = orphan, name = "Nobody" });
            var tree = TestSupport.Get<TreeView>(_form, "tvMain");
            _ = tree.Handle;
            tree.SelectedNode = tree.Nodes[3];

            using (TestSupport.Answer<AuthorsFix>(DialogResult.OK))
                TestSupport.Call(_form, "btnAuthorsFixErrors_Click", null, EventArgs.Empty);
            // Waited for, as the orphan's removal is not always finished when the handler returns.
            TestSupport.WaitFor(() => Global.db.GetAuthor(orphan) == null);
            _idle();
            // An author that still has a series keeps its name.
            Assert.Equal("Writer One", Global.db.GetAuthor("cccc0001-0000-4000-8000-000000000001")?.name);
            Assert.DoesNotContain(TestSupport.Get<DataGridView>(_form, "dgvAuthors").Rows.Cast<DataGridViewRow>(),
                r => (string)r.Cells["colAuthorsName"].Value == "Nobody");
        }
    }
}
