using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using PoliteMangadexDL.Forms;

namespace PoliteMangadexDL
{
	public partial class MangaDexComplex : SiteComplex
	{
		private const int apiLimit = 100;
		private readonly JsonSerializerSettings jsonSettings = new();
		// Ids asked for by GetUnknowns and not answered yet.
		private readonly HashSet<string> pendingUnknowns = new();
		// Per series, the chapter ids the site says were read; kept while its chapter list is read.
		private readonly Dictionary<string, HashSet<string>> _readChapterIds = new();
		// Page servers (host without port) that failed, and when.
		private readonly Dictionary<string, DateTime> _badServers = new();
		private static readonly Regex reServer = ServerHostRegex();
		private static readonly MemoryStream dummyMemoryStream = new(0);
		private string _chapterReadBody = "";

		public MangaDexComplex(HttpQueue queue) : base(queue)
		{
		}

		private void FetchGroupInfo(Database.Group group)
		{
			// "" is the stand-in group of chapters without one.
			if (!string.IsNullOrWhiteSpace(group.id))
				Global.db?.AddFetchItem(group.id, Database.eFetchType.GROUP);
		}

		private void FetchAuthorInfo(Database.Author author)
		{
			// "0" is the stand-in author of series without one; it isn't the site's.
			if (!string.IsNullOrWhiteSpace(author.id) && author.id != "0")
				Global.db?.AddFetchItem(author.id, Database.eFetchType.AUTHOR);
		}

		private void FetchSeriesInfo(Database.Series series)
		{
			Global.db?.AddFetchItem(series.id, Database.eFetchType.SERIES);
		}

		private void FetchCoverInfo(string coverId)
		{
			if (!string.IsNullOrWhiteSpace(coverId))
				Global.db?.AddFetchItem(coverId, Database.eFetchType.COVER);
		}

		// A series without authors and artists gets its info again, which brings them.
		private void CheckSeriesForBlankAuthors(Database.Series series)
		{
			if (series.authors.Count == 0 && series.artists.Count == 0)
				FetchSeriesInfo(series);
		}

		public void ClearDbFetchItems()
		{
			Global.db?.RemoveAllFetchItems();
			pendingUnknowns.Clear();
		}

		/// <summary>
		/// Asks the site, in batches of apiLimit, for everything the fetch list holds that isn't
		/// asked for already: groups, authors, covers and series.
		/// </summary>
		public override void GetUnknowns()
		{
			if (Global.db == null)
				return;

			var items = Global.db.GetAllFetchItems();
			// Answered ids have left the fetch list; a failed batch keeps its ids until the next
			// start, so they aren't asked for over and over.
			pendingUnknowns.IntersectWith(items.Select(i => i.id));

			var byType = items.Where(i => pendingUnknowns.Add(i.id)).GroupBy(i => i.type, i => i.id);
			foreach (var type in byType)
			{
				var batches = type.Select((id, n) => (id, n)).GroupBy(x => x.n / apiLimit, x => x.id).Select(g => g.ToList()).ToList();
				string text = $"Getting info on {type.Count()} {type.Key.ToString().ToLower()} item(s)";
				if (type.Key is Database.eFetchType.GROUP or Database.eFetchType.AUTHOR)
					Global.progressUpdate?.Invoke(MainForm.eProgressType.start, text, 0, 0);

				for (int b = 0; b < batches.Count; b++)
				{
					List<string> ids = batches[b];
					switch (type.Key)
					{
					case Database.eFetchType.SERIES:
						GetSeriesInfo(ids.Select(id => Global.db.GetSeries(id) ?? new Database.Series { id = id }).ToList(), null, false);
						continue;
					case Database.eFetchType.GROUP:
						_getUnknownsBatch(GetGroupsInfoUrl(ids), _GetGroupInfo_cb, ids, text, b, batches.Count);
						break;
					case Database.eFetchType.AUTHOR:
						_getUnknownsBatch(GetAuthorsInfoUrl(ids), _GetAuthorInfo_cb, ids, text, b, batches.Count);
						break;
					case Database.eFetchType.COVER:
						_getUnknownsBatch(GetCoversInfoUrl(ids), _GetCoversInfo_cb, ids, text, b, batches.Count);
						break;
					}
				}
			}
		}

		private void _getUnknownsBatch(string url, HttpQueue.Result_cb cb, List<string> ids, string text, int batch, int batches)
		{
			// The callbacks read the requested ids back to find the ones the site no longer has;
			// "<LAST>" marks the last batch, which reports done.
			var userData = new List<string>(ids);
			if (batch == batches - 1)
				userData.Add("<LAST>");
			_httpQueue.NewRequest(new HttpQueue.GetRequest
			{
				url = url,
				priority = 5,
				value = batch + 1,
				maximum = batches,
				progressText = text,
				callback = cb,
				userData = userData,
			});
		}

		/// <summary>
		/// Posts the read marker of the chapter named in _chapterReadBody. Runs on its own task, so it goes
		/// straight to the site and not through the queue.
		/// </summary>
		private void SendChapterRead()
		{
			string body = _chapterReadBody;
			try
			{
				dynamic json = JsonConvert.DeserializeObject(body, jsonSettings);
				string chapterId = (string)json.chapterIdsRead[0];
				string? seriesId = Global.db?.GetChapter(chapterId)?.series;
				if (string.IsNullOrEmpty(seriesId))
					return;
				_httpQueue.GetSiteBasic.DoPost(GetSeriesChaptersReadUrl(new Database.Series { id = seriesId }), body);
			}
			catch (Exception e)
			{
				Log.Append(RTLog.ELevel.WARNING, "Couldn't mark chapter read at {0}: {1}", Name, e.Message);
			}
		}
	}
}
