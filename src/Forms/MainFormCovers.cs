using System.Data;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace PoliteMangadexDL.Forms;

public partial class MainForm
{
    // Series whose missing cover was asked for this session, so it is asked for only once.
    private readonly HashSet<string> _coversRequested = new();

    /// <summary>
    /// LoadCover's timer: shows the cover of the selected series (Series tab) or of the last
    /// selected queue row (Download Queue tab), the blank image otherwise.
    /// </summary>
    private void _loadCoverCb(object? state)
    {
        Global.InvokeIfRequired(pbCover, () =>
        {
            Database.Series? series = null;
            if (tabs.SelectedIndex == (int)eTabs.Series)
                series = dgvSeries.SelectedRows.Count > 0 && dgvSeries.SelectedRows[0].DataBoundItem is DataRowView rv
                    && rv[dtSeriesSeries.Ordinal] is Database.Series s ? s : chaptersSeries;
            else if (tabs.SelectedIndex == (int)eTabs.DLQueue && dgvQueue.SelectedRows.Count > 0)
                series = dgvQueue.SelectedRows[dgvQueue.SelectedRows.Count - 1].Cells["series"].Value as Database.Series;

            Image? image = null;
            if (series != null && Global.db != null && (Global.settings is not { } st
                || st.showCovers && (!series.h || st.showCoversH) && (!series.oneshot || st.showCoversOneshot)))
            {
                byte[]? bytes = Global.db.GetSeriesImage(series.id);
                if (bytes == null)
                    FetchCover(series);
                else if (bytes.Length > 0)
                {
                    // Covers saved while limitCovers was off were not checked; a bad one shows blank.
                    try { image = (Image)_imgConverter.ConvertFrom(bytes); }
                    catch (Exception ex) { Log.Append(RTLog.ELevel.ERROR, "  Series '{0}' cover invalid: {1}", series.showName, ex.Message); }
                }
            }
            Image? old = pbCover.Image;
            pbCover.Image = image ?? _blankImage;
            if (old != _blankImage)
                old?.Dispose();
        });
    }

    /// <summary>
    /// The cover's file name is not stored, so the series info is asked for: with imageId cleared,
    /// parsing the reply sees a new cover id and fetches the image, which _seriesCover_cb stores.
    /// </summary>
    private void FetchCover(Database.Series series)
    {
        if (series.fixedImage || !_coversRequested.Add(series.id))
            return;
        series.imageId = "";
        Global.db.SaveSeries(series);
        _mangadex.GetSeriesInfo([series], null, false);
    }

    private static byte[] ResizeImageToBytes(Bitmap bm, int maxSide)
    {
        double scale = (double)maxSide / Math.Max(bm.Width, bm.Height);
        using Bitmap small = new(Math.Max(1, (int)(bm.Width * scale)), Math.Max(1, (int)(bm.Height * scale)));
        using (Graphics g = Graphics.FromImage(small))
        {
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.DrawImage(bm, 0, 0, small.Width, small.Height);
        }
        using MemoryStream ms = new();
        small.Save(ms, Image.IsAlphaPixelFormat(bm.PixelFormat) ? ImageFormat.Png : ImageFormat.Jpeg);
        return ms.ToArray();
    }

    private void menuSeriesRecheckCovers_Click(object sender, EventArgs e)
    {
        foreach (Database.Series series in _selectedSeries())
        {
            Global.db.SaveSeriesImage(series.id, null);
            series.fixedImage = false;
            _coversRequested.Remove(series.id);
            FetchCover(series);
        }
        LoadCover();
    }

    private void btnResizeCovers_Click(object sender, EventArgs e)
    {
        if (Global.db == null
            || MessageBox.Show(string.Join("\n", resizeCoversText), "Resize Cover Data?", MessageBoxButtons.YesNo) != DialogResult.Yes)
            return;
        ResizeCovers();
    }

    /// <summary>
    /// Shrinks every stored cover larger than limitCoversSize on a worker thread, then compacts
    /// the database.
    /// </summary>
    private Task ResizeCovers()
    {
        List<Database.Series> series = Global.db.GetAllSeries();
        int maxSide = Global.settings.limitCoversSize;
        return Task.Factory.StartNew(() =>
        {
            int count = 0;
            for (int i = 0; i < series.Count; i++)
            {
                if (i % 100 == 0)
                    ProgressUpdate(eProgressType.progress, "Resizing Covers", i, series.Count);
                byte[]? image = Global.db.GetSeriesImage(series[i].id);
                if (image == null || image.Length == 0)
                    continue;
                try
                {
                    using Bitmap bm = (Bitmap)_imgConverter.ConvertFrom(image);
                    if (bm.Width <= maxSide && bm.Height <= maxSide)
                        continue;
                    Global.db.SaveSeriesImage(series[i].id, ResizeImageToBytes(bm, maxSide));
                    count++;
                }
                catch (Exception ex)
                {
                    Log.Append(RTLog.ELevel.ERROR, "  Series '{0}' cover invalid, not resized: {1}", series[i].showName, ex.Message);
                }
            }
            ProgressUpdate(eProgressType.done, $"{count} covers resized, compacting database", 0, 0);
            Global.db.Vacuum();
        });
    }
}
