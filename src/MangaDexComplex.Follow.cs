/*
 * Queues MangaDex follow, unfollow and favorites-fetch work on the shared HTTP queue and reports
 * progress through Global.progressUpdate. Follow and unfollow each enqueue two requests: a post or
 * delete to the follow URL with no callback, then a status post ("reading" or "dropped") whose
 * callback reports done or error for the pair. GetNewFavorites clears the cancel flag and starts
 * the favorite-chapter feed at page 1, carrying a FavesState in userData to _GetNewFavorites_cb.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PoliteMangadexDL.Forms;
using System;
using System.Data.Common;
using static PoliteMangadexDL.Forms.MainForm;

namespace PoliteMangadexDL
{
    public partial class MangaDexComplex : SiteComplex
    {
        public override void FollowSeries(Database.Series series)
        {
            var url = GetFollowSeriesUrl(series);
            // This request has no callback, so its result is never reported on its own; only the
            // status request below ends the progress entry.
            var postRequest = new HttpQueue.PostRequest
            {
                type = HttpQueue.eType.post,
                url = url,
                parms = "{}",
                priority = 10,
                maximum = 1,
                value = 1,
                progressText = $"Following series '{series.showName}' on MD",
            };

            Global.progressUpdate?.Invoke(eProgressType.start, postRequest.progressText, 0, 0);
            _httpQueue.NewRequest(postRequest);

            // The initializer reads postRequest.progressText before the variable is reassigned, so
            // it copies the follow request's text and both requests share one progress entry.
            postRequest = new HttpQueue.PostRequest
            {
                type = HttpQueue.eType.post,
                url = $"manga/{series.id}/status",
                callback = new HttpQueue.Result_cb(_FollowSeries_cb),
                userData = series,
                parms = "{ \"status\": \"reading\" }",
                priority = 10,
                maximum = 1,
                value = 1,
                progressText = postRequest.progressText,
            };
            _httpQueue.NewRequest(postRequest);
        }

        /// <summary>
        /// Shared by follow and unfollow through the status request. When _cancel is set it returns
        /// before reporting, so the started progress entry is left without done or error.
        /// </summary>
        void _FollowSeries_cb(HttpQueue.Progress progress)
        {
            if (_cancel) return;

            // The cast relies on the queue passing a PostResult to callbacks of post requests.
            var result = (HttpQueue.PostResult)progress;
            HttpQueue.PostRequest request = (HttpQueue.PostRequest)result.request;

            Global.progressUpdate?.Invoke(result.success ? eProgressType.done : eProgressType.error, request.progressText, 0, 0);
        }

        public override void UnfollowSeries(Database.Series series)
        {
            var url = GetFollowSeriesUrl(series);
            var req = new HttpQueue.DeleteRequest
            {
                type = HttpQueue.eType.delete,
                url = url,
                priority = 10,
                maximum = 1,
                value = 1,
                progressText = $"Unfollowing series '{series.name}' on MD",
            };

            Global.progressUpdate?.Invoke(eProgressType.start, req.progressText, 0, 0);
            _httpQueue.NewRequest(req);

            // Sent after the delete is queued and reuses its progress text, so this result closes
            // the unfollow progress entry.
            var postRequest = new HttpQueue.PostRequest
            {
                type = HttpQueue.eType.post,
                url = $"manga/{series.id}/status",
                callback = new HttpQueue.Result_cb(_FollowSeries_cb),
                userData = series,
                parms = "{ \"status\": \"dropped\" }",
                priority = 10,
                maximum = 1,
                value = 1,
                progressText = req.progressText,
            };
            _httpQueue.NewRequest(postRequest);
        }

        public override void GetNewFavorites(bool dlNew)
        {
            // Cleared here so a cancel from an earlier run does not stop this fetch;
            // _FollowSeries_cb reads the same flag.
            _cancel = false;

            // Starting bounds: oldestChapTime is the current moment and newestChapTime is 365 days
            // before it.
            var state = new FavesState
            {
                pageNo = 1,
                oldestChapTime = DateTime.Now,
                newestChapTime = DateTime.Now - TimeSpan.FromDays(365),
                dlNew = dlNew,
            };

            var url = GetNewFavoriteChaptersUrl(state.pageNo);
            // Progress value is the page number against a maximum of 10, so page 1 shows as 1 of
            // 10. Priority 5 differs from the 10 used by the follow requests.
            var req = new HttpQueue.GetRequest
            {
                type = HttpQueue.eType.get,
                url = url,
                callback = new HttpQueue.Result_cb(_GetNewFavorites_cb),
                userData = state,
                priority = 5,
                maximum = 10,
                value = state.pageNo,
                progressText = "Getting new Favorites",
            };

            Global.progressUpdate?.Invoke(eProgressType.start, req.progressText, 0, 0);
            _httpQueue.NewRequest(req);
        }
    }
}
