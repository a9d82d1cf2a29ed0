/*
 * Holds the state objects that travel as userData on queued HTTP requests, plus a handler that
 * pages through every favorite series to find authors and artists no favorite refers to. Each JSON
 * page is parsed into series, which are flagged favorite and announced when changed, and their
 * author and artist ids are added to a shared set. The same request object is re-queued for the
 * next page until an empty page arrives. Then GetUnknowns runs, database authors missing from the
 * set are gathered, and that set goes to the state's callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using HtmlAgilityPack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PoliteMangadexDL.Forms;

namespace PoliteMangadexDL
{
    public partial class MangaDexComplex : SiteComplex
    {
        private class FavesState
        {
            public int pageNo;
            public DateTime oldestChapTime;
            public DateTime newestChapTime;
            public bool dlNew;
        }

        private class GetChapterPagesState
        {
            public Database.Chapter? chapter;
            public Database.Group? group;
            public NameFormatter.ValuesDict? format;
            public string[]? urls;
            public int urlIdx;
            public GetChapterImage_cb? userCb;
            public object? userData;
        }

        public class SeriesGetInfoState
        {
            public List<Database.Series>? series;
            public bool markFavorite;
            public SiteComplex.SeriesInfo_cb? infoCb;
        }

        public class SeriesGetChaptersState
        {
            public int pageNo;
            public Database.Series? series;
            public bool dlNew;
            public NewChapter_cb? cb;
            public object? userData;
        }

        public class FavoriteSeriesState
        {
            public int pageNo;
            public object? userData;
            public int totalSeries;
            public FavoriteSeries_cb? cb;
        }

        /// <summary>
        /// One instance is shared by every page request of a single scan, so seenAuthors and
        /// totalSeries accumulate across pages, and pageNo tracks the page that the request
        /// currently points at.
        /// </summary>
        public class AbandonedAuthorsState
        {
            public int pageNo;
            public object? userData;
            public HashSet<string>? seenAuthors;
            public int totalSeries;
            public AbandonedAuthors_cb? cb;
        }

        /// <summary>
        /// Queue callback for one page of favorites; it either re-queues the same request for the
        /// next page or, on an empty page, finishes the scan.
        /// </summary>
        private void _CheckAbandonedAuthors(HttpQueue.Progress progress)
        {
            if (_cancel)
                return;

            HttpQueue.GetResult? result = progress as HttpQueue.GetResult;
            if (result == null)
                throw new Exception("CheckAbandonedAuthors: null result");

            HttpQueue.GetRequest? request = result.request as HttpQueue.GetRequest;
            if (request == null)
                throw new Exception("CheckAbandonedAuthors: null request");

            AbandonedAuthorsState? state = request.userData as AbandonedAuthorsState;
            if (state == null)
                throw new Exception("CheckAbandonedAuthors: null state");

            // A failed fetch ends the chain quietly: no further page is queued and the callback is
            // never invoked.
            if (result.success == false)
                return;

            dynamic? json;
            try
            {
                json = JsonConvert.DeserializeObject(result.page, jsonSettings);
            }
            catch (Exception)
            {
                if (!_cancel)
                    Log.Append(RTLog.ELevel.ERROR, "Can't find favorites data - MD overloaded?");
                return;
            }
            if (json == null)
            {
                Log.Append(RTLog.ELevel.ERROR, "No JSON for {0}: {1}", request.progressText, result.page);
                return;
            }
            if (json.data == null)
            {
                Log.Append(RTLog.ELevel.ERROR, "No JSON.data for {0}: {1}", request.progressText, result.page);
                return;
            }
            int cnt = 0;

            foreach (var j in json.data)
            {
                if (_cancel)
                    return;
                // The changed flag from the parser decides whether listeners get a series update
                // event.
                Database.Series? series = _parseJsonSeries(j, true, out bool changed);
                if (series != null)
                {
                    series.favorite = true;
                    if (changed)
                        SendSeriesUpdateEvent(this, new SeriesUpdateEventArgs(series));

                    // Authors and artists go into one set because the orphan check below compares
                    // them against a single author list.
                    foreach (string author in series.authors)
                        state.seenAuthors?.Add(author);
                    foreach (string artist in series.artists)
                        state.seenAuthors?.Add(artist);
                    cnt++;
                }
            }

            // Logs the count for this page, for example 20, next to the running total across all
            // pages so far.
            state.totalSeries += cnt;
            Log.Append(RTLog.ELevel.NORMAL, $"Got Favorite series info for {cnt} series ({state.totalSeries} Favorites)");

            // An empty data array is the end marker; any non-empty page, even a short one,
            // triggers another request.
            if (json.data.Count > 0)
            {
                state.pageNo++;
                request.url = GetAllFavoriteSeriesUrl(state.pageNo);
                request.value = state.pageNo;
                // The bar's maximum stays 10 up to page 9; from page 10 on it sits 10 above the
                // current page (page 12 gives 22), so the bar never appears complete while pages
                // keep coming.
                request.maximum = state.pageNo > 9 ? state.pageNo + 10 : 10;
                Global.progressUpdate?.Invoke(MainForm.eProgressType.progress, request.progressText, request.value, request.maximum);
                if (!_cancel)
                    _httpQueue.NewRequest(request);
            }
            else
            {
                Global.progressUpdate?.Invoke(MainForm.eProgressType.done, request.progressText + ": Done", 0, 0);
                Log.Append(RTLog.ELevel.NORMAL, "Checked all series.  Now getting all new info and deleting orphan authors/artists.");
                Log.Append(RTLog.ELevel.NORMAL, "This may take a while!");

                GetUnknowns();

                HashSet<Database.Author> deletedAuthors = new HashSet<Database.Author>();
                // If seenAuthors is null, the predicate is false for every author, so nothing is
                // gathered.
                foreach (Database.Author a in Global.db?.GetAllAuthors().Where(a => state.seenAuthors != null && !state.seenAuthors.Contains(a.id)))
                {
                    deletedAuthors.Add(a);
                }
                if (deletedAuthors.Count > 0)
                    Log.Append(RTLog.ELevel.NORMAL, $"  Deleting {deletedAuthors.Count} extra orphan entries");

                // The orphans are only collected here; what happens to them is up to the callback.
                state.cb?.Invoke(deletedAuthors);
                Log.Append(RTLog.ELevel.OK, "All done checking authors/artists!");
            }
        }

        /// <summary>
        /// Captures the text between the scheme and the next slash of an http or https URL, the
        /// shortest match being taken.
        /// </summary>
        [GeneratedRegex("https?://(.*?)/", RegexOptions.Compiled)]
        private static partial Regex ServerHostRegex();
    }
}
