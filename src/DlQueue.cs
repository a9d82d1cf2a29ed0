/*
 * Keeps a grid of queued chapters and downloads them one at a time. Each row holds its series and
 * chapter in cells and an Entry with its state and retry count in Tag. Start sets _running and
 * calls _next, which picks the best waiting row, makes it the one current Job and asks the site
 * for its pages. Every page callback is moved onto the grid's thread. Pages are collected into the
 * Job, and any final status finishes the row and calls _next again, so jobs chain until no row
 * waits or Stop clears _running. Callbacks whose Job is no longer _job are ignored.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using PoliteMangadexDL.Forms;
using static PoliteMangadexDL.Forms.MainForm;

namespace PoliteMangadexDL;

/// <summary>
/// The download queue on the main window's queue grid: one row a chapter, highest series priority first. One
/// chapter downloads at a time through the site; its pages are kept until the site says DONE, then written to one
/// archive or folder.
/// </summary>
public class DlQueue
{
    public class SelectedRowUpdatedArgs : EventArgs { }
    public class ChapterDownloadedEventArgs : EventArgs { public Database.Chapter chapter; }
    /// <summary>
    /// Raised by UpdateSeries only when a selected row belongs to the changed series; the args
    /// carry nothing, so handlers read the selection again.
    /// </summary>
    public event EventHandler<SelectedRowUpdatedArgs>? SelectedRowUpdatedEvents;
    /// <summary>
    /// Raised after a successful save, and also when Shift+Delete marks a queued chapter as got
    /// without downloading it.
    /// </summary>
    public event EventHandler<ChapterDownloadedEventArgs>? DownloadedEvents;

    // waiting rows are fetched by Start; done, deleted and noPages rows are finished for good.
    private enum eState { waiting, downloading, done, error, deleted, noPages }
    /// <summary>
    /// A new Entry is how a row is reset: state waiting and retries 0 (AddChapter re-queue, Start
    /// on error rows).
    /// </summary>
    private class Entry { public eState state; public int retries; }

    // One download of one chapter; callbacks of an earlier (stopped or failed) download are told apart by it.
    private class Job
    {
        /// <summary>
        /// The row this job reports to; ClearChapters and the Delete key both skip it, so it stays
        /// in the grid while the job runs.
        /// </summary>
        public DataGridViewRow row;
        public Database.Series series;
        public Database.Chapter chapter;
        /// <summary>
        /// Name-format variables, built in _next, refreshed by UpdateSeries/UpdateGroup, and read
        /// again at each page and at save time.
        /// </summary>
        public NameFormatter.ValuesDict values;
        /// <summary>
        /// Keyed by page number, so enumeration is page order whatever order pages arrive in; a
        /// repeated page number replaces the earlier page.
        /// </summary>
        public readonly SortedDictionary<int, (string name, byte[] data)> pages = new();
    }

    private readonly DataGridView _dgv;
    private readonly SiteComplex _mangadex;
    private readonly MainForm _form;
    /// <summary>
    /// The single job in flight, or null; callbacks compare their own Job with it by reference.
    /// </summary>
    private Job? _job;
    /// <summary>
    /// True from Start until _next finds nothing to do or Stop is called.
    /// </summary>
    private bool _running;

    public DlQueue(DataGridView dgv, SiteComplex site, MainForm form)
    {
        _dgv = dgv;
        _mangadex = site;
        _form = form;
        _dgv.KeyDown += _dgv_KeyDown;
    }

    private IEnumerable<DataGridViewRow> _rows() => _dgv.Rows.Cast<DataGridViewRow>();
    /// <summary>
    /// Every row gets an Entry in AddChapter before it is shown, so this cast holds for rows this
    /// class inserts.
    /// </summary>
    private static Entry _entry(DataGridViewRow row) => (Entry)row.Tag;
    private static Database.Series _series(DataGridViewRow row) => (Database.Series)row.Cells["series"].Value;
    private static Database.Chapter _chapter(DataGridViewRow row) => (Database.Chapter)row.Cells["chapter"].Value;

    /// <summary>
    /// False when the chapter is already got or already queued; a finished row of a chapter wanted again waits
    /// again.
    /// </summary>
    public bool AddChapter(Database.Chapter chapter)
    {
        // Invoke is synchronous, so a caller on another thread still gets the bool result.
        if (_dgv.InvokeRequired)
            return (bool)_dgv.Invoke(new Func<bool>(() => AddChapter(chapter)));
        if (chapter.got || Global.db == null)
            return false;

        // Rows are matched by chapter id, not by object, so a fresh Chapter object for a queued
        // chapter finds its row.
        DataGridViewRow? row = _rows().FirstOrDefault(r => _chapter(r).id == chapter.id);
        if (row != null)
        {
            // Only done or error rows are reset; waiting, downloading, deleted and noPages rows
            // refuse the chapter.
            if (_entry(row).state is not (eState.done or eState.error))
                return false;
            // The new Chapter object replaces the old one, and the new Entry resets retries to 0.
            row.Cells["chapter"].Value = chapter;
            row.Tag = new Entry();
            _show(row);
            return true;
        }

        // A chapter without a series, or whose series isn't in the database, is not queued.
        Database.Series? series = Global.db.GetSeries(chapter.series ?? "");
        if (series == null)
            return false;
        // Inserts after the leading run of rows with priority at least the new one's. With
        // priorities 2,2,0,-1, a new priority-0 row counts 3 and goes before the -1 row. TakeWhile
        // stops at the first lower row even if later rows are higher.
        int at = _rows().TakeWhile(r => _series(r).priority >= series.priority).Count();
        // Tag is set before _show because _show reads the Entry.
        _dgv.Rows.Insert(at, 1);
        row = _dgv.Rows[at];
        row.Tag = new Entry();
        row.Cells["series"].Value = series;
        row.Cells["chapter"].Value = chapter;
        _show(row);
        return true;
    }

    public void SaveRemainingChapters()
    {
        // Waiting, running and failed chapters are kept, so interrupted and errored downloads come
        // back; finished rows are not.
        if (Global.db != null)
            Settings.SaveDlqChapters(Global.db, _rows().Where(r => _entry(r).state is eState.waiting or eState.downloading or eState.error)
                .Select(r => _chapter(r).id).ToList());
    }

    /// <summary>
    /// Queues again the chapters SaveRemainingChapters kept in the database just opened.
    /// </summary>
    public void RestoreChapters()
    {
        // Ids are comma separated with empty parts dropped; ids no longer in the database are
        // skipped.
        foreach (string id in Global.db.GetSetting("dlqChapters", "").Split(Global.commaChar, StringSplitOptions.RemoveEmptyEntries))
            if (Global.db.GetChapter(id) is Database.Chapter chapter)
            {
                // Cleared because AddChapter refuses chapters already marked got.
                chapter.got = false;
                AddChapter(chapter);
            }
    }

    /// <summary>
    /// Starts the waiting chapters (rows that ended in an error are tried again); does nothing while running.
    /// </summary>
    public void Start()
    {
        if (_dgv.InvokeRequired)
        {
            _dgv.Invoke(new MethodInvoker(Start));
            return;
        }
        if (_running)
            return;
        _running = true;
        // Error rows go back to waiting with retries 0; only Tag changes, so the lazy Where over
        // Rows is not disturbed.
        foreach (DataGridViewRow row in _rows().Where(r => _entry(r).state == eState.error))
        {
            row.Tag = new Entry();
            _show(row);
        }
        Global.progressUpdate?.Invoke(eProgressType.queueStart, "Downloading", 0, 0);
        _next();
    }

    public void Stop()
    {
        // The site is cancelled and _job cleared, so any late callback of the stopped job fails
        // the job == _job test and is dropped.
        _mangadex.Cancel();
        if (_job != null)
        {
            // The interrupted row waits again and is picked up by the next Start.
            _entry(_job.row).state = eState.waiting;
            _show(_job.row);
        }
        _job = null;
        _running = false;
        Global.progressUpdate?.Invoke(eProgressType.queueDone, "Download stopped", 0, 0);
    }

    public bool IsRunning() => _running;

    public void ClearCompleted()
    {
        // ToList takes a snapshot first, because removing rows while enumerating Rows would change
        // the collection under the loop.
        foreach (DataGridViewRow row in _rows().Where(r => _entry(r).state is eState.done or eState.deleted or eState.noPages).ToList())
            _dgv.Rows.Remove(row);
    }

    public void ClearChapters(List<string> ids)
    {
        // The row of the running job is never removed here.
        foreach (DataGridViewRow row in _rows().Where(r => r != _job?.row && ids.Contains(_chapter(r).id)).ToList())
            _dgv.Rows.Remove(row);
    }

    public void UpdateSeries(Database.Series series)
    {
        // Rows keep their place; only values and colours change, and Ctrl-R re-sorts by the new
        // priority.
        foreach (DataGridViewRow row in _rows().Where(r => _series(r).id == series.id))
        {
            row.Cells["series"].Value = series;
            _show(row);
        }
        if (_job != null && _job.series.id == series.id)
        {
            _job.series = series;
            // Refreshes the job's name values so the coming save uses the new series data.
            MainForm.UpdateNameFormatValues(_job.values, series, _job.chapter, null);
        }
        if (_dgv.SelectedRows.Cast<DataGridViewRow>().Any(r => _series(r).id == series.id))
            SelectedRowUpdatedEvents?.Invoke(this, new SelectedRowUpdatedArgs());
    }

    public void UpdateGroup(Database.Group group)
    {
        // The group name is looked up by _show on each redraw, so redrawing is enough here.
        foreach (DataGridViewRow row in _rows().Where(r => _chapter(r).group == group.id))
            _show(row);
        if (_job != null && _job.chapter.group == group.id)
            MainForm.UpdateNameFormatValues(_job.values, _job.series, _job.chapter, group);
    }

    public void UpdateColors()
    {
        if (Global.theme == null)
            return;
        _dgv.BackgroundColor = Global.theme[eThemeItems.list].bg;
        _dgv.GridColor = Global.theme[eThemeItems.grid].fg;
        _dgv.DefaultCellStyle.SelectionForeColor = Global.theme[eThemeItems.inactSelect].fg;
        _dgv.DefaultCellStyle.SelectionBackColor = Global.theme[eThemeItems.inactSelect].bg;
        // Header cells only take the theme colours once visual styles are off for headers.
        _dgv.EnableHeadersVisualStyles = false;
        foreach (DataGridViewColumn col in _dgv.Columns)
        {
            col.HeaderCell.Style.ForeColor = Global.theme[eThemeItems.listHeader].fg;
            col.HeaderCell.Style.BackColor = Global.theme[eThemeItems.listHeader].bg;
        }
        foreach (DataGridViewRow row in _rows())
            _show(row);
    }

    /// <summary>
    /// Shows the busy state until the site's FavoritesDone (which starts the queue or resets the button).
    /// </summary>
    public void FindNewFavorites(bool getNew)
    {
        // From the UI thread, so the site's callbacks come back on it.
        Global.InvokeIfRequired(_dgv, () =>
        {
            // While a download runs, its progress text is left alone.
            if (!_running)
                Global.progressUpdate?.Invoke(eProgressType.queueStart, "Finding new chapters", 0, 0);
            _mangadex.GetNewFavorites(getNew);
        });
    }

    private void _show(DataGridViewRow row)
    {
        Entry entry = _entry(row);
        Database.Series series = _series(row);
        Database.Chapter chapter = _chapter(row);
        // A waiting row shows "Retry n" after failures and nothing before any.
        row.Cells["colDlStatus"].Value = entry.state switch
        {
            eState.downloading => "Downloading",
            eState.done => "Done",
            eState.error => "Error",
            eState.deleted => "Deleted",
            eState.noPages => "No pages",
            _ => entry.retries > 0 ? $"Retry {entry.retries}" : "",
        };
        // Ticked for rows that will still be tried or could be tried again.
        row.Cells["colDlGet"].Value = entry.state is eState.waiting or eState.downloading or eState.error;
        row.Cells["colDlPriority"].Value = series.priority.ToString();
        row.Cells["colDlSeries"].Value = series.showName;
        row.Cells["colDlVol"].Value = chapter.volume;
        row.Cells["colDlChap"].Value = chapter.chapter;
        row.Cells["colDlTitle"].Value = chapter.title;
        row.Cells["colDlLang"].Value = chapter.language;
        row.Cells["colDlGroup"].Value = Global.db?.GetGroup(chapter.group ?? "")?.name;
        if (Global.theme == null)
            return;
        // Colour precedence: done, then any failed state, then a retried row, then the series
        // priority band.
        eThemeItems item = entry.state switch
        {
            eState.done => eThemeItems.done,
            eState.error or eState.deleted or eState.noPages => eThemeItems.error,
            _ when entry.retries > 0 => eThemeItems.retry,
            _ => series.priority > 0 ? eThemeItems.hiPri : series.priority < 0 ? eThemeItems.loPri : eThemeItems.list,
        };
        row.DefaultCellStyle.ForeColor = Global.theme[item].fg;
        row.DefaultCellStyle.BackColor = Global.theme[item].bg;
    }

    // The next waiting chapter: highest priority, fewest retries, then queue order.
    private void _next()
    {
        // OrderBy is stable, so rows of equal priority and retries keep grid order. Example:
        // waiting rows A(pri 1, retries 1), B(pri 1, 0), C(pri 0, 0) give B first.
        DataGridViewRow? row = _rows().Where(r => _entry(r).state == eState.waiting)
            .OrderByDescending(r => _series(r).priority).ThenBy(r => _entry(r).retries).FirstOrDefault();
        // Also ends the run when _next is reached after Stop.
        if (row == null || !_running)
        {
            _job = null;
            _running = false;
            Global.progressUpdate?.Invoke(eProgressType.queueDone, "Download queue done", 0, 0);
            return;
        }

        // _job is set before the site is called, so the first callback already matches.
        var job = new Job { row = row, series = _series(row), chapter = _chapter(row) };
        _job = job;
        _entry(row).state = eState.downloading;
        _show(row);
        try
        {
            job.values = MainForm.GetNameFormatValues(job.series, job.chapter, Global.db?.GetGroup(job.chapter.group ?? ""));
            // Formats the save name once with the ignore set _save uses, only so a bad pattern
            // fails here before any page is downloaded.
            _ = _name(job, NameFormatter.notPageIgnore);
        }
        catch (NameFormatter.NameFormatterException ex)
        {
            Log.Append(RTLog.ELevel.ERROR, "{0}: bad save name: {1}", job.series.showName, ex.Message);
            // Each bad-named row is marked error and the next row is tried at once by recursion.
            _finish(job, eState.error);
            _next();
            return;
        }
        // The Job travels as userData and comes back in every callback.
        _mangadex.GetChapterPages(job.chapter, job.values, _chapterImage_cb, job);
    }

    private void _chapterImage_cb(SiteComplex.eChapterImageCbStatus status, int pageNo, int pageTotal, MemoryStream? stream,
        NameFormatter.ValuesDict format, object? userData)
    {
        // The site may call back on another thread; the grid is only touched after the hop onto
        // its thread.
        Global.InvokeIfRequired(_dgv, () => _chapterImage(status, pageNo, pageTotal, stream, userData as Job));
    }

    private void _chapterImage(SiteComplex.eChapterImageCbStatus status, int pageNo, int pageTotal, MemoryStream? stream, Job? job)
    {
        if (status == SiteComplex.eChapterImageCbStatus.OK)
        {
            // The values describe this page now.
            if (job == _job && job != null)
            {
                string name = _name(job, null);
                // Only the part after the last '\' becomes the page file name; the bytes are
                // copied out because the stream is returned next.
                job.pages[pageNo] = (name.Substring(name.LastIndexOf('\\') + 1), stream!.ToArray());
                job.row.Cells["colDlStatus"].Value = $"{pageNo}/{pageTotal}";
                Global.progressUpdate?.Invoke(eProgressType.progress, Global.progressFormatter?.Format(job.values, NameFormatter.notPageIgnore), pageNo, pageTotal);
            }
            // The stream is handed back for every OK callback, stale ones included.
            CurlHttpClient.ReturnBinaryStream(stream!);
            return;
        }
        // A final status from a stopped or replaced job neither finishes a row nor advances the
        // queue.
        if (job != _job || job == null)
            return;

        switch (status)
        {
            case SiteComplex.eChapterImageCbStatus.DONE:
                _done(job);
                break;
            case SiteComplex.eChapterImageCbStatus.DELETED:
                _finish(job, eState.deleted);
                break;
            case SiteComplex.eChapterImageCbStatus.NO_PAGES:
                _finish(job, eState.noPages);
                break;
            default:
                Entry entry = _entry(job.row);
                // With retryErrors on and retryTimes 3, failures one to three set retries to 1, 2,
                // 3 and wait again; the fourth finds retries == 3 and ends in error.
                bool again = Global.settings.retryErrors && entry.retries < Global.settings.retryTimes;
                if (again)
                    entry.retries++;
                Log.Append(RTLog.ELevel.WARNING, again ? "{0}: retry {1} of {2}" : "{0}: failed", job.series.showName + " " + job.chapter.chapter,
                    entry.retries, Global.settings.retryTimes);
                // A retried row sorts after its priority peers in _next because of ThenBy retries.
                _finish(job, again ? eState.waiting : eState.error);
                break;
        }
        // Reached after every final status, including a save failure inside _done, so the queue
        // always moves on.
        _next();
    }

    private void _finish(Job job, eState state)
    {
        // Clearing _job makes later callbacks of this job stale.
        _entry(job.row).state = state;
        _show(job.row);
        _job = null;
    }

    private void _done(Job job)
    {
        string path;
        // Any save exception marks the row error with no retry, and the chapter stays not got.
        try
        {
            path = _save(job);
        }
        catch (Exception ex)
        {
            Log.Append(RTLog.ELevel.ERROR, "{0}: can't save: {1}", job.series.showName, ex.Message);
            _finish(job, eState.error);
            return;
        }
        Log.Append(RTLog.ELevel.OK, "Saved {0}", path);
        job.chapter.got = true;
        Global.db?.SaveChapter(job.chapter);
        _finish(job, eState.done);
        DownloadedEvents?.Invoke(this, new ChapterDownloadedEventArgs { chapter = job.chapter });
        // The command runs only after a successful save, with the written path.
        if (Global.settings.execute)
            _execute(job, path);
    }

    /// <summary>
    /// The name from the series' own save name, else the H pattern for an H series when set, else the normal one,
    /// made safe; '\' separates folders.
    /// </summary>
    private static string _name(Job job, HashSet<NameFormatter.eVariable>? ignore)
    {
        // The series' own pattern wins, then the H pattern for an H series if one is set, then the
        // normal pattern.
        NameFormatter formatter = !string.IsNullOrWhiteSpace(job.series.saveName) ? new NameFormatter(job.series.saveName)
            : job.series.h && Global.hNameFormatter != null ? Global.hNameFormatter : Global.nameFormatter;
        return Global.FixFileDirName(Global.SanitizeFilename(formatter.Format(job.values, ignore)).Trim());
    }

    // Writes the pages (less the trailing colour pages when set) and returns the archive or folder written.
    private static string _save(Job job)
    {
        Settings s = Global.settings;
        // Removes trailing colour pages one at a time, at most skipLastColorPages, stopping at the
        // first non-colour last page and never removing the only page. With a limit of 2 and pages
        // 19, 20 in colour, both go; with only 20 in colour, just 20 goes.
        for (int i = 0; s.skipLastColor && i < s.skipLastColorPages && job.pages.Count > 1 && _isColour(job.pages.Values.Last().data); i++)
            job.pages.Remove(job.pages.Keys.Last());

        string dir = job.series.h && !string.IsNullOrWhiteSpace(s.saveHDir) ? s.saveHDir : s.saveDir;
        // '\' in the name becomes the platform separator, so the name can create subfolders under
        // dir.
        string path = Path.Combine(dir, _name(job, NameFormatter.notPageIgnore).Replace('\\', Path.DirectorySeparatorChar));
        // "directory" writes loose files; any other saveFormat value is appended to the path as
        // is.
        if (s.saveFormat == "directory")
        {
            Directory.CreateDirectory(path);
            foreach (var (name, data) in job.pages.Values)
                File.WriteAllBytes(Path.Combine(path, name), data);
            return path;
        }
        path += s.saveFormat;
        // Creates the archive's parent folders; File.Create then overwrites an existing file of
        // the same name.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create);
        foreach (var (name, data) in job.pages.Values)
        {
            using Stream entry = zip.CreateEntry(name, CompressionLevel.NoCompression).Open();
            entry.Write(data, 0, data.Length);
        }
        return path;
    }

    // Colour when over a tenth of a grid of sampled pixels have clearly different red, green and blue.
    private static bool _isColour(byte[] data)
    {
        try
        {
            using var bm = new Bitmap(new MemoryStream(data));
            int coloured = 0, samples = 0;
            // The step is a fortieth of each side, at least 1: a 1200-pixel side steps by 30 and
            // gives 40 samples, and sides under 40 pixels sample every pixel.
            for (int y = 0; y < bm.Height; y += Math.Max(1, bm.Height / 40))
                for (int x = 0; x < bm.Width; x += Math.Max(1, bm.Width / 40), samples++)
                {
                    Color c = bm.GetPixel(x, y);
                    // A pixel counts as coloured when its highest and lowest channels differ by
                    // more than 40; greys have equal channels.
                    if (Math.Max(c.R, Math.Max(c.G, c.B)) - Math.Min(c.R, Math.Min(c.G, c.B)) > 40)
                        coloured++;
                }
            // More than a tenth: with 1600 samples, 161 coloured pixels are needed.
            return coloured * 10 > samples;
        }
        catch (Exception)
        {
            return false;   // not an image
        }
    }

    // The command's first (quoted) token is the program, the rest its arguments.
    private static void _execute(Job job, string path)
    {
        // Adds the priority and the saved path as variables the execute pattern can use.
        job.values[NameFormatter.eVariable.priority] = job.series.priority.ToString();
        job.values[NameFormatter.eVariable.filename] = path;
        string cmd = Global.executeFormatter?.Format(job.values, NameFormatter.notPageIgnore)?.Trim() ?? "";
        // Example: "my prog" -a b gives end 8, program my prog and args -a b; prog x gives end 4,
        // program prog and args x. A quote with no closing quote makes the whole line the program.
        int end = cmd.StartsWith("\"") ? cmd.IndexOf('"', 1) : cmd.IndexOf(' ');
        if (end < 0)
            end = cmd.Length;
        string program = cmd.Substring(0, end).Trim('"'), args = end < cmd.Length ? cmd.Substring(end + 1).Trim() : "";
        try
        {
            // The process is started and its handle disposed at once; it is not waited for.
            Process.Start(new ProcessStartInfo(program, args) { UseShellExecute = false })?.Dispose();
        }
        catch (Exception ex)
        {
            Log.Append(RTLog.ELevel.ERROR, "Can't run {0}: {1}", program, ex.Message);
        }
    }

    // Queue keys (F1 help): +/- priority, Delete (Shift: and mark read), Ctrl-M view at the site, Ctrl-S go to the
    // chapter in Known Series, Ctrl-R re-sort.
    private void _dgv_KeyDown(object? sender, KeyEventArgs e)
    {
        // Selected rows are put in grid order, so Ctrl-S and Ctrl-M follow the grid rather than
        // the selection order.
        List<DataGridViewRow> rows = _dgv.SelectedRows.Cast<DataGridViewRow>().OrderBy(r => r.Index).ToList();
        int delta = MainForm.PriorityKeyDelta(e);
        if (delta != 0)
        {
            // Each series is changed once even when several of its chapters are selected.
            foreach (Database.Series series in rows.Select(_series).GroupBy(s => s.id).Select(g => g.First()))
                _form.SetSeriesPriority(series, series.priority + delta);
        }
        else if (e.KeyCode == Keys.Delete && !e.Control && !e.Alt)
        {
            // The running job's row is never deleted.
            foreach (DataGridViewRow row in rows.Where(r => r != _job?.row))
            {
                // Shift marks the chapter got, saves it and raises DownloadedEvents as if it had
                // been downloaded.
                if (e.Shift)
                {
                    Database.Chapter chapter = _chapter(row);
                    chapter.got = true;
                    Global.db?.SaveChapter(chapter);
                    DownloadedEvents?.Invoke(this, new ChapterDownloadedEventArgs { chapter = chapter });
                }
                _dgv.Rows.Remove(row);
            }
        }
        else if (e.Control && e.KeyCode == Keys.M)
            MainForm.OpenInBrowser("Chapters", rows.Select(r => _mangadex.GetChapterViewUrl(_chapter(r))).ToList());
        else if (e.Control && e.KeyCode == Keys.S && rows.Count > 0)
        {
            // Switches the main tree to the series node before selecting the series and chapter.
            if (_form.Controls.Find("tvMain", true).FirstOrDefault() is TreeView tree)
                tree.SelectedNode = tree.Nodes["nodeSeries"];
            _form.SelectSeriesAndChapter(_series(rows[0]), _chapter(rows[0]));
        }
        else if (e.Control && e.KeyCode == Keys.R)
        {
            // Stable sort by priority alone, so rows of equal priority keep their order.
            DataGridViewRow[] sorted = _rows().OrderByDescending(r => _series(r).priority).ToArray();
            _dgv.Rows.Clear();
            _dgv.Rows.AddRange(sorted);
        }
        else
            return;
        // Only handled keys reach here; other keys returned above and pass on to the grid.
        e.Handled = e.SuppressKeyPress = true;
    }
}
