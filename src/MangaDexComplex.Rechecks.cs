/*
 * Queues MangaDex requests for cover images, favorite series pages and rechecks of stored groups
 * and authors, and handles the responses in callbacks. Each public entry point clears _cancel,
 * builds a state object carried as the request's userData, and hands the request to _httpQueue.
 * The callback later unpacks result, request and state, and returns early whenever _cancel is set.
 * The favorites callback reuses the same request to fetch page after page until an empty page
 * arrives, then invokes the caller's callback with a null series to signal completion.
 */
namespace PoliteMangadexDL;

using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;
using static HttpQueue;
using static SiteComplex;
using static Forms.MainForm;
using static RTLog;

public partial class MangaDexComplex : SiteComplex
{
	void _GetSeriesCoverImage_cb(Progress progress)
	{
		if (_cancel) return;

		// These pattern checks throw rather than skip, so a request wired to the wrong callback or
		// state type fails loudly.
		if (progress is not GetBinaryResult result) throw new Exception("GetSeriesCoverImage_cb: null result");
		if (result.request is not GetBinaryRequest request) throw new Exception("GetSeriesCoverImage_cb: null request");
		if (request.userData is not SeriesGetInfoState state) throw new Exception("GetSeriesCoverImage_cb: null state");

		// A failed download is only logged; no event is raised and nothing is retried.
		if (!result.success)
			Log.Append(ELevel.WARNING, "{0}: couldn't get cover image {1}", state.series?[0].showName, request.url);
		else
		{
			if (!_cancel)
			{
				Global.progressUpdate?.Invoke(eProgressType.done, request.progressText, request.value, request.maximum);
				// The event hands over the downloaded stream for series[0], the only series
				// FetchSeriesCoverImage puts in the state.
				SendCoverUpdateEvent(this, new CoverUpdateEventArgs(state.series[0], request.url, result.stream));
			}
		}
	}
	public override void FetchSeriesCoverImage(Database.Series series, string fullImageUrl)
	{
		_cancel = false;
		// The series is wrapped in a one-element list; infoCb stays null because only the image is
		// wanted.
		SeriesGetInfoState state = new()
		{
			series = [series],
			infoCb = null
		};
		// value and maximum are both 1, so the single progress report shows this one-step job as
		// finished.
		GetBinaryRequest request = new()
		{
			type = eType.getBinary,
			reportResult = false,
			url = fullImageUrl,
			priority = 10,
			maximum = 1,
			value = 1,
			progressText = series.showName + ": new cover image",
			callback = _GetSeriesCoverImage_cb,
			userData = state
		};
		if (!_cancel) _httpQueue.NewRequest(request);
	}

	public override void RecheckKnownGroups(object userData)
	{
		_cancel = false;
		Log.Append(ELevel.OK, "Rechecking {0} known groups (may take some time)", Global.db.GetAllGroupsCount());
		foreach (Database.Group group in Global.db.GetAllGroups())
			FetchGroupInfo(group);
		// The flag is cleared once the fetches are queued, not once they complete.
		if (Global.settings is not null) Global.settings.regetAllGroups = false;
		// GetUnknowns runs after every FetchGroupInfo call has been issued.
		GetUnknowns();
	}
	public override void RecheckKnownAuthors(object userData)
	{
		_cancel = false;
		Log.Append(ELevel.OK, "Rechecking {0} known authors/artists (may take some time)", Global.db.GetAllAuthorsCount());
		foreach (Database.Author author in Global.db.GetAllAuthors())
			FetchAuthorInfo(author);
		GetUnknowns();
	}
	public override void CheckFavoriteSeries(object userData, FavoriteSeries_cb cb)
	{
		_cancel = false;
		FavoriteSeriesState state = new()
		{
			userData = userData,
			pageNo = 1,
			totalSeries = 0,
			cb = cb
		};
		// A maximum of 10 is only an initial guess for the progress bar; the callback raises it as
		// pages continue.
		GetRequest request = new()
		{
			type = eType.get,
			url = GetAllFavoriteSeriesUrl(1),
			priority = 5,
			maximum = 10,
			value = 1,
			progressText = "Checking Favorite Series",
			callback = _GetFavoriteSeries_cb,
			userData = state
		};
		if (!_cancel)
		{
			Global.progressUpdate?.Invoke(eProgressType.start, request.progressText, 0, 0);
			_httpQueue.NewRequest(request);
		}
	}

	void _GetFavoriteSeries_cb(Progress progress)
	{
		if (_cancel) return;

		if (progress is not GetResult result) throw new Exception("GetFavoriteSeries_cb: result is null");
		if (result.request is not GetRequest request) throw new Exception("GetFavoriteSeries_cb: request is null");
		if (request.userData is not FavoriteSeriesState state) throw new Exception("GetFavoriteSeries_cb: userdata is null");
		// A failed page stops paging without invoking cb with null, so the caller gets no
		// completion signal.
		if (!result.success)
			return;

		dynamic? obj;
		try
		{
			obj = JsonConvert.DeserializeObject(result.page, jsonSettings);
			// Any reply whose result field is not "ok" is turned into an exception so that it
			// reaches the single catch below.
			if (obj is null || (string?)obj?.result != "ok")
				throw new Exception();
		}
		catch (Exception)
		{
			if (!_cancel) Log.Append(ELevel.ERROR, "Can't find favorites data - MD overloaded?");
			return;
		}

		if (obj is null)
		{
			Log.Append(ELevel.ERROR, "No JSON for {0}: {1}", request.progressText, result.page);
			return;
		}
		if (obj.data is null)
		{
			Log.Append(ELevel.ERROR, "No JSON.data for {0}: {1}", request.progressText, result.page);
			return;
		}

		int n = 0;
		foreach (dynamic? entry in obj.data)
		{
			if (_cancel) return;

			bool hadChange;
			Database.Series? series = _parseJsonSeries(entry, true, out hadChange);
			if (series is not null)
			{
				series.favorite = true;
				if (hadChange) SendSeriesUpdateEvent(this, new SeriesUpdateEventArgs(series));
				// getOldChapters defaults to true when settings are missing.
				GetSeriesChapters(series, Global.settings?.getOldChapters ?? true, null, null);
				state.cb?.Invoke(series, state.userData);
				++n;
			}
		}
		state.totalSeries += n;
		Log.Append(ELevel.NORMAL, $"Got Favorite series info for {n} series ({state.totalSeries} Favorites)");

		GetUnknowns();
		// An empty data array is the only signal that the last page has been passed.
		if ((obj.data?.Count ?? 0) == 0)
		{
			Global.progressUpdate?.Invoke(eProgressType.done, request.progressText + ": Done", 0, 0);
			Log.Append(ELevel.OK, "Done checking metadata on Favorite series - individual chapter/cover checks will take much longer.");
			state.cb?.Invoke(null, state.userData);
			return; // done
		}
		// The same request object is resent with the next page number and its progress fields
		// updated.
		++state.pageNo;
		request.url = GetAllFavoriteSeriesUrl(state.pageNo);
		request.value = state.pageNo;
		// For example, when pageNo reaches 12, maximum becomes 22; for pages 2 to 9 it stays 10.
		request.maximum = (state.pageNo > 9) ? state.pageNo + 10 : 10;
		Global.progressUpdate?.Invoke(eProgressType.progress, request.progressText, request.value, request.maximum);
		if (!_cancel) _httpQueue.NewRequest(request);
	}

	public override void FindAbandonedAuthors(object userData, AbandonedAuthors_cb cb)
	{
		_cancel = false;
		// seenAuthors starts empty and travels with the state across all pages of this scan.
		AbandonedAuthorsState state = new()
		{
			userData = userData,
			pageNo = 1,
			seenAuthors = [],
			totalSeries = 0,
			cb = cb
		};
		// This fetches the same favorites page as CheckFavoriteSeries but routes it to
		// _CheckAbandonedAuthors.
		GetRequest request = new()
		{
			type = eType.get,
			url = GetAllFavoriteSeriesUrl(1),
			priority = 5,
			maximum = 10,
			value = 1,
			progressText = "Checking Favorite Series For Authors",
			callback = _CheckAbandonedAuthors,
			userData = state
		};
		if (!_cancel)
		{
			Global.progressUpdate?.Invoke(eProgressType.start, request.progressText, 0, 0);
			_httpQueue.NewRequest(request);
		}
	}
}
