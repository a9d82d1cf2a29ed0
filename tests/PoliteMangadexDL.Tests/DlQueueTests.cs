/*
 * Tests the download queue end to end: chapters go from the main window's DlQueue through the site
 * layer to files on disk, to the grid's status column and to the database. The constructor seeds
 * settings, two series, two groups and four chapters, and closes the database. Only then does it
 * create and show MainForm, so the window reopens the file and logs in. _download adds one
 * chapter, starts the queue, and waits both for the queue to stop and for the site layer to go
 * idle. Dispose shuts the form before the site and closes the global database last.
 */
using System.IO;
using System.IO.Compression;
using Microsoft.Data.Sqlite;
using PoliteMangadexDL.Forms;

namespace PoliteMangadexDL.Tests
{
    /// <summary>
    /// The download queue of the main window, logged in to the stand-in site with site-data.json.
    /// </summary>
    public class DlQueueTests : IDisposable
    {
        /// <summary>
        /// Ch7 names chapter "7" of Series2, although its id ends in 4.
        /// </summary>
        private const string Series1 = "aaaa0001-0000-4000-8000-000000000001", Series2 = "aaaa0002-0000-4000-8000-000000000002",
            Ch1 = "eeee0001-0000-4000-8000-000000000001", Ch2 = "eeee0002-0000-4000-8000-000000000002",
            Ch3 = "eeee0003-0000-4000-8000-000000000003", Ch7 = "eeee0004-0000-4000-8000-000000000004";
        private readonly StandIn _site = new("site-data.json");
        private readonly string _dir;
        private MainForm _form;
        private readonly DlQueue _queue;

        public DlQueueTests()
        {
            Settings settings = StandIn.NewSettings();
            settings.pmdUpdate = settings.showHelpOnce = false;
            settings.Save(Global.db);
            // Saved chapters go under a manga folder beside the database file.
            _dir = Path.Combine(Path.GetDirectoryName(Global.dbFile), "manga");
            Global.db.SaveSeries(new Database.Series { id = Series1, name = "First Light", favorite = true });
            Global.db.SaveSeries(new Database.Series { id = Series2, name = "Second Wind", favorite = true, priority = 2 });
            Global.db.SaveGroup(new Database.Group { id = "bbbb0001-0000-4000-8000-000000000001", name = "Alpha Scans" });
            Global.db.SaveGroup(new Database.Group { id = "bbbb0002-0000-4000-8000-000000000002", name = "Beta Team" });
            // Chapters 1 to 3 belong to Series1 in volume 1; their titles are what the saved names
            // carry.
            foreach (var (id, chapter, title) in new[] { (Ch1, "1", "Dawn"), (Ch2, "2", "Noon"), (Ch3, "3", "Gone") })
                Global.db.SaveChapter(new Database.Chapter { id = id, series = Series1, volume = "1", chapter = chapter, title = title,
                    group = "bbbb0001-0000-4000-8000-000000000001", language = "en" });
            // This chapter has no volume, so its saved names have no v part.
            Global.db.SaveChapter(new Database.Chapter { id = Ch7, series = Series2, volume = "", chapter = "7", title = "Gust",
                group = "bbbb0002-0000-4000-8000-000000000002", language = "en" });
            // The database is closed and Global.db cleared so that MainForm opens the file itself,
            // with the seeded data in it.
            Global.db.Close();
            Global.db = null;

            _form = new MainForm();
            // Shown, so the site's answers come back on this thread as in the program (a control
            // without a window runs InvokeIfRequired's work on the caller's thread); Shown logs in.
            _form.Show();
            // A token shows that the login run by Shown reached the site.
            Assert.False(string.IsNullOrEmpty(Global.settings.authToken));
            _queue = TestSupport.Get<DlQueue>(_form, "_dlQueue");
        }

        public void Dispose()
        {
            _form.Dispose();
            _site.Dispose();
            Global.db.Close();
            Global.db = null;
        }

        private void _download(string chapterId)
        {
            // Asserted so that a refused chapter fails here, rather than later as a missing file.
            Assert.True(_queue.AddChapter(Global.db.GetChapter(chapterId)));
            _queue.Start();
            TestSupport.WaitFor(() => !_queue.IsRunning());
            // The site layer is waited on as well, because the queue can stop while requests it
            // started are still pending.
            TestSupport.WaitForIdle(TestSupport.Get<SiteComplex>(_form, "_mangadex"));
        }

        /// <summary>
        /// Status text of a grid row; the tests that read it queue a single chapter, so row 0 is
        /// the default.
        /// </summary>
        private string _status(int row = 0) => (string)_form.dgvQueue.Rows[row].Cells["colDlStatus"].Value;

        private static string[] _entries(string cbz)
        {
            using ZipArchive zip = ZipFile.OpenRead(cbz);
            // Entry names are sorted so they compare in a fixed order with the expected list.
            return zip.Entries.Select(e => e.FullName).OrderBy(n => n).ToArray();
        }

        [Theory]
        [InlineData(".cbz")]
        [InlineData("directory")]
        public void ChapterIsSavedUnderThePatternMarkedGotAndReadAtTheSite(string format)
        {
            Global.settings.saveFormat = format;
            _download(Ch1);

            // The saved name comes from the save pattern: volume 1 as v01, chapter 1 as c001, the
            // title, and the group in brackets.
            string path = Path.Combine(_dir, "First Light", "First Light v01 c001 Dawn [Alpha Scans]");
            // The directory format saves the same page files into a folder of that name instead of
            // a .cbz.
            string[] pages = format == "directory" ? Directory.GetFiles(path).Select(Path.GetFileName).OrderBy(n => n).ToArray() : _entries(path + ".cbz");
            Assert.Equal(["First Light v01 c001 Dawn - 001 [Alpha Scans].png", "First Light v01 c001 Dawn - 002 [Alpha Scans].png",
                "First Light v01 c001 Dawn - 003 [Alpha Scans].png"], pages);
            Assert.Equal("Done", _status());
            // Read straight from SQLite: got is stored as an integer, so ExecuteScalar yields the
            // long 1.
            using (var cmd = new SqliteCommand("SELECT got FROM chapter WHERE id=@id", Global.db._conn))
            {
                cmd.Parameters.AddWithValue("@id", Ch1);
                Assert.Equal(1L, cmd.ExecuteScalar());
            }
            // The chapter is marked read at the site after the download, so the test waits for
            // that request to arrive.
            TestSupport.WaitFor(() => _site.State().Contains(Ch1));
        }

        [Fact]
        public void FailedPageIsRetriedAndTheChapterThenSaved()
        {
            _download(Ch2);

            Assert.Equal("Done", _status());
            // The log line shows the first of ten retries was used, and the .cbz still holds both
            // of the chapter's pages.
            Assert.Equal(2, _entries(Path.Combine(_dir, "First Light", "First Light v01 c002 Noon [Alpha Scans].cbz")).Length);
            Assert.Contains("First Light 2: retry 1 of 10", Log.log.CopyToClipboard(false));
        }

        [Fact]
        public void DeletedChapterIsShownAndNotRetried()
        {
            _download(Ch3);

            // A deleted chapter ends as Deleted, with its Get box cleared and got left false, and
            // it is never retried.
            Assert.Equal("Deleted", _status());
            Assert.False((bool)_form.dgvQueue.Rows[0].Cells["colDlGet"].Value);
            Assert.False(Global.db.GetChapter(Ch3).got);
            Assert.DoesNotContain("First Light 3: retry", Log.log.CopyToClipboard(false));
            // ClearCompleted counts a deleted row as finished and removes it.
            _queue.ClearCompleted();
            Assert.Equal(0, _form.dgvQueue.Rows.Count);
        }

        [Fact]
        public void TrailingColourPagesAreDroppedWhenSet()
        {
            // Pages 1 and 3 of chapter 7 are colour, page 2 grey.
            Global.settings.skipLastColor = true;
            // Page 3 is a trailing colour page and is dropped; page 1 is colour too, but a grey
            // page follows it, so it stays.
            _download(Ch7);

            Assert.Equal(["Second Wind c007 Gust - 001 [Beta Team].png", "Second Wind c007 Gust - 002 [Beta Team].png"],
                _entries(Path.Combine(_dir, "Second Wind", "Second Wind c007 Gust [Beta Team].cbz")));
        }

        [Fact]
        public void QueuedChaptersAreSavedAndRestoredInPriorityOrder()
        {
            // Ch1 is queued before Ch7, but Series2 has priority 2, so after SaveRemainingChapters
            // and a new window Ch7 comes first.
            _queue.AddChapter(Global.db.GetChapter(Ch1));
            _queue.AddChapter(Global.db.GetChapter(Ch7));
            _queue.SaveRemainingChapters();
            _form.Dispose();

            _form = new MainForm();
            Assert.Equal([Ch7, Ch1], _form.dgvQueue.Rows.Cast<DataGridViewRow>().Select(r => ((Database.Chapter)r.Cells["chapter"].Value).id));
        }

        [Fact]
        public void AGotChapterAddedAgainFromTheChapterListIsStillQueuedAfterARestart()
        {
            // The chapter is already marked got; adding it by hand must still queue it, and the
            // queue must survive a restart.
            Database.Chapter chapter = Global.db.GetChapter(Ch1);
            chapter.got = true;
            Global.db.SaveChapter(chapter);
            var tree = TestSupport.Get<TreeView>(_form, "tvMain");
            _ = tree.Handle;
            tree.SelectedNode = tree.Nodes[1];
            TestSupport.Call(_form, "SelectSeriesAndChapter", Global.db.GetSeries(Series1), chapter);
            var chapters = TestSupport.Get<DataGridView>(_form, "dgvChapters");
            TestSupport.WaitFor(() => chapters.SelectedRows.Count == 1 && chapters.SelectedRows[0].Cells["colChaptersTitle"].Value as string == "Dawn");
            // Runs the context-menu handler on the row selected above.
            TestSupport.Call(_form, "menuChaptersAddToQueue_Click", null, EventArgs.Empty);
            TestSupport.WaitForIdle(TestSupport.Get<SiteComplex>(_form, "_mangadex"));    // the series' cover
            _form.Dispose();

            _form = new MainForm();
            Assert.Equal([Ch1], _form.dgvQueue.Rows.Cast<DataGridViewRow>().Select(r => ((Database.Chapter)r.Cells["chapter"].Value).id));
        }
    }
}
