/*
 * Fetches a chapter's page list in two queued HTTP steps. GetChapterPages queues a metadata
 * request, and _GetChapterPageUrls_cb parses that reply into a fresh Chapter. _getChapterPages
 * then queues the image-server request, which _GetChapterServer_cb handles. One
 * GetChapterPagesState object travels as userData on both requests, carrying the chapter, its
 * group, the format values and the caller's callback, so failures are reported to that callback
 * with a status and an empty stream. The shared _cancel flag is checked before queuing and at
 * several points before the callback is invoked.
 */
#nullable disable
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using PoliteMangadexDL.Forms;
using System;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Web;
using static PoliteMangadexDL.Database;
using static PoliteMangadexDL.HttpQueue;
using static PoliteMangadexDL.NameFormatter;
using static PoliteMangadexDL.RTLog;
using static PoliteMangadexDL.SiteComplex;
using static PoliteMangadexDL.Forms.MainForm;
using PathString = System.String;

namespace PoliteMangadexDL
{
    public partial class MangaDexComplex : SiteComplex
    {
        /// <summary>
        /// Queues the chapter metadata request. Results arrive only through cb, via
        /// _GetChapterPageUrls_cb, then _GetChapterServer_cb once the image server responds.
        /// </summary>
        override public void GetChapterPages(Chapter chapter, NameFormatter.ValuesDict format, SiteComplex.GetChapterImage_cb cb, object userData)
        {
            // Reset first so that a cancel left over from an earlier download cannot suppress this
            // one.
            _cancel = false;
            var state = new GetChapterPagesState
            {
                chapter = chapter,
                group = (chapter.group != null) ? Global.db?.GetGroup(chapter.group) : null,
                userCb = cb,
                userData = userData,
                format = format
            };
            GetUnknowns();
            var r = new GetRequest()
            {
                type = eType.get,
                url = GetChapterDownloadUrl(chapter),
                priority = 0,
                maximum = 10,
                value = 0,
                progressText = Global.progressFormatter?.Format(format, NameFormatter.notPageIgnore) ?? "???",
                callback = this._GetChapterPageUrls_cb,
                userData = state
            };

            // If a cancel has arrived by this point, nothing is queued and the caller's callback
            // is never invoked.
            if (!_cancel)
            {
                _httpQueue.NewRequest(r);
            }
        }


        private void _GetChapterPageUrls_cb(Progress progress)
        {
            if (_cancel) { return; }

            // The cast assumes the queue hands back a GetResult; any other Progress subtype would
            // throw here.
            GetResult result = (GetResult)progress;
            GetRequest r = result.request as GetRequest ?? throw new Exception("GetChapterPageUrls_cb: null request");
            GetChapterPagesState state = r.userData as GetChapterPagesState ?? throw new Exception("GetChapterPageUrls_cb: null state");
            dynamic jsonResp;


            // Not Found and Gone are tested before the general success flag, so a removed chapter
            // is reported as DELETED rather than as a retryable failure.
            if (result.rspCode is HttpStatusCode.NotFound or HttpStatusCode.Gone)
            {
                Log.Append(ELevel.ERROR, "Chapter {0}: has been deleted.", r.progressText);
                if (!_cancel) { state.userCb?.Invoke(eChapterImageCbStatus.DELETED, 0, 0, dummyMemoryStream, state.format, state.userData); }
                return;
            }
            if (!result.success)
            {
                if (!_cancel) {
                    Log.Append(ELevel.ERROR, "{0}: Error getting chapter page list: {1}", r.progressText, result.errMsg);
                    state.userCb?.Invoke(eChapterImageCbStatus.RETRY, 0, 0, dummyMemoryStream, state.format, state.userData);
                }
                return;
            }
            try {
                // Unparseable JSON is treated as transient and reported as RETRY.
                jsonResp = JsonConvert.DeserializeObject(result.page, jsonSettings);
            } catch (Exception)
            {
                Log.Append(ELevel.ERROR, "Couldn't parse result for " + r.progressText);
                state.userCb?.Invoke(eChapterImageCbStatus.RETRY, 0, 0, dummyMemoryStream, state.format, state.userData);
                return;
            }

            // Parsing here neither marks the chapter favorite nor uses the isNew flag.
            var parsedChapter = _parseJsonChapterEntry(jsonResp, markFavorite: false, isNew: out bool _);

            // A reply that yields no chapter counts as an empty chapter against its group before
            // NO_PAGES is reported.
            if (parsedChapter == null)
            {
                Log.Append(ELevel.ERROR, "No chapter data for " + r.progressText + ", marking empty");
                if (Global.db != null)
                {
                    if (state.chapter?.group != null)
                    {
                        Group grp = Global.db.GetGroup(state.chapter.group);
                        if (grp != null)
                        {
                            FakeGroupIncrement(grp);
                        }
                    }
                }
                state.userCb?.Invoke(eChapterImageCbStatus.NO_PAGES, 0, 0, dummyMemoryStream, state.format, state.userData);
                return;
            }
            // The parsed chapter replaces the caller's copy, so the server request below is built
            // from fresh metadata.
            state.chapter = parsedChapter;

            GetUnknowns();

            _getChapterPages(state, r.progressText);
        }

        /// <summary>
        /// Counts empty chapters per group. The first one takes fakeCnt from 0 to 1 and only saves
        /// the group. A second one makes the count 2, which flags the group as fake and ignored and
        /// raises an update event. The group is saved on every call.
        /// </summary>
        private void FakeGroupIncrement(Group group)
        {
            if (group == null) { return; }
            group.fakeCnt++;
            if (group.fakeCnt > 1)
            {
                Log.Append(ELevel.WARNING, "Two Fake chapters for group '" + group.name + "', marking Fake and Ignoring");
                group.fake = true;
                group.ignore = true;
                SendGroupUpdateEvent(this, new GroupUpdateEventArgs(group));
            }
            Global.db?.SaveGroup(group);
        }

        private void _getChapterPages(GetChapterPagesState state, string progressText)
        {
            bool success = true;
            // A null chapter also lands here, because IsNullOrWhiteSpace treats null as blank; the
            // caller gets RETRY with progress 0 of 10.
            if (string.IsNullOrWhiteSpace(state.chapter?.id))
            {
                Log.Append(ELevel.ERROR, "No Chapter ID: {0}", progressText);
                success = false;
            }
            if (!success)
            {
                Global.progressUpdate?.Invoke(eProgressType.error, progressText, 0, 0);
                state.userCb?.Invoke(eChapterImageCbStatus.RETRY, 0, 10, dummyMemoryStream, state.format, state.userData);
                return;
            }

            if (state.chapter != null)
            {
                // The progress text falls back to "???" only when format is null; a missing
                // formatter leaves it null.
                var chapterServerReq = new GetRequest()
                {
                    type = eType.get,
                    url = GetChapterServerUrl(state.chapter) ,
                    priority = 0,
                    maximum = 10,
                    value = 0,
                    progressText = (state.format == null) ? "???" : Global.progressFormatter?.Format(state.format, NameFormatter.notPageIgnore),
                    callback = this._GetChapterServer_cb,
                    userData = state
                };
                if (!_cancel)
                {
                    _httpQueue.NewRequest(chapterServerReq);
                }
            }
        }

        /// <summary>
        /// For example, hash "h1" and page "p1" give {baseUrl}/data/h1/p1, while a blank hash gives
        /// {baseUrl}/data/p1.
        /// </summary>
        private string GetPageImageUrl(string baseUrl, string hash, string pageId)
        {
            return string.IsNullOrWhiteSpace(hash)
                ? $"{baseUrl}/data/{pageId}"
                : $"{baseUrl}/data/{hash}/{pageId}";
        }
        
        /// <summary>
        /// Returns on the first element without walking the rest; an empty container yields false.
        /// </summary>
        private static bool GetJsonContainerHasItems(dynamic json)
        {
            foreach (var _ in json)
            {
                return true;
            }
            return false;
        }
    }
}
