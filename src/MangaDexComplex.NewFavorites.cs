/*
 * Processes each page of the favorites chapter feed from the HTTP queue and raises a chapter
 * update event for each parsed entry. One request carries a shared FavesState in its userData and
 * is re-queued for the next page until a stop condition holds. On stopping, the saved last time
 * moves up to the newest chapter time seen on any page, settings are saved and the done event is
 * raised.
 */
using System;
using System.IO.Compression;
using System.Web;
using HtmlAgilityPack;
using Newtonsoft.Json;
using PoliteMangadexDL.Forms;
using Microsoft.Data.Sqlite;

namespace PoliteMangadexDL
{
    public partial class MangaDexComplex : SiteComplex
    {
        private void _GetNewFavorites_cb(HttpQueue.Progress progress)
        {
            // A cancelled run drops the page without reporting or re-queueing.
            if (_cancel) return;

            var result = (HttpQueue.GetResult)progress;
            var req = result.request as HttpQueue.GetRequest;
            var state = (FavesState)req.userData;

            if (!result.success)
            {
                Global.progressUpdate?.Invoke(MainForm.eProgressType.error, req.progressText, 0, 0);
                return;
            }

            dynamic data;
            try
            {
                data = JsonConvert.DeserializeObject(result.page, jsonSettings);
                // Null or missing data is handled like a parse failure, which ends the run without
                // the done event.
                if (data == null || data.data == null)
                    throw new Exception();
            }
            catch (Exception)
            {
                Log.Append(RTLog.ELevel.ERROR, "No favorite chapters found - MD overloaded?");
                return;
            }

            // Starts at the earliest time so any real chapter time replaces it; it is only stored
            // when at least one chapter parsed.
            var chapTime = DateTime.MinValue;

            bool anyParsed = false;
            foreach (var entry in data.data)
            {
                bool dbIsNew;
                var chap = _parseJsonChapterEntry(entry, true, out dbIsNew);
                if (chap != null)
                {
                    anyParsed = true;
                    // Flags the chapter for download only when new downloads were requested and
                    // the database entry is new.
                    SendChapterUpdateEvent(this, new ChapterUpdateEventArgs(chap, state.dlNew && dbIsNew));
                    if (chap.time < state.oldestChapTime)
                        state.oldestChapTime = chap.time;
                    if (chap.time > chapTime)
                        chapTime = chap.time;
                }
            }

            if (anyParsed && (chapTime > state.newestChapTime))
                state.newestChapTime = chapTime;

            bool exitnow = false;

            // Stops when the page's newest chapter predates the saved last time (for example, 9:30
            // against 10:00), when the page is empty, or when the page count passes apiLimit;
            // pageNo only advances if the first two tests fail.
            if ((anyParsed && (chapTime < Global.settings.lastTime)) ||
                (data.data.Count == 0) || (++state.pageNo > apiLimit))
                exitnow = true;

            GetUnknowns();

            if (exitnow)
            {
                // Remember last bookmarked chapter
                if (Global.settings != null)
                    if (state.newestChapTime > Global.settings.lastTime)
                        Global.settings.lastTime = state.newestChapTime;

                if (Global.db != null) Global.settings?.Save(Global.db);
                Global.progressUpdate?.Invoke(MainForm.eProgressType.done, req.progressText + ": Done", 0, 0);
                SendFavoritesDoneEvent(this, new FavoritesDoneEventArgs());
                return;
            }

            req.url = GetNewFavoriteChaptersUrl(state.pageNo);
            req.value = state.pageNo;
            // The maximum stays 10 up to page 10, then stays 10 ahead of the page number (page 12
            // gives 22).
            req.maximum = state.pageNo > 10 ? state.pageNo + 10 : 10;

            Global.progressUpdate?.Invoke(MainForm.eProgressType.progress, req.progressText, req.value, req.maximum);
            if(!_cancel)
                _httpQueue.NewRequest(req);
        }
    }
}
