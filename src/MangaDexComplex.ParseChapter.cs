using System;
using System.Text.RegularExpressions;
using System.Linq;
using System.Web;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;

namespace PoliteMangadexDL
{
    public partial class MangaDexComplex : SiteComplex
    {
        private Database.Chapter _parseJsonChapterEntry(dynamic node, bool markFavorite, out bool isNew)
        {
            isNew = false;
            var seriesId = "";
            var groupId = "";

            dynamic attributes = _findAttributes(node);
            if (attributes == null)
            {
                Log.Append(RTLog.ELevel.WARNING, "Chapter has no attributes - ignoring.  MD API change?");
                return null;
            }

            dynamic relations = _findRelationships(node);
            string id = _findId(node);
            if (id == null)
            {
                Log.Append(RTLog.ELevel.WARNING, "Chapter has no ID - ignoring.  MD API change?");
                return null;
            }

            string chapter;
            string title;
            string volume;
            string lang;
            DateTime created;
            DateTime now = DateTime.Now;

            try
            {
                chapter = (string)attributes.chapter;
                title = (string)attributes.title ?? "";
                volume = (string)attributes.volume ?? "";
                lang = (string)attributes.translatedLanguage;
                created = attributes.updatedAt;

                // MangaDex occasionally (3/24/20) gives us future dates - filter them
                if (created > now)
                {
                    created = now;
                }

                if (relations == null)
                {
                    Log.Append(RTLog.ELevel.WARNING, $"  Chapter {id} title '{title}' has no relationship data, ignoring");
                    return null;
                }

                foreach (dynamic relation in relations)
                {
                    switch ((string)relation.type)
                    {
                        case "scanlation_group":
                            groupId = (string)relation.id;
                            break;

                        case "manga":
                            seriesId = (string)relation.id;
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Append(RTLog.ELevel.WARNING, "  couldn't parse chapter {0}: {1}", node.ToString(), e.Message);
                return null;
            }

            // If there is a group, get/create local record and check ignored flag
            Database.Group group = null;
            if (!string.IsNullOrWhiteSpace(groupId))
            {
                group = Global.db?.GetGroup(groupId);
                if (group == null)
                {
                    // Create group and fetch GUI.
                    group = new Database.Group
                    {
                        id = groupId,
                        name = "<unknown>",
                        ignore = false,
                        fake = false,
                        deleted = false,
                    };
                    FetchGroupInfo(group);
                    Global.db?.SaveGroup(group);
                    SendGroupUpdateEvent(this, new GroupUpdateEventArgs(group));
                }

                // If group is ignored, don't fetch/save chapter
                if (group.ignore)
                {
                    return null;
                }
            }

            // If our language settings don't match, ignore it
            if (Global.settings is not null && Global.settings.getLanguages is not null && !Global.settings.getLanguages.Contains(lang))
            {
                return null;
            }

            // Find series in DB, create if not
            bool needSeriesSave = false;

            Database.Series existingSeries = Global.db?.GetSeries(seriesId);
            bool fetchedSeries = false;

            if (existingSeries == null)
            {   // New series!  Create a database entry, fill in name/description/tags/authors/artists
                existingSeries = new Database.Series
                {
                    id = seriesId,
                    name = "<unknown>",
                    forceName = null,
                    lastUpdate = created,
                    favorite = markFavorite,
                    priority = Global.settings.newPri,
                    lastCheck = created,     // avoid false error messages of site changes
                };
                FetchSeriesInfo(existingSeries);

                // Only fetch chapters when new to keep this from getting too slow when doing incremental update
                GetSeriesChapters(existingSeries, Global.settings.getOldChapters, null, null);
                fetchedSeries = true;
                Log.Append(RTLog.ELevel.NORMAL, "New SERIES " + seriesId + " - fetching info");
                needSeriesSave = true;
            }

            // Update series last-updated time if this chapter is later
            if (existingSeries.lastUpdate < created)
            {
                existingSeries.lastUpdate = created;
                needSeriesSave = true;
            }

            // Periodically re-check series info in case it's updated
            if (Global.settings is not null && existingSeries.lastCheck < created - Global.settings.checkSeriesDays)
            {
                existingSeries.lastCheck = DateTime.Now;
                Global.db?.SaveSeries(existingSeries);

                if (!fetchedSeries) {
                    FetchSeriesInfo(existingSeries);
                    fetchedSeries = true;
                }
            }

            // If command-line marked it as favorite, mark series as favorite
            if (markFavorite && !existingSeries.favorite)
            {
                existingSeries.favorite = true;
                needSeriesSave = true;
            }

            // Sadly, MD removed author/artist from the search list with no replacement, so if this fansub site has them left blank
            // we have to hit the GUI for every series.  *sigh*
            CheckSeriesForBlankAuthors(existingSeries);

            // If the series is marked oneshot but this chapter doesn't look like one, clear the flag
            if (existingSeries.oneshot && title.ToLower() != "oneshot" && volume != "1" && volume != "")
            {
                existingSeries.oneshot = false;
                needSeriesSave = true;
                if (!fetchedSeries) {
                    FetchSeriesInfo(existingSeries);
                    fetchedSeries = true;
                }
            }

            // Save series if anything changed
            if (needSeriesSave)
            {
                Global.db?.SaveSeries(existingSeries);
                SendSeriesUpdateEvent(this, new SiteComplex.SeriesUpdateEventArgs(existingSeries));
            }

            // Add/update chapter in DB

            // Known read when the series' read-chapter list has it, so a new chapter is logged as such.
            bool knownRead = existingSeries.id != null && _readChapterIds.TryGetValue(existingSeries.id, out var readIds) && readIds.Contains(id);
            bool gotChapter = knownRead;
            bool needChapterSave = false;
            bool loggedInfo = false;

            Database.Chapter existingChapter = Global.db?.GetChapter(id);
            if (existingChapter == null)
            {
                existingChapter = new Database.Chapter
                {
                    id = id,
                    got = gotChapter,
                };

                Log.Append(RTLog.ELevel.OK, "  * {0} new chapter '{1} - {2}{3}{4}'{5}", Name, existingSeries.showName,
                    string.IsNullOrWhiteSpace(volume) ? "" : ("v." + volume + " "),
                    string.IsNullOrWhiteSpace(chapter) ? "" : ("c." + chapter + " "), title,
                    gotChapter ? " (already read)" : ""
                    );
                loggedInfo = true;
                needChapterSave = true;
            }
            gotChapter = existingChapter.got;

            // If we know it's read already, don't download
            if (!gotChapter && knownRead)
            {
                gotChapter = true;
            }

            // If anything changed, update chapter in DB
            if (existingChapter.title != title ||
                existingChapter.volume != volume ||
                existingChapter.chapter != chapter ||
                existingChapter.group != groupId ||
                existingChapter.series != seriesId ||
                existingChapter.language != lang ||
                existingChapter.time != created ||
                existingChapter.got != gotChapter)
            {
                existingChapter.title = title;
                existingChapter.volume = volume;
                existingChapter.chapter = chapter;
                existingChapter.group = groupId;
                existingChapter.series = seriesId;
                existingChapter.language = lang;
                existingChapter.time = created;
                existingChapter.got = gotChapter;
                needChapterSave = true;
            }

            // Flag chapter as new if it was just added or not yet read
            if (loggedInfo || !existingChapter.got)
            {
                if (group == null || !group.ignore)
                {
                    isNew = true;
                }
            }

            // Save chapter and return, if needed
            if (needChapterSave)
            {
                Global.db?.SaveChapter(existingChapter);
            }

            return existingChapter;
        }
    }
}
