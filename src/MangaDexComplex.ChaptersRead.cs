/*
 * Processes the response listing a series' read chapters: it unwraps result, request and
 * per-series state, parses the JSON body, stores the returned ids as a fresh set under the series
 * id in _readChapterIds, then reports completion through the global progress callback.
 * Cancellation, failure or unusable JSON end it early.
 */
using HtmlAgilityPack;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Net;
using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Transactions;
using System.Web;
using System.Windows.Forms;
using static PoliteMangadexDL.HttpQueue;

namespace PoliteMangadexDL
{
	public partial class MangaDexComplex : SiteComplex
	{
		private void _GetSeriesChaptersRead_cb(Progress progress)
		{
			// Skip results
			if (_cancel)
				return;

			var result = progress as GetResult;
			if (result == null)
				throw new Exception("GetSeriesChaptersRead_cb: null result");

			var request = result.request as GetRequest;
			if (request == null)
				throw new Exception("GetSeriesChaptersRead_cb: null request");

			var state = request.userData as SeriesGetChaptersState;
			if (state == null)
				throw new Exception("GetSeriesChaptersRead_cb: null state");

			// Check for Gone
			if (result.rspCode == HttpStatusCode.Gone)
			{
				// A Gone response is only logged here; the success check below decides whether the
				// handler continues.
				Log.Append(RTLog.ELevel.ERROR, "{0}: series has been deleted", state.series?.name);
			}

			// Error
			if (!result.success)
				return;

			dynamic json;
			try
			{
				json = JsonConvert.DeserializeObject(result.page, jsonSettings);
			}
			catch (Exception)
			{
				Log.Append(RTLog.ELevel.ERROR, "No series read data: {0}", request.progressText);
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

			// Save to _readChapterIds
			var ids = _readChapterIds[state.series?.id] = new HashSet<string>();
			// Any ids stored for this series before are discarded by the new set, and duplicate
			// ids in the response collapse into one entry.
			foreach (var id in json.data)
			{
				ids.Add((string)id);
			}

			// Read into a local so the null check and the call use the same delegate.
			PoliteMangadexDL.Forms.MainForm.ProgressUpdateCb pu = Global.progressUpdate;
			if (pu != null)
			{
				pu(PoliteMangadexDL.Forms.MainForm.eProgressType.done, request.progressText + ": Done", 0, 0);
			}
		}
	}
}
