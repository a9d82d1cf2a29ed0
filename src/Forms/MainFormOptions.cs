/*
 * Copies the stored settings into the options page and keeps the language settings in step with
 * the language grid. In the grid, languages from titleLanguages come first in their stored order
 * with Title checked, followed by the rest sorted by full name. Any checkbox change or row move
 * rebuilds both language lists from the grid, top to bottom. The save-name and execute patterns
 * are parsed into the global formatters, and parse errors are shown in a label. _scheduleNextFind
 * and CheckForNextFind arm, re-arm or fire a one-shot timer for the next scheduled find.
 */
using System.Globalization;

namespace PoliteMangadexDL.Forms;
public partial class MainForm
{
    public DgvMoveRows? LangMover { get; private set; } = null;

    private void InitOptions ()
    {
        // The help lines are joined with CRLF, the line break a Windows text box shows.
        tbNameHelp.Text = string.Join ("\r\n", NameFormatter.NameHelp);

        // Languages
        dgvLanguages.Rows.Clear ();
        // A copy is sorted by full name using ordinal comparison, so capitals sort before
        // lower-case letters.
        var langs = Database.Languages.ToList ();
        langs.Sort ((l1, l2) => {
            return string.Compare (l1.full, l2.full, StringComparison.Ordinal);
        });
        // Grid updates are paused while rows are added, and the saved auto-size modes are restored
        // afterwards.
        var oldAutoSizeModes = Global.PauseDgvUpdates (dgvLanguages);
        // The handlers are detached while rows are filled so setting cell values does not rewrite
        // the settings lists mid-build. Removing them first also avoids double subscriptions if
        // this method runs again.
        dgvLanguages.CellValueChanged -= DgvLanguages_CellValueChanged;
        dgvLanguages.CurrentCellDirtyStateChanged -= DgvLanguages_CurrentCellDirtyStateChanged;
        if (Global.settings?.titleLanguages != null) {
            foreach (var abbrev in Global.settings.titleLanguages) {
                // Title languages keep their stored order; Get is checked only if the abbreviation
                // is also in getLanguages.
                int n = dgvLanguages.Rows.Add ();
                dgvLanguages [colLangGet.Index, n].Value = Global.settings.getLanguages.Contains (abbrev);
                dgvLanguages [colLangTitle.Index, n].Value = true;
                dgvLanguages [colLangAbbrev.Index, n].Value = abbrev;
                dgvLanguages [colLangFull.Index, n].Value = Database.LanguageAbbrevMap [abbrev].full;
            }
        }
        foreach (var lang in langs) {
            // The "!= true" test is also true when settings or the list is null, and in that case
            // every language gets a row with Title unchecked.
            if (Global.settings?.titleLanguages?.Contains (lang.abbrev) != true) {
                int n = dgvLanguages.Rows.Add ();
                dgvLanguages [colLangGet.Index, n].Value = Global.settings?.getLanguages?.Contains (lang.abbrev) == true;
                dgvLanguages [colLangTitle.Index, n].Value = false;
                dgvLanguages [colLangAbbrev.Index, n].Value = lang.abbrev;
                dgvLanguages [colLangFull.Index, n].Value = lang.full;
            }
        }
        Global.ResumeDgvUpdates (dgvLanguages, oldAutoSizeModes);
        // Row moves call back into the same rebuild as checkbox changes, so the new row order
        // becomes the title language order.
        LangMover = new DgvMoveRows (dgvLanguages, _langRowsMovedcb);
        dgvLanguages.CellValueChanged += DgvLanguages_CellValueChanged;
        dgvLanguages.CurrentCellDirtyStateChanged += DgvLanguages_CurrentCellDirtyStateChanged;

        // User
        tbUsername.Text = Global.settings.username;
        tbPassword.Text = Global.settings.password;
        tbApiKeyName.Text = Global.settings.apiKeyName;
        tbApiSecret.Text = Global.settings.apiSecret;

        // Save Location
        tbDirectory.Text = Global.settings.saveDir;
        tbHDirectory.Text = Global.settings.saveHDir;
        tbName.Text = Global.settings.saveName;
        tbHName.Text = Global.settings.hSaveName;
        cbFormat.Text = Global.settings.saveFormat;
        cbNoTilde.Checked = Global.settings.noTilde;
        cbChapInitialPad.Checked = Global.settings.chapInitialPad;

        // The invariant culture keeps the shown time format independent of the user's locale.
        lblLastCheckTime.Text = Global.settings.lastTime.ToString (CultureInfo.InvariantCulture);
        // The enum value is used as the combo index, so the combo items must follow the enum
        // order.
        cbStartup.SelectedIndex = (int) Global.settings.start;
        cbSchedule.Checked = Global.settings.doSchedule;
        // Values below 1 show as 1; for example, a stored scheduleHours of 0 appears as 1.
        udScheduleHours.Value = Math.Max (Global.settings.scheduleHours, 1);
        udDelayMin.Value = Math.Max (Global.settings.delayMin, 1);
        udDelayMax.Value = Math.Max (Global.settings.delayMax, 1);
        cbPmdUpdate.Checked = Global.settings.pmdUpdate;
        cbGetOldChapters.Checked = Global.settings.getOldChapters;
        cbRetryErrors.Checked = Global.settings.retryErrors;
        udRetryTimes.Value = Math.Min (Global.settings.retryTimes, 100);
        udNewPri.Value = Global.settings.newPri;
        udNewPriH.Value = Global.settings.newPriH;

        cbJiggleWindow1.Checked = Global.settings.winJiggle1;
        cbJiggleWindow2.Checked = Global.settings.winJiggle2;
        // The value is clamped to the control's own range, since a NumericUpDown throws on values
        // outside it; with a range of 1 to 60, a stored 500 shows as 60.
        udJiggleMin.Value = Math.Max (Math.Min ((decimal) Global.settings.winJiggleMin, udJiggleMin.Maximum), udJiggleMin.Minimum);
        udJiggleMax.Value = Math.Max (Math.Min ((decimal) Global.settings.winJiggleMax, udJiggleMax.Maximum), udJiggleMax.Minimum);

        cbShowCovers.Checked = Global.settings.showCovers;
        cbShowCoversH.Checked = Global.settings.showCoversH;
        cbShowCoversOneshot.Checked = Global.settings.showCoversOneshot;
        cbLimitCovers.Checked = Global.settings.limitCovers;
        // Cover size limits below 50 show as 50.
        udLimitCoverSize.Value = Math.Max (Global.settings.limitCoversSize, 50);

        cbExecute.Checked = Global.settings.execute;
        cbRenameFolder.Checked = Global.settings.renameFolder;
        cbNoNameChanges.Checked = Global.settings.noNameChanges;
        tbExecute.Text = Global.settings.executeCmd;
        cbSkipGifs.Checked = Global.settings.skipGifs;
        cbSkipLastColor.Checked = Global.settings.skipLastColor;
        cbDontAddToQueue.Checked = Global.settings.dontAddToQueue;
        cbCheckSeries.Checked = Global.settings.checkSeries;

        udSkipLastColor.Value = Global.settings.skipLastColorPages;
        // The setting has the form "count,unit", with unit d, w or m mapped to list indices 0, 1
        // and 2. For example, "3,w" gives 3 and index 1, "x,w" keeps count 1 with index 1, and any
        // other part count keeps the defaults.
        var whenParts = Global.settings.checkSeriesWhen?.Split (Global.commaChar);
        udCheckSeries.Value = decimal.One;
        listCheckSeries.SelectedIndex = 0;
        if (whenParts != null && whenParts.Length == 2) {
            if (uint.TryParse (whenParts [0], out uint count))
                udCheckSeries.Value = count;
            listCheckSeries.SelectedIndex = whenParts [1] switch {
                "d" => 0,
                "w" => 1,
                "m" => 2,
                _ => listCheckSeries.SelectedIndex
            };
        }

        // Init with minimum fake contents so that hovering over tbFormat doesn't bomb
        Global.executeFormatter = new NameFormatter ();
        // Errors are ignored here; a pattern that fails to parse fails again below, where its
        // message is shown.
        try {
            if (Global.settings.executeCmd != null)
                Global.executeFormatter.Parse (Global.settings.executeCmd);
        } catch (NameFormatter.NameFormatterException) { }

        // The patterns are parsed in order, and the first exception stops the rest; a later
        // formatter, such as the H one, keeps its previous value.
        try {
            Global.nameFormatter = new NameFormatter ();
            if (Global.settings.saveName != null) {
                Global.nameFormatter.Parse (Global.settings.saveName);
            }

            if (Global.settings.executeCmd != null) {
                Global.executeFormatter.Parse (Global.settings.executeCmd);
            }

            // An empty H save name leaves no separate H formatter.
            if (string.IsNullOrEmpty (Global.settings.hSaveName)) {
                Global.hNameFormatter = null;
            } else {
                Global.hNameFormatter = new NameFormatter ();
                Global.hNameFormatter.Parse (Global.settings.hSaveName);
            }
            // A clean parse of all patterns clears any earlier error message.
            lblNameErr.Text = "";
        } catch (NameFormatter.NameFormatterException e) {
            lblNameErr.Text = e.Message;
        }
    }

    private void DgvLanguages_CurrentCellDirtyStateChanged (object? sender, EventArgs e)
    {
        // We want to react to check changes on check boxes, that's all
        if (dgvLanguages.CurrentCellAddress.X == colLangGet.Index ||
            dgvLanguages.CurrentCellAddress.X == colLangTitle.Index) {
            if (dgvLanguages.IsCurrentCellDirty) {
                dgvLanguages.CommitEdit (DataGridViewDataErrorContexts.Commit);
            }
        }
    }

    private void _langsChangedCommon ()
    {
        // Both lists are rebuilt from scratch on each change, so unchecking a row removes that
        // language.
        List<string> getLangs = [];
        List<string> titleLangs = [];
        foreach (DataGridViewRow row in dgvLanguages.Rows) {
            if ((bool) row.Cells [colLangGet.Index].Value)
                getLangs.Add ((string) row.Cells [colLangAbbrev.Index].Value);
            if ((bool) row.Cells [colLangTitle.Index].Value)
                titleLangs.Add ((string) row.Cells [colLangAbbrev.Index].Value);
        }
        // With no settings loaded the lists are built but not stored.
        Global.settings?.titleLanguages = titleLangs;
        Global.settings?.getLanguages = getLangs;
    }

    private void _langRowsMovedcb (DataGridViewRow [] rows) => _langsChangedCommon ();
    private void DgvLanguages_CellValueChanged (object? sender, DataGridViewCellEventArgs e) => _langsChangedCommon ();

    private void btnSetLastTime_Click (object? sender, EventArgs e)
    {
        // The last check time becomes now minus the chosen number of days; for example, 7 sets it
        // to one week ago.
        Global.settings?.lastTime = DateTime.Now - TimeSpan.FromDays ((double) udDaysAgo.Value);
        lblLastCheckTime.Text = Global.settings?.lastTime.ToString (CultureInfo.InvariantCulture);
    }

    private void _scheduleNextFind ()
    {
        // Also inits lblSchedule for first use
        if (_scheduleTimer == null)
            _scheduleTimer = new System.Threading.Timer (_scheduleCb);
        // The label and progress bar are updated through the UI thread, since this may be called
        // from the timer's thread.
        Global.InvokeIfRequired (lblSchedule, delegate {
            // With scheduling off, the label is cleared and the timer is not re-armed.
            if (Global.settings != null && !Global.settings.doSchedule) {
                lblSchedule.Text = "";
                return;
            }
            if (Global.settings != null) {
                // For example, a 2-hour schedule gives 120 minutes and a due time of 7,200,000 ms.
                int mins = Global.settings.scheduleHours * 60;
                _nextFindTime = DateTime.Now + TimeSpan.FromMinutes (mins);
                lblSchedule.Text = "(" + _nextFindTime.ToShortTimeString () + ")";

                // A full bar carrying the next check time replaces the progress numbers while
                // waiting.
                pbProgress.CustomText = $"Next check at {_nextFindTime.ToShortTimeString ()}";
                pbProgress.Maximum = 100;
                pbProgress.Value = 100;
                pbProgress.ShowNumbers = false;

                // An infinite period makes the timer one-shot, so each find has to schedule the
                // next one.
                _scheduleTimer.Change (dueTime: 1000 * 60 * mins, Timeout.Infinite);
            }
        });
    }

    private void CheckForNextFind (bool isWakeup = false)
    {
        // Scheduled finds will have been paused for the sleep/hibernate, resume them
        if (_nextFindTime == Global.NoTime)
            return;

        if (DateTime.Now > _nextFindTime) {
            // Too late, we basically missed our find appointment
            if (isWakeup) {
                // Can be a bit chatty/noisy when your computer hibernates every hour, or when you're just awake 1 minute
                Log.Append (RTLog.ELevel.WARNING, "Waking up from Sleep/Hibernate, waiting 30 seconds for things to settle");
                // After a wake the find is pushed back 30 seconds instead of running at once, and
                // the timer is armed for about 30,000 ms.
                _nextFindTime = DateTime.Now + TimeSpan.FromSeconds (30);
                var dt = _nextFindTime - DateTime.Now;
                _scheduleTimer?.Change ((int) dt.TotalMilliseconds, Timeout.Infinite);
            } else {
                // The timer is stopped first so it cannot fire at the same time as the direct
                // callback below, which runs on the caller's thread.
                _scheduleTimer?.Change (Timeout.Infinite, Timeout.Infinite);
                _scheduleCb (null);
            }
        } else {
            // Not yet time for our next find, set up the time
            var dt = _nextFindTime - DateTime.Now;
            // The timer is re-armed for the remaining time; a find due in 90 seconds gives 90,000
            // ms.
            _scheduleTimer?.Change ((int) dt.TotalMilliseconds, Timeout.Infinite);
        }
    }
}
