/*
 * Handles the site's answer to one batch of cover-info requests sent by GetUnknowns. Each cover in
 * the JSON data is tied to its series through its manga relationship, and that series' cover image
 * is fetched using the cover's file name. Handled ids leave both the fetch list and
 * pendingUnknowns, then GetUnknowns asks for what remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;


namespace PoliteMangadexDL
{
  public partial class MangaDexComplex : SiteComplex
  {
    private void _GetCoversInfo_cb(HttpQueue.Progress progress) {
      var result = (HttpQueue.GetResult) progress;
      var request = (HttpQueue.GetRequest ) result.request;
      if(!result.success) {
        Log.Append(RTLog.ELevel.ERROR, "{0}: {1}: {2}", request.progressText, request.value, result.errMsg);
        return;
      }
      try {
        dynamic d = JsonConvert.DeserializeObject(result.page, jsonSettings);
        if(d == (dynamic) null) {
          Log.Append(RTLog.ELevel.ERROR, request.progressText + ": no valid JSON: " + result.page);
          return;
        }
        if(d.result == null || (string) d.result != "ok") {
          Log.Append(RTLog.ELevel.WARNING, string.Format("{0}: result {1}", request.progressText, d.result));
          return;
        }
        List<string> list = new List<string>();
        foreach(dynamic item in d.data) {
          string id = (string) item.id;
          string name = (string) item.attributes.fileName;
          // Stays empty when no relationship is of type manga; with several, the last one wins.
          string seriesId = "";
          foreach(dynamic rel in item.relationships) {
            if(rel.type == "manga") {
              seriesId = rel.id;
            }
          }
          Database.Series series = Global.db?.GetSeries(seriesId);
          if(series == null) {
            Log.Append(RTLog.ELevel.ERROR, "Got cover " + id + " info, but series '" + seriesId + "' unknown");
          } else {
            string coverUrl = GetCoverImageUrl(series, name);
            FetchSeriesCoverImage(series, coverUrl);
          }
          // Recorded even when the series is unknown, so the cover isn't asked for again.
          list.Add(id);
          pendingUnknowns.Remove(id);
        }
        Global.db?.RemoveFetchItems(list);
      } catch(Exception e) {
        Log.Append(RTLog.ELevel.ERROR, request.progressText+": parse error: "+e.Message);
      }
      // Runs after a parse error too, so the remaining fetch items still get asked for.
      GetUnknowns();
    }

  }
}
