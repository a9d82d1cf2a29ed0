/*
 * Tests how the main window stores, resizes and drops series covers in the database. Each test
 * starts a fresh database file, opens a MainForm and saves a series through NewSeries, which also
 * turns on the 500-pixel cover limit. It then drives the form's private handlers through
 * TestSupport.Call and reads the stored bytes back. Png builds real PNG streams of a chosen size,
 * and StoredSize decodes what the database holds, so the assertions check pixel sizes rather than
 * byte counts. Every test closes the database through _closeDB at the end.
 */
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using PoliteMangadexDL.Forms;

namespace PoliteMangadexDL.Tests
{
    public class CoverTests
    {
        static MemoryStream Png(int width, int height)
        {
            var ms = new MemoryStream();
            using (var bm = new Bitmap(width, height))
                bm.Save(ms, ImageFormat.Png);
            return ms;
        }

        /// <summary>
        /// Decodes the stored cover bytes; a null from GetSeriesImage makes the MemoryStream
        /// constructor throw, so use this only where a cover is expected.
        /// </summary>
        static Size StoredSize(string id)
        {
            using var image = Image.FromStream(new MemoryStream(Global.db.GetSeriesImage(id)));
            return image.Size;
        }

        static Database.Series NewSeries(string id)
        {
            var series = new Database.Series { id = id, name = id, imageId = "cover-" + id };
            Global.db.SaveSeries(series);
            // The limit settings are global, so setting them here applies to every cover operation
            // that follows in the test.
            Global.settings.limitCovers = true;
            Global.settings.limitCoversSize = 500;
            return series;
        }

        [Fact]
        public void LargeCoverIsStoredResizedKeepingItsAspect()
        {
            TestSupport.NewDbFile();
            using var form = new MainForm();
            var series = NewSeries("s1");
            TestSupport.Call(form, "_seriesCover_cb", form, new SiteComplex.CoverUpdateEventArgs(series, "u", Png(1200, 800)));
            // 1200x800 is scaled so its longest side becomes 500: 800 * 500 / 1200 = 333.3, stored
            // as 333.
            Assert.Equal(new Size(500, 333), StoredSize("s1"));
            TestSupport.Call(form, "_closeDB");
        }

        [Fact]
        public void CoverThatIsNotAnImageIsDropped()
        {
            TestSupport.NewDbFile();
            using var form = new MainForm();
            var series = NewSeries("s1");
            Global.db.SaveSeriesImage("s1", Png(20, 20).ToArray());
            // A text page, as a site may return in place of an image; both the earlier cover and
            // the series' imageId must be cleared.
            var page = new MemoryStream(Encoding.ASCII.GetBytes("<html>Not Found</html>"));
            TestSupport.Call(form, "_seriesCover_cb", form, new SiteComplex.CoverUpdateEventArgs(series, "u", page));
            Assert.Null(Global.db.GetSeriesImage("s1"));
            Assert.Equal("", series.imageId);
            TestSupport.Call(form, "_closeDB");
        }

        [Fact]
        public void DeleteCoversEmptiesThem()
        {
            TestSupport.NewDbFile();
            using var form = new MainForm();
            NewSeries("s1");
            Global.db.SaveSeriesImage("s1", Png(20, 20).ToArray());
            ((Task)TestSupport.Call(form, "DeleteCovers")).Wait();
            Assert.Null(Global.db.GetSeriesImage("s1"));
            Assert.Equal("", Global.db.GetSeries("s1").imageId);
            TestSupport.Call(form, "_closeDB");
        }

        [Fact]
        public void ResizeCoversShrinksOnlyTheLargeOnes()
        {
            TestSupport.NewDbFile();
            using var form = new MainForm();
            NewSeries("big");
            NewSeries("small");
            Global.db.SaveSeriesImage("big", Png(600, 1000).ToArray());
            byte[] small = Png(300, 200).ToArray();
            Global.db.SaveSeriesImage("small", small);
            ((Task)TestSupport.Call(form, "ResizeCovers")).Wait();
            // 600x1000 has a side over 500, so both sides halve to 300x500; 300x200 is within the
            // limit, and its bytes must come back identical.
            Assert.Equal(new Size(300, 500), StoredSize("big"));
            Assert.Equal(small, Global.db.GetSeriesImage("small"));
            TestSupport.Call(form, "_closeDB");
        }
    }
}
