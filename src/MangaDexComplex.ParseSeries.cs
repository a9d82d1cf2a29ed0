/*
 * Turns one dynamic series JSON object into a stored Series record, creating the record when the
 * database has none and reconciling it when it does. A guarded first pass reads the title, content
 * rating, cover, author and artist relationships, and the oneshot tag; any exception there is
 * logged and the method returns null. The extracted values are then compared field by field with
 * the stored record, which may rename the series folder, fetch a cover or fetch author details
 * along the way. The record is saved and an update event raised only if some field changed, and
 * isChanged reports that same flag.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Resources;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Windows.Forms;
using static PoliteMangadexDL.Database;
using static PoliteMangadexDL.Log;
using static PoliteMangadexDL.SiteComplex;

namespace PoliteMangadexDL {
  public partial class MangaDexComplex : SiteComplex {
    #region SITECOMPLEX implementation

    private Database.Series _parseJsonSeries(dynamic jSeries, bool markFavorite, out bool isChanged) {
      isChanged = false;         // assume no
      // Set before the try so the error log still has a name if title lookup throws.
      var seriesName = "???";
      bool seriesIsH;

      var authorIds = new List<string>();
      var artistIds = new List<string>();
      // Keyed by relationship id, filled only when a relationship carries attributes; used later
      // to name new authors or correct stored names.
      var authorNames = new Dictionary<string, string>();
      string imageId = "";
      string imageFn = "";

      bool oneshot;
      try {
        // Update database from JSON (manga,title)
        seriesName = _getFirstMatchingTitle(jSeries.attributes.title) ?? jSeries.id;
        // Only the exact rating "pornographic" marks the series as H; any other rating counts as
        // not H.
        seriesIsH = jSeries.attributes.contentRating == "pornographic";

        // Find author/artist
        foreach (dynamic relationship in  jSeries.relationships) {
          // Other relationship types are ignored; if several cover_art entries appear, the last
          // one wins.
          switch ((string)relationship.type) {
          case "cover_art":
            imageId = relationship.id;
            // Guessing filename isn't reliable
            if (relationship.attributes != null) {
              imageFn = relationship.attributes.fileName;
            }
            break;
          case "artist":
            artistIds.Add((string)relationship.id);
            if (relationship.attributes != null) {
              // Artists and authors share one name map, so an id listed in both roles keeps
              // whichever name came last.
              authorNames[(string)relationship.id] = (string)relationship.attributes.name;
            }
            break;
          case "author":
            authorIds.Add((string)relationship.id);
            if (relationship.attributes != null) {
              authorNames[(string)relationship.id] = (string)relationship.attributes.name;
            }
            break;
          }
        }
        //tags
        var tags = jSeries.attributes.tags;
        oneshot = false;
        if (tags != null) {
          foreach (var tag in tags) {
            // The scan stops at the first tag whose id equals this fixed value.
            if (tag.id == "0234a31e-a729-4e28-9d6a-3f87c4966b9e") { oneshot = true; break; }
          }
        }
      } catch (Exception bug) {
        // Any failure while reading the JSON, such as a missing member on the dynamic object, ends
        // up here.
        Log.Append(RTLog.ELevel.ERROR, "No data for {0}: {1}", seriesName, bug.Message);

        // no normal field, return nothing
        return null;
      }

      // Check if series exists in database
      bool doSave = false;
      var dbSeries = Global.db?.GetSeries((string)jSeries.id);
      // Changed or new?
      if (dbSeries == null) {
        // A new record is built only when settings exist, because its starting priority comes from
        // them.
        if (Global.settings != null) {
          dbSeries = new Series {
            id = (string)jSeries.id,
            name = seriesName,
            forceName = null,
            lastUpdate = DateTime.MinValue,
            favorite = markFavorite,
            priority = (seriesIsH) ? Global.settings.newPriH : Global.settings.newPri,
            h = seriesIsH,
            lastCheck = DateTime.Now,
            oneshot = oneshot
          };
        }
        Log.Append(RTLog.ELevel.NORMAL, "{0} New SERIES {1} {2}", Name, dbSeries.id ?? "???", dbSeries.showName);
        doSave = true;
      }

      // Fake for now
      if (authorIds.Count == 0 && artistIds.Count == 0) {
        // A series with neither author nor artist gets the placeholder author "0", which is
        // created once and then reused.
        var a = Global.db?.GetAuthor("0");
        if (a == null) {
          a = new Author() {
            id = "0", name = "none"
          };
          Global.db?.SaveAuthor(a);
        }
        authorIds.Add(a.id);
      }

      // Check favorite status
      if (markFavorite && !dbSeries.favorite) {
        dbSeries.favorite = markFavorite;
        doSave = true;
      }

      if (oneshot != dbSeries.oneshot) {
        if (!oneshot) {
          Log.Append(RTLog.ELevel.NORMAL, $"   {dbSeries.showName} was tagged a oneshot, now is not");
        } else {
          Log.Append(RTLog.ELevel.NORMAL, $"   {dbSeries.showName} is tagged as a oneshot");
        }
        dbSeries.oneshot = oneshot;
        doSave = true;
      }

      // Seems like we don't know im H or not yet
      if (seriesIsH != dbSeries.h) {
        // A record with a real name only gets a warning, while one whose name is blank or
        // "<unknown>" takes the default priority for its new rating.
        if (!string.IsNullOrWhiteSpace(dbSeries.name) && dbSeries.name != "<unknown>") {
          Log.Append(RTLog.ELevel.WARNING, "{0} changed to {1}H", dbSeries.showName, (seriesIsH) ? "" : "not ");
        } else {
          // Use defaults
          dbSeries.priority = (seriesIsH) ? Global.settings.newPriH : Global.settings.newPri;
        }
        // The folder callback runs before h changes and is passed the new flag.
        Global.renameSeriesFolder?.Invoke(dbSeries, dbSeries.showName, seriesIsH);
        dbSeries.h = seriesIsH;
        doSave = true;
      }

      // Check name change
      if (dbSeries.name != seriesName) {
        // With a forced name the stored name still follows the source, warning once through
        // nameWarn, but the folder is not renamed.
        if (!string.IsNullOrWhiteSpace(dbSeries.forceName)) {
          // ignore name change - use new forced name
          if (!string.IsNullOrWhiteSpace(dbSeries.name) && dbSeries.name != "<unknown>") {
            if (!dbSeries.nameWarn) {
              Log.Append(RTLog.ELevel.WARNING, "Series name {2}' -> '{3}' - IGNORING (forced name)", Name, jSeries.id, dbSeries.name, seriesName);
              dbSeries.nameWarn = true;
            }
            dbSeries.name = seriesName;
            doSave = true;
          }
        } else {
          // With noNameChanges set, a named record keeps its old name and warns once, while an
          // unnamed record takes the new name.
          if (Global.settings != null && Global.settings.noNameChanges) {
            // ignore name change
            if (!string.IsNullOrWhiteSpace(dbSeries.name) && dbSeries.name != "<unknown>") {
              if (!dbSeries.nameWarn) {
                Log.Append(RTLog.ELevel.WARNING, "Series name '{2}' -> '{3}' - IGNORING (Options->Advanced)", Name, jSeries.id, dbSeries.name, seriesName);
                dbSeries.nameWarn = true;
                doSave = true;
              }
            } else {
              dbSeries.name = seriesName;
              doSave = true;
            }
          } else {
            // change name
            if (!string.IsNullOrWhiteSpace(dbSeries.name) && dbSeries.name != "<unknown>") {
              Log.Append(RTLog.ELevel.WARNING, "Series name '{2}' -> '{3}'", Name, jSeries.id, dbSeries.name, seriesName);
            }
            // The folder is renamed before the name field changes, so the callback sees the record
            // with its old name alongside the new one.
            Global.renameSeriesFolder?.Invoke(dbSeries, seriesName, dbSeries.h);
            dbSeries.name = seriesName;
            doSave = true;
          }
        }
      }

      // Check series cover image
      if (Global.settings != null && Global.settings.showCovers && !dbSeries.fixedImage) {
        if (!dbSeries.h || Global.settings.showCoversH) {
          if (!dbSeries.oneshot || Global.settings.showCoversOneshot) {
            // The record is saved right away with the new image id before the cover is fetched. A
            // known filename gives the URL directly; otherwise cover info is requested by id.
            if (dbSeries.imageId != "<unknown>" && dbSeries.imageId != imageId) {
              dbSeries.imageId = imageId;
              Global.db?.SaveSeries(dbSeries);
              // We want to load just filename, not all
              if (!string.IsNullOrWhiteSpace(imageFn)) {
                var u = GetCoverImageUrl(dbSeries, imageFn);
                FetchSeriesCoverImage(dbSeries, u);
              } else {
                FetchCoverInfo(imageId);
              }
              doSave = true;
            }
          }
        }
      }

      // Updated on every call, but this alone does not set doSave.
      dbSeries.lastCheck = DateTime.Now;

      // Check authors/artists if need update
      var aLists = new List<List<string>>();
      aLists.Add(artistIds);
      aLists.Add(authorIds);
      // Artists are processed before authors.
      foreach (var aList in aLists) {
        foreach (var aId in aList) {
          var dbAuthor = Global.db?.GetAuthor(aId);
          if (dbAuthor == null) {
            // A new author takes its name from the relationship if one was given; otherwise it is
            // saved as "<unknown>" and its details are fetched separately.
            var fnd = authorNames.TryGetValue(aId, out var foundName);
            dbAuthor = new Author {
              id = aId,
              name = (fnd) ? foundName : "<unknown>",
              favorite = false
            };
            Global.db?.SaveAuthor(dbAuthor);
            if (!fnd) {
              FetchAuthorInfo(dbAuthor);
            }
          } else {
            // Check name
            if (authorNames.TryGetValue(aId, out var foundName) && foundName != dbAuthor.name) {
              dbAuthor.name = foundName;
              Global.db?.SaveAuthor(dbAuthor);
            }
          }
        }
      }

      // Check authors
      if (!authorIds.SequenceEqual(dbSeries.authors) ||
          !artistIds.SequenceEqual(dbSeries.artists)) {
        // SequenceEqual compares order too, so the same ids in a new order count as a change.
        dbSeries.authors = authorIds;
        dbSeries.artists = artistIds;
        doSave = true;
      }

      // Without a change, nothing is saved here and no update event is raised.
      if (doSave) {
        Global.db?.SaveSeries(dbSeries);
        // Call event to update UI (Main Campaign Browser if this campaign)
        SendSeriesUpdateEvent(this, new SeriesUpdateEventArgs(dbSeries));
      }
      isChanged = doSave;
      return dbSeries;
    }
    #endregion
  }
}
