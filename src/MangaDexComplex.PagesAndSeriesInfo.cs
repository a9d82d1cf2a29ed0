/*
 * Downloads a chapter's pages one at a time by re-queuing a single request object, with a fallback
 * that rewrites page URLs to the UploadsUrl host when a page server fails. It also queues one
 * request for info on a list of series and picks a display title from a language-keyed JSON
 * object. _GetChapterPage_cb is the callback for each page result: it reports the page, then
 * either sends the next URL in the state or finishes the chapter. A failing server is recorded in
 * the shared _badServers map with a timestamp and stays banned for six hours, and the _cancel flag
 * stops the chain at any callback.
 */
using Newtonsoft.Json;
using PoliteMangadexDL.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using static PoliteMangadexDL.SiteComplex;
namespace PoliteMangadexDL
{
    public partial class MangaDexComplex : SiteComplex
    {
        /// <summary>
        /// Only the server of the first URL decides whether a rewrite happens, but every URL in the
        /// list is then rewritten, including any from other servers.
        /// </summary>
        void _fixBadPageUrlServers(GetChapterPagesState state)
        {
            //{ "url": "https://s52.mangadex.org/data/f88258576e19a13c38106bfdc0e341bb/x1.jpg"},
            //{ "url": "https://s52.mangadex.org/data/f88258576e19a13c38106bfdc0e341bb/x2.jpg"},
            //{ "url": "https://s50.mangadex.org/data/f88258576e19a13c38106bfdc0e341bb/x3.jpg"},
            //{ "url": "https://s50.mangadex.org/data/f88258576e19a13c38106bfdc0e341bb/x4.jpg" }

            // clean up bad servers
            foreach (var badServer in _badServers.Where(item => (System.DateTime.Now - item.Value) > TimeSpan.FromHours(6)).Select(item => item.Key).ToList())
            {
                Log.Append(RTLog.ELevel.NORMAL, "  trying server {0} again after {1} hours", badServer, 6);
                _badServers.Remove(badServer);
            }

            if (state.urls == null || state.urls.Length == 0)
            {
                return;
            }
            
            Match serverMatch = reServer.Match(state.urls?[0]);
            if (serverMatch.Success == false)
            {
                return;
            }

            string server = _removePort(serverMatch.Groups[1].Value);
            if (_badServers.ContainsKey(server) == false)
            {
                return;
            }

            //{ "url": "https://s52.mangadex.org/data/f88258576e19a13c38106bfdc0e341bb/x1.jpg"},
            //{ "url": "https://s52.mangadex.org/data/f88258576e19a13c38106bfdc0e341bb/x2.jpg"},
            //{ "url": "https://s50.mangadex.org/data/f88258576e19a13c38106bfdc0e341bb/x3.jpg"},
            //{ "url": "https://s50.mangadex.org/data/f88258576e19a13c38106bfdc0e341bb/x4.jpg" }
            for (int i = 0; i < state.urls.Length; i++)
            {
                int idx = state.urls[i].IndexOf("/data/", StringComparison.Ordinal);
                if (idx >= 0)
                {
                    state.urls[i] = UploadsUrl + state.urls[i][(idx + 1)..];
                }
            }
        }
        static
        string _removePort(string str)
        {
            // Keeps only the text before the first Global.colonChar, so a host with a ":port"
            // suffix gives just the host and matches the keys in _badServers.
            return str.Split(Global.colonChar)[0];
        }
        void _GetChapterPage_cb(HttpQueue.Progress progress)
        {
            if (_cancel)
            {
                return;
            }

            // Each of these three casts or fields must be present for the chain to continue, so a
            // missing one throws instead of stopping silently.
            HttpQueue.GetBinaryResult result = (HttpQueue.GetBinaryResult)progress;
            var request = result.request as HttpQueue.GetBinaryRequest;
            if (request is null)
            {
                throw new Exception("GetChapterPage_cb: null request");
            }

            var state = request.userData as GetChapterPagesState;
            if (state is null)
            {
                throw new Exception("GetChapterPage_cb: null state");
            }

            if (state.urls is null)
            {
                throw new Exception("GetChapterPage_cb: null urls");
            }

            if (result.success)
            {

            }
            else // file load didn't complete successfully
            {
                if (_cancel == false) // if we didn't cancel the download...
                {
                    // Fallback applies only to URLs not already on UploadsUrl, so a failure on the
                    // fallback host goes to the error branch instead of banning and retrying
                    // forever.
                    if (((result.rspCode == HttpStatusCode.Forbidden) || // Most likekly requesting the same picture twice.
                        (result.rspCode == HttpStatusCode.InternalServerError) || // seems to be returned when the chapter doesn't have that page... geez
                        (result.rspCode == HttpStatusCode.ServiceUnavailable)) && // html service unavailable means the api server is down and we should try the main one again
                        (request.url is not null &&  request.url.Contains(UploadsUrl) == false))
                    {
                        // urlIdx was post-incremented when this page was sent, so stepping back
                        // makes the code below request the same page again, now with the rewritten
                        // URL. For example, a failed urls[1] leaves urlIdx at 2, it drops to 1,
                        // and urls[1] is re-sent with urlIdx back at 2.
                        if (state.urlIdx > 0)
                        {
                            state.urlIdx--;
                        }

                        string server = _removePort(reServer.Match(request.url).Groups[1].Value);
                        _badServers[server] = System.DateTime.Now;
                        Log.Append(RTLog.ELevel.WARNING, "{0}: Banning {1} for {2}H, switching to main server", request.progressText, server, 6);
                        
                        // Falls through to the request code below, which queues the retry; the OK
                        // callback is skipped for this failed result.
                        _fixBadPageUrlServers(state);
                        // fall thru to normal web request
                    }
                    else // normal rsp problem
                    {
                        // A RETRY callback is sent and the method returns, so this callback queues
                        // no further page request.
                        Log.Append(RTLog.ELevel.ERROR, "{0}: Error getting image {1}: {2}", request.progressText, request.value, result.errMsg ?? result.rspCode.ToString());
                        if (state.userCb != null)
                        {
                            //we have to fake a step completion otherwise the progress bar will get
                            //messed up and not advance correctly
                            state.userCb(eChapterImageCbStatus.RETRY, 0, state.urls.Length, dummyMemoryStream, state.format, state.userData);
                        }

                        return;
                    }
                }
                else // if cancelled...
                {
                    return;
                }
            }

            // On the fallback path success is false, so the OK report is skipped and only the
            // retry below is queued.
            if (result.success && state.userCb != null) // if pointer isn't null, call it
            {
                state.userCb(eChapterImageCbStatus.OK, request.value, request.maximum, result.stream, state.format, state.userData);
            }

            // urlIdx counts URLs already sent. With three URLs and urlIdx at 1, the next two
            // callbacks send urls[1] and urls[2], and the third callback sees 3 and finishes.
            if (state.urlIdx == state.urls.Length) // if we are at the end... 
            {
                Global.progressUpdate?.Invoke(MainForm.eProgressType.done, request.progressText, 0, 0);
                if (state.userCb != null) // if pointer isn't null, call it
                {
                    state.userCb(eChapterImageCbStatus.DONE, 0, request.maximum, dummyMemoryStream, state.format, state.userData);
                }

                // The body is stored in the shared field before SendChapterRead is started on a
                // task that is not awaited.
                _chapterReadBody = "{\"chapterIdsRead\": [ \"" + state.chapter?.id + "\"]}";

                _ = Task.Factory.StartNew((SendChapterRead));
            }
            else
            {
                // The same request object is reused. Its value becomes the 1-based page number,
                // which is also written into the name format together with the URL's extension.
                request.url = state.urls[state.urlIdx++];

                request.value = state.urlIdx;
                if (state.format != null)
                {
                    state.format[NameFormatter.eVariable.extension] = Path.GetExtension(request.url);
                }

                if (state.format != null)
                {
                    state.format[NameFormatter.eVariable.page] = state.urlIdx.ToString();
                }

                Global.progressUpdate?.Invoke(MainForm.eProgressType.progress, request.progressText, state.urlIdx, state.urls.Length);

                if (_cancel == false) // if download wasn't cancelled, keep requesting more data
                {
                    _httpQueue?.NewRequest(request);
                }
            }
        }
        
        /// <summary>
        /// Asks for info on every series in one GET request built from all their ids. The result
        /// goes to _GetSeriesInfo_cb with the list, callback and favorite flag kept in the state.
        /// </summary>
        public override void GetSeriesInfo(List<Database.Series> series, SeriesInfo_cb infoCb, bool markFavorite)
        {
            _cancel = false;
            var state = new SeriesGetInfoState()
            {
                series = series,
                infoCb = infoCb,
                markFavorite = markFavorite,
            };

            HttpQueue.GetRequest req = new HttpQueue.GetRequest()
            {
                type = HttpQueue.eType.get,
                url = GetSeriesInfoUrl(series.Select(s => s.id).ToList()),
                priority = 5,
                maximum = 1,
                value = 1,
                progressText = series.Count == 1 ? "Getting Info on series '" + series[0].showName + "'" : $"Getting Info on {series.Count} Series",
                callback = _GetSeriesInfo_cb,
                userData = state

            }; // this is the actual request 

            if (_cancel == false)
            {
                _httpQueue?.NewRequest(req);
            }
        }
        #region helpers
        /// <summary>
        /// Picks a title in this order: the first configured language in titleLanguages that has an
        /// entry, then "en", then "jp", then the first value the dictionary yields. For example,
        /// with languages ["fr","en"] and entries for "en" and "ja", the "en" title is returned.
        /// </summary>
        static string? _getFirstMatchingTitle(dynamic json)
        {
            // The initial value is never returned, because each TryGetValue overwrites it before
            // any return.
            string title = "???";
            var tdict = json.ToObject<Dictionary<string, string>>();
            if (tdict.Count == 0)
            {
                return null;
            }

            if ((Global.settings?.titleLanguages is not null) && (Global.settings?.titleLanguages.Any(lang => tdict.TryGetValue(lang, out title))) == true)
            {
                return title;
            }
            if (tdict.TryGetValue("en", out title))
            {
                return title;
            }
            if (tdict.TryGetValue("jp", out title))
            {
                return title;
            }

            // The dictionary is known to be non-empty here, so this loop returns its first value,
            // and the null return below is reached only if the count check above were removed.
            foreach (var item in tdict.Values)
            {
                return item;
            }
            
            return null;
        }
        #endregion helpers
    }
}
