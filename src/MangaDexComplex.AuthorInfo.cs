/*
 * Handles the response to an author-info request. It parses the JSON, updates stored author names,
 * and flags authors that were requested but not returned as deleted. For all of these ids it
 * clears fetch items and pending entries and raises update events. It then goes on to GetUnknowns.
 * A "<LAST>" marker in the request's user data flags the final page, which reports progress as
 * done.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using PoliteMangadexDL.Forms;

namespace PoliteMangadexDL
{
	public partial class MangaDexComplex : SiteComplex
	{
		private void _GetAuthorInfo_cb(HttpQueue.Progress progress)
		{
			HttpQueue.GetResult result = (HttpQueue.GetResult)progress;
			HttpQueue.GetRequest request = (HttpQueue.GetRequest)result.request;
			if (!result.success)
			{
				Log.Append(RTLog.ELevel.ERROR, "{0}: {1}: {2}", request.progressText, request.value, result.errMsg);
				return;
			}

			// The user data holds the requested ids. Any id still in this set after the data loop
			// was not returned.
			HashSet<string> uids = request.userData == null ? new HashSet<string>() : new HashSet<string>((List<string>)request.userData);

			// "<LAST>" is a marker, not an id, so it must be removed before the leftover ids are
			// treated as missing.
			bool lastPage = uids.Contains("<LAST>");
			if (lastPage)
				uids.Remove("<LAST>");

			try
			{
				dynamic parsed = JsonConvert.DeserializeObject(result.page, jsonSettings);
				if (parsed == null)
				{
					Log.Append(RTLog.ELevel.ERROR, request.progressText + ": no valid JSON: " + result.page);
					return;
				}
				if (parsed.result == null || (string)parsed.result != "ok")
				{
					Log.Append(RTLog.ELevel.ERROR, string.Format("{0}: result {1}", request.progressText, (object)parsed.result));
					return;
				}

				List<string> ids = new List<string>();
				foreach (dynamic node in parsed.data)
				{
					string id = (string)node.id;
					string name = (string)node.attributes.name;
					Database.Author? author = Global.db?.GetAuthor(id);
					if (author != null)
					{
						author.name = name;
						Global.db?.SaveAuthor(author);
					}
					ids.Add(id);
					uids.Remove(id);
					pendingUnknowns.Remove(id);
					if (author != null)
					{
						SendAuthorUpdateEvent(this, new AuthorUpdateEventArgs(author, false));
					}
				}

				// Example: the request asked for {a,b,c} and the data listed a and b, so c is left
				// and its stored author, if any, is flagged deleted.
				List<string> missing = uids.ToList();
				Global.db?.RemoveFetchItems(ids);
				Global.db?.RemoveFetchItems(missing);

				foreach (string id in missing)
				{
					pendingUnknowns.Remove(id);
					Database.Author? a = Global.db?.GetAuthor(id);
					if (a != null)
					{
						Log.Append(RTLog.ELevel.WARNING, "   Removing deleted author '" + a.name + "'");
						a.deleted = true;
						Global.db?.SaveAuthor(a);
						SendAuthorUpdateEvent(this, new AuthorUpdateEventArgs(a, true));
					}
				}
			}
			catch (Exception e)
			{
				Log.Append(RTLog.ELevel.ERROR, request.progressText + ": parse error: " + e.Message);
			}

			// Reached after a parse error too, but not after a failed request, missing JSON or a
			// non-"ok" result, which return early.
			if (lastPage)
				Global.progressUpdate?.Invoke(MainForm.eProgressType.done, request.progressText, 0, 0);

			GetUnknowns();
		}

		/// <summary>
		/// Looks for attributes directly on the node first, then under node.data, and returns null
		/// if neither exists.
		/// </summary>
		static dynamic? _findAttributes(dynamic node)
		{
			if (node.attributes != null)
				return node.attributes;
			if (node.data != null)
				return node.data.attributes;
			return null;
		}
	}
}
