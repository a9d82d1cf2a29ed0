/*
 * Tests the update check that Global.selnotro.checkForPmdUpdate runs against the update page
 * served by _site, whose offered version each test sets. xUnit builds a new instance per test, so
 * every test gets a fresh database, MainForm and _site, all released by Dispose.
 */
using System.IO;
using PoliteMangadexDL.Forms;

namespace PoliteMangadexDL.Tests
{
    /// <summary>
    /// The update check against the stand-in's update page (the program is version 7.2.0).
    /// </summary>
    public class UpdateTests : IDisposable
    {
        private readonly StandIn _site = new("site-data.json");
        private readonly MainForm _form;

        public UpdateTests()
        {
            TestSupport.NewDbFile();
            _form = new MainForm();
        }

        public void Dispose()
        {
            TestSupport.Call(_form, "_closeDB");
            _form.Dispose();
            _site.Dispose();
        }

        // Answers the update dialog when it shows, and tells whether it did.
        private bool _check(DialogResult answer)
        {
            bool shown = false;
            // A WinForms timer ticks only while messages are pumped, which happens inside the
            // modal update dialog. Setting DialogResult closes that dialog, so checkForPmdUpdate
            // returns.
            using var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (_, _) =>
            {
                // ToList copies the open forms first, since closing one changes the collection.
                foreach (Update u in Application.OpenForms.OfType<Update>().ToList())
                {
                    shown = true;
                    u.DialogResult = answer;
                }
            };
            timer.Start();
            Global.selnotro.checkForPmdUpdate(_form);
            return shown;
        }

        [Theory]
        [InlineData("7.3.0", true)]
        [InlineData("7.2.0", false)]
        [InlineData("7.1.9", false)]
        // A version that isn't three numbers is offered unless it is the same text.
        [InlineData("7.3", true)]
        public void DialogShowsOnlyForANewerVersion(string version, bool shown)
        {
            _site.SetUpdateVersion(version);
            // The last-check time starts long past and must be near now afterwards, whether or not
            // the dialog showed.
            Global.settings.lastUpdateCheck = new DateTime(2020, 1, 1);
            Assert.Equal(shown, _check(DialogResult.Cancel));
            Assert.True(Global.settings.lastUpdateCheck > DateTime.Now.AddMinutes(-1));
        }

        [Fact]
        public void OkDownloadsTheInstallerToTheTempFolder()
        {
            _site.SetUpdateVersion("7.3.0");
            string installer = Path.Combine(Path.GetTempPath(), "PMDL-setup-7.3.0.exe");
            // Deleting any earlier copy makes the length check prove that this run downloaded the
            // installer.
            File.Delete(installer);
            Assert.True(_check(DialogResult.OK));
            Assert.True(new FileInfo(installer).Length > 0);
        }
    }
}
