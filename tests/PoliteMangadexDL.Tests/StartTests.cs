/*
 * Checks program start-up. It covers where the database lives by default, that a new database gets
 * its tables and version and reopens with its data, that settings and log lines round-trip, and
 * that the main window opens the database and keeps edits made on option pages. Tests that build a
 * MainForm first call TestSupport.NewDbFile, since the form then opens that file, and they end
 * with _closeDB or Close so the database is released.
 */
using Microsoft.Data.Sqlite;
using PoliteMangadexDL.Forms;

namespace PoliteMangadexDL.Tests
{
    public class StartTests
    {
        [Fact]
        public void DatabaseIsCreatedWithItsSchemaAndReopened()
        {
            // None configured or beside the program: the default, which opening creates.
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "PoliteMangadexDL", Global.defaultDbFile),
                FindDatabase.Location());
            // The default location is asserted before NewDbFile runs. From here on, Init creates
            // this file, and a second Init on the same path must find the series saved before
            // Close.
            string file = TestSupport.NewDbFile();
            var db = new Database();
            db.Init(file);
            db.SaveSeries(new Database.Series { id = "s1", name = "First", favorite = true });
            db.Close();

            db = new Database();
            db.Init(file);
            // Reads table names straight from sqlite_master over the open connection. Subset
            // allows extra tables, so only the listed ones are required.
            using (var cmd = new SqliteCommand("SELECT name FROM sqlite_master WHERE type='table'", db._conn))
            using (var r = cmd.ExecuteReader())
            {
                var tables = new List<string>();
                while (r.Read())
                    tables.Add(r.GetString(0));
                Assert.Subset(new HashSet<string>(tables), new HashSet<string> { "settings", "tgroup", "series", "chapter", "theme", "fetch", "author", "badservers" });
            }
            Assert.Equal("First", db.GetSeries("s1")?.name);
            // Init stores Database.VERSION under the dbVersion setting, so a reopened file reports
            // it.
            Assert.Equal(Database.VERSION, db.GetSetting("dbVersion", ""));
            db.Close();
        }

        [Fact]
        public void SettingsAreSavedAndReadBack()
        {
            var db = new Database();
            db.Init(TestSupport.NewDbFile());
            // The braces in the password check that it is stored as typed. The delays are given
            // with min above max.
            var settings = new Settings(db) { username = "reader", password = "p{a}ss", start = Settings.eStart.get, delayMin = 4, delayMax = 2 };
            settings.getLanguages = ["en", "gb"];
            settings.Save(db);

            var again = new Settings(db);
            Assert.Equal("reader", again.username);
            Assert.Equal("p{a}ss", again.password);
            Assert.Equal(Settings.eStart.get, again.start);
            // Stored out of order, read back ordered; "gb" is read as "en".
            Assert.Equal((2, 4), (again.delayMin, again.delayMax));
            Assert.Equal(["en", "en"], again.getLanguages);
            db.Close();
        }

        [Fact]
        public void LogFormatsOnlyWithArgsAndFillsTheListBox()
        {
            using var lb = new ListBox();
            // Reading Handle creates the list box window, and DoEvents below pumps pending
            // messages so any posted additions land before the items are read.
            _ = lb.Handle;
            Log.log.SetLb(lb, "HH:mm:ss ");
            // Without arguments the braces stay as text; with arguments the message is formatted
            // and prefixed with its level.
            Log.Append(RTLog.ELevel.NORMAL, "{\"result\":\"ok\"}");
            Log.Append(RTLog.ELevel.ERROR, "{0} of {1}", 3, 7);
            Application.DoEvents();

            string text = Log.log.CopyToClipboard(false);
            Assert.Contains("{\"result\":\"ok\"}", text);
            Assert.Contains("ERROR: 3 of 7", text);
            // The newest line is last and ends with the message, after the HH:mm:ss prefix given
            // to SetLb.
            Assert.EndsWith("ERROR: 3 of 7", (string)lb.Items[lb.Items.Count - 1]);
        }

        [Fact]
        public void MainWindowOpensTheDatabaseAndTheTreeSelectsTabs()
        {
            string file = TestSupport.NewDbFile();
            using var form = new MainForm();
            Assert.True(File.Exists(file));
            Assert.NotNull(Global.db);

            var tree = TestSupport.Get<TreeView>(form, "tvMain");
            var tabs = TestSupport.Get<TabControl>(form, "tabs");
            _ = tree.Handle;
            // Visits every top-level node and the children of the fifth one. Each node's Tag is a
            // tab index as a string, and selecting the node must switch the tabs to that index.
            foreach (TreeNode node in tree.Nodes.Cast<TreeNode>().Concat(tree.Nodes[4].Nodes.Cast<TreeNode>()))
            {
                tree.SelectedNode = node;
                Assert.Equal(int.Parse((string)node.Tag), tabs.SelectedIndex);
            }

            // The options pages show the stored settings.
            Assert.Equal(Global.settings.saveName, TestSupport.Get<TextBox>(form, "tbName").Text);
            TestSupport.Call(form, "_closeDB");
        }
    
        [Fact]
        public void OptionChangedOnItsPageIsKeptAfterClosingAndStartingAgain()
        {
            TestSupport.NewDbFile();
            using (var form = new MainForm())
            {
                _ = form.Handle;
                // The surrounding spaces are dropped when the option is kept, so the reopened form
                // shows "someone".
                TestSupport.Get<TextBox>(form, "tbUsername").Text = "  someone ";
                TestSupport.Get<NumericUpDown>(form, "udRetryTimes").Value = 42;
                form.Close();
            }
            // Closing the form closes the database and clears Global.db. The second form reopens
            // the same file and shows both changed values.
            Assert.Null(Global.db);

            using var again = new MainForm();
            Assert.Equal("someone", TestSupport.Get<TextBox>(again, "tbUsername").Text);
            Assert.Equal(42, TestSupport.Get<NumericUpDown>(again, "udRetryTimes").Value);
            TestSupport.Call(again, "_closeDB");
        }
    }
}
