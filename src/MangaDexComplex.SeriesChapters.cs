#define USE_JSON


using System;
using System.Net;
using System.Web;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CSharp;
#if USE_JSON
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
#endif


namespace PoliteMangadexDL {
    public partial class MangaDexComplex : SiteComplex {

        private void _GetSeriesChapters_cb(HttpQueue.Progress progress) {
            bool isNew = false;
            if (_cancel) { return; }

            HttpQueue.GetResult result = progress as HttpQueue.GetResult;
            if (result == null) {
                throw new Exception("GetSeriesChaptersRead_cb: null result");
            }
            HttpQueue.GetRequest request = result.request as HttpQueue.GetRequest;
            if (request == null) {
                throw new Exception("GetSeriesChaptersRead_cb: null request");
            }
            SeriesGetChaptersState state = request.userData as SeriesGetChaptersState;
            if (state == null) {
                throw new Exception("GetSeriesChaptersRead_cb: null state");
            }
            if (result.rspCode == HttpStatusCode.Gone) {
                Log.Append(RTLog.ELevel.ERROR, "{0}: series has been deleted", state.series?.name ?? "???");
            }
            if (!result.success) { return; }

            dynamic obj;
            try {
                obj = JsonConvert.DeserializeObject(result.page, jsonSettings);
            } catch (Exception) {
                Log.Append(RTLog.ELevel.ERROR, "No chapter data: {0}", request.progressText);
                return;
            }
            if (obj == null) { Log.Append(RTLog.ELevel.ERROR, "No JSON for {0}: {1}", request.progressText, result.page); return; }
            if (obj.data == null) { Log.Append(RTLog.ELevel.ERROR, "No JSON.data for {0}: {1}", request.progressText, result.page); return; }
            if (obj.result == null || (string)obj.result != "ok") { Log.Append(RTLog.ELevel.ERROR, "{0}: result {1}", request.progressText, obj.result); return; }

            foreach (var data in obj.data) {
                dynamic chapter = _parseJsonChapterEntry(data, markFavorite: false, isNew: out isNew);
                if (chapter != null) {
                    SendChapterUpdateEvent(this, new ChapterUpdateEventArgs(chapter, state.dlNew && isNew));
                    state.cb?.Invoke(chapter, state.userData);
                }
            }

            if (obj.data.Count < apiLimit) { //if number of entries is less than apiLimit it can't have another page
                if (state.series?.id != null) {
                    _readChapterIds.Remove(state.series?.id);
                }
                Global.progressUpdate?.Invoke(PoliteMangadexDL.Forms.MainForm.eProgressType.done, request.progressText + ": Done", 0, 0);
                // A null chapter tells the caller the list is complete.
                state.cb?.Invoke(null, state.userData);
            } else {
                state.pageNo++;
                request.url = GetSeriesChaptersUrl(state.series, state.pageNo);
                request.value = state.pageNo;
                request.maximum = state.pageNo > 10 ? state.pageNo + 10 : 10;
                Global.progressUpdate?.Invoke(PoliteMangadexDL.Forms.MainForm.eProgressType.progress, request.progressText, request.value, request.maximum);
                if (!_cancel) { _httpQueue.NewRequest(request); }
            }

            GetUnknowns();
        }
    }
}
