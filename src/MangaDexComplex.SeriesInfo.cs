/*
 * Handles the reply to a series-info request and starts chapter fetching for a series.
 * _GetSeriesInfo_cb checks the HTTP result and the JSON envelope, then parses each entry of data
 * into a series. It reports each series through the request's state callback when there is one,
 * and removes the received ids from the database's fetch list. It then marks the progress done and
 * calls GetUnknowns. GetSeriesChapters clears the cancel flag and queues two GET requests that
 * share one state object: the read-state request first, then the first chapter page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using HtmlAgilityPack;
using PoliteMangadexDL.Forms;

namespace PoliteMangadexDL {
  public partial class MangaDexComplex : SiteComplex {

    void _GetSeriesInfo_cb(HttpQueue.Progress progress) {
      // A progress update that is not a finished GET result throws instead of being logged.
      if ( progress is not HttpQueue.GetResult result ) {
        throw new Exception("GetSeriesInfo_cb: null result ");
      }
      if ( result.request is not HttpQueue.GetRequest request ) {
        throw new Exception("GetSeriesInfo_cb: null request");
      }

      // If userData is null or another type, this is null, and series are parsed with markFavorite
      // false and no callback.
      SeriesGetInfoState seriesGetInfoState = request.userData as SeriesGetInfoState;

      if ( !result.success ) {
        Log.Append(RTLog.ELevel.ERROR, "{0}: {1}: {2}", request.progressText, request.value, result.errMsg);
        return;
      }

      dynamic? obj;

      try {
        obj = JsonConvert.DeserializeObject(result.page, jsonSettings);

      } catch ( Exception ) {
        Log.Append(RTLog.ELevel.ERROR, "No data for {0}:", request.progressText);
        return;
      }

      if ( obj == null ) {
        Log.Append(RTLog.ELevel.ERROR, "No JSON for {0}: {1}", request.progressText, result.page);
        return;
      }
      if ( obj.data == null ) {
        Log.Append(RTLog.ELevel.ERROR, "No JSON.data for {0}: {1}", request.progressText, result.page);
        return;
      }

      // The reply is accepted only when result is exactly "ok"; any other value is logged and
      // nothing is parsed.
      if ( obj.result == null || (string)obj.result != "ok" ) {
        Log.Append(RTLog.ELevel.ERROR, $"{request.progressText}: result {obj.result} ");
        return;
      }

      List<string> receivedIds = new List<string>();
      foreach ( dynamic d in (System.Collections.IEnumerable)obj.data ) {
        Database.Series series;

        if ( seriesGetInfoState != null ) {
          series = _parseJsonSeries(d, markFavorite: seriesGetInfoState.markFavorite, isChanged: out bool isChanged);
          seriesGetInfoState.infoCb?.Invoke(series, true, isChanged);

        } else {
          series = _parseJsonSeries(d, markFavorite: false, isChanged: out bool _);
        }
        // Only ids of series that parsed to non-null are collected, so entries that failed to
        // parse stay in the fetch list.
        if ( series != null ) receivedIds.Add(series.id);
      }
      Global.db?.RemoveFetchItems(receivedIds);

      Global.progressUpdate?.Invoke(MainForm.eProgressType.done, request.progressText, 1, 1);
      GetUnknowns();
    }

    public override void GetSeriesChapters(Database.Series series, bool dlNew, NewChapter_cb cb, object userData) {
      _cancel = false;
      SeriesGetChaptersState seriesGetChaptersState = new SeriesGetChaptersState() { pageNo = 1, series = series, dlNew = dlNew, cb = cb, userData = userData };
      // The read-state request uses maximum 1 and value 1, so its progress is a single step.
      HttpQueue.GetRequest request = new HttpQueue.GetRequest() { type = HttpQueue.eType.get, url = GetSeriesChaptersReadUrl(series), priority = 4, maximum = 1, value = 1, progressText = series.showName + ": getting chapters read state", callback = new HttpQueue.Result_cb(_GetSeriesChaptersRead_cb), userData = seriesGetChaptersState };
      Global.progressUpdate?.Invoke(MainForm.eProgressType.start, request.progressText, 0, 0);
      _httpQueue.NewRequest(request);

      request = new HttpQueue.GetRequest() { type = HttpQueue.eType.get, url = GetSeriesChaptersUrl(series, seriesGetChaptersState.pageNo), priority = 4, maximum = 10, value = seriesGetChaptersState.pageNo, progressText = series.showName + ": getting chapters", callback = new HttpQueue.Result_cb(_GetSeriesChapters_cb), userData = seriesGetChaptersState };
      // The chapter request goes out only if _cancel is still false after the read-state request
      // was queued.
      if ( !_cancel ) {
        Global.progressUpdate?.Invoke(MainForm.eProgressType.start, request.progressText, 0, 0);
        _httpQueue.NewRequest(request);
      }
    }
  }
}
