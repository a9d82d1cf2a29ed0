/*
 * Handles the JSON reply to a chapter-server request. It parses the reply and checks each field it
 * needs. On any failure it calls the caller's userCb with a status and an empty stream: RETRY for
 * a missing or malformed reply, DELETED for a blank hash, NO_PAGES for an empty page list. On
 * success it builds the page image URLs into the shared GetChapterPagesState. It then queues a
 * binary request for the first page with _GetChapterPage_cb as its callback, passing the same
 * state on so later pages continue from urlIdx.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace PoliteMangadexDL;

public partial class MangaDexComplex : SiteComplex
{
private void _GetChapterServer_cb(HttpQueue.Progress progress)
{
	// Once cancelled it returns before reading the result, so userCb is not called.
	if (_cancel)
	{
		return;
	}
	HttpQueue.GetResult getResult = (HttpQueue.GetResult)progress;
	HttpQueue.GetRequest request = (HttpQueue.GetRequest)getResult.request;
	GetChapterPagesState getChapterPagesState = (GetChapterPagesState)request.userData;
	dynamic obj;
	try
	{
		obj = JsonConvert.DeserializeObject(getResult.page, jsonSettings);
	}
	catch (Exception)
	{
		Log.Append(RTLog.ELevel.ERROR, "Couldn't parse @home server URL for {0}", request.progressText);
		getChapterPagesState.userCb?.Invoke(SiteComplex.eChapterImageCbStatus.RETRY, 0, 0, dummyMemoryStream, getChapterPagesState.format, getChapterPagesState.userData);
		return;
	}
	// A null obj also lands here, since the null-conditional yields null and that is not "ok", so
	// an empty reply is retried.
	if (obj?.result != "ok")
	{
		Log.Append(RTLog.ELevel.ERROR, "Failure getting {0}", request.progressText);
		getChapterPagesState.userCb?.Invoke(SiteComplex.eChapterImageCbStatus.RETRY, 0, 0, dummyMemoryStream, getChapterPagesState.format, getChapterPagesState.userData);
		return;
	}
	if (obj?.baseUrl == null)
	{
		Log.Append(RTLog.ELevel.ERROR, "Returned base URL for {0} not present? {1}", request.progressText, getResult.page);
		getChapterPagesState.userCb?.Invoke(SiteComplex.eChapterImageCbStatus.RETRY, 0, 0, dummyMemoryStream, getChapterPagesState.format, getChapterPagesState.userData);
		return;
	}
	string baseUrl = (string)obj.baseUrl;
	if (obj.chapter == null)
	{
		Log.Append(RTLog.ELevel.ERROR, "Chapter info for {0} not present? {1}", request.progressText, getResult.page);
		getChapterPagesState.userCb?.Invoke(SiteComplex.eChapterImageCbStatus.RETRY, 0, 0, dummyMemoryStream, getChapterPagesState.format, getChapterPagesState.userData);
		return;
	}
	string hash = (string)obj.chapter.hash;
	if (string.IsNullOrWhiteSpace(hash))
	{
		// A blank hash is reported as DELETED, and the group, when known, is passed to
		// FakeGroupIncrement.
		Log.Append(RTLog.ELevel.ERROR, "No hash for {0} - marking fake chapter as deleted", request.progressText);
		getChapterPagesState.userCb?.Invoke(SiteComplex.eChapterImageCbStatus.DELETED, 0, 0, dummyMemoryStream, getChapterPagesState.format, getChapterPagesState.userData);
		if (getChapterPagesState.group != null)
		{
			FakeGroupIncrement(getChapterPagesState.group);
		}
		return;
	}
	dynamic pageFiles = obj.chapter.data;
	if (pageFiles == null)
	{
		Log.Append(RTLog.ELevel.ERROR, "Chapter pages for {0} not present? {1}", request.progressText, getResult.page);
		getChapterPagesState.userCb?.Invoke(SiteComplex.eChapterImageCbStatus.RETRY, 0, 0, dummyMemoryStream, getChapterPagesState.format, getChapterPagesState.userData);
		return;
	}
	if (!GetJsonContainerHasItems(pageFiles))
	{
		Log.Append(RTLog.ELevel.ERROR, "{0} has no pages", request.progressText);
		getChapterPagesState.userCb?.Invoke(SiteComplex.eChapterImageCbStatus.NO_PAGES, 0, 0, dummyMemoryStream, getChapterPagesState.format, getChapterPagesState.userData);
		return;
	}
	// A chapter with real pages sets its group's fakeCnt back to 0 and saves the group, but only
	// when a database is present.
	if (Global.db != null && getChapterPagesState.group != null && getChapterPagesState.group.fakeCnt > 0)
	{
		getChapterPagesState.group.fakeCnt = 0;
		Global.db.SaveGroup(getChapterPagesState.group);
	}
	List<string> pageUrls = new List<string>();
	try
	{
		foreach (string fn in pageFiles)
		{
			// With Global.settings null nothing is added in this loop, so the fallback below adds
			// every file.
			if (Global.settings != null)
			{
				if (!Global.settings.skipGifs || !fn.ToLower().EndsWith(".gif"))
				{
					pageUrls.Add(GetPageImageUrl(baseUrl, hash, fn));
				}
			}
		}
		// If skipGifs dropped every file, as in a chapter made only of .gif pages, all files are
		// kept rather than none.
		if (pageUrls.Count == 0)
		{
			foreach (string fn in pageFiles)
			{
				pageUrls.Add(GetPageImageUrl(baseUrl, hash, fn));
			}
		}
	}
	catch (Exception)
	{
		// The URLs gathered before the exception are still used below.
		Log.Append(RTLog.ELevel.ERROR, "No images for {0}", request.progressText);
	}
	getChapterPagesState.urls = pageUrls.ToArray();
	_fixBadPageUrlServers(getChapterPagesState);
	// The post-increment below fetches urls[0] and leaves urlIdx at 1. That 1 becomes the
	// request's value and the page number, because object initializers run in order.
	getChapterPagesState.urlIdx = 0;
	HttpQueue.GetBinaryRequest getBinaryRequest = new HttpQueue.GetBinaryRequest
	{
		type = HttpQueue.eType.getBinary,
		reportResult = true,
		url = getChapterPagesState.urls[getChapterPagesState.urlIdx++],
		priority = 1,
		maximum = getChapterPagesState.urls.Length,
		value = getChapterPagesState.urlIdx,
		progressText = request.progressText,
		callback = _GetChapterPage_cb,
		userData = getChapterPagesState
	};
	NameFormatter.ValuesDict format = getChapterPagesState.format;
	if (format != null)
	{
		// The file-name pattern takes its extension from the first page URL and its page number
		// from urlIdx, so page one is "1".
		format[NameFormatter.eVariable.extension] = Path.GetExtension(getBinaryRequest.url);
	}
	if (format != null)
	{
		format[NameFormatter.eVariable.page] = getChapterPagesState.urlIdx.ToString();
	}
	// Cancellation is checked again so no request is queued once cancelled.
	if (!_cancel)
	{
		_httpQueue.NewRequest(getBinaryRequest);
	}
}
}
