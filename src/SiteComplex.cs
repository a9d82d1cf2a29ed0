/*
 * Base for sites driven through a shared HttpQueue. Subclasses supply the URL builders and fetch
 * operations declared abstract here, and report results through per-call delegates or through the
 * events this class raises. Each event has a Send method that invokes it only when handlers are
 * attached, so callers need no null checks. Cancellation sets a flag and calls into the queue, and
 * clearing the flag later does not touch the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using static PoliteMangadexDL.NameFormatter;
using static PoliteMangadexDL.Database;
using static PoliteMangadexDL.Program;

namespace PoliteMangadexDL
{
    public abstract class SiteComplex
    {
        /// <summary>
        /// Given by whoever constructs the site; HttpQueueCount and Cancel forward to it.
        /// </summary>
        protected readonly HttpQueue _httpQueue;
        /// <summary>
        /// Set by Cancel and cleared only by UnCancel; subclasses can read it during long
        /// operations.
        /// </summary>
        protected bool _cancel;

        /// <summary>
        /// The event argument classes all have private setters, so handlers can read what the site
        /// reports but cannot change it.
        /// </summary>
        public class SeriesUpdateEventArgs : EventArgs
        {
            public Database.Series? series { get; private set; }
            public SeriesUpdateEventArgs(Database.Series series)
            {
                this.series = series;
            }
        }
        public class CoverUpdateEventArgs : EventArgs
        {
            public Database.Series? series { get; private set; }
            public string? url { get; private set; }
            /// <summary>
            /// The cover's image bytes travel with the event, next to the URL they came from.
            /// </summary>
            public MemoryStream? stream { get; private set; }
            public CoverUpdateEventArgs(Database.Series series, string url, MemoryStream stream)
            {
                this.series = series;
                this.url = url;
                this.stream = stream;
            }
        }
        public class ChapterUpdateEventArgs : EventArgs
        {
            public Database.Chapter chapter { get; private set; }
            public bool download { get; private set; }
            public ChapterUpdateEventArgs(Database.Chapter chapter, bool download)
            {
                this.chapter = chapter;
                this.download = download;
            }
        }
        public class FavoritesDoneEventArgs : EventArgs
        {
        }

        public class AuthorUpdateEventArgs : EventArgs
        {
            public Database.Author author { get; private set; }
            public bool deleted { get; private set; }
            public AuthorUpdateEventArgs(Database.Author author, bool deleted)
            {
                this.author = author;
                this.deleted = deleted;
            }
        }

        public class GroupUpdateEventArgs : EventArgs
        {
            public Database.Group group { get; private set; }
            public GroupUpdateEventArgs(Database.Group group)
            {
                this.group = group;
            }
        }

        public delegate void SeriesInfo_cb(Database.Series series, bool success, bool updated);
        public delegate void NewChapter_cb(Database.Chapter chapter, object? userData);
        public delegate void AbandonedAuthors_cb(HashSet<Database.Author> deleted);
        public delegate void GenericString_cb(string data, object? userData);
        public delegate void FavoriteSeries_cb(Database.Series? series, object? userData);

        /// <summary>
        /// OK and DONE are zero and one, and every other value is negative, so a test of status
        /// &lt; OK separates all the other outcomes from those two.
        /// </summary>
        public enum eChapterImageCbStatus
        {
            OK = 0, DONE = 1,
            DELETED = -1,
            RETRY = -2,
            DELAY = -3,
            NO_PAGES = -4,
            STOP_AND_RETRY = -5
        }
        /// <summary>
        /// Reports a page as pageNo out of pageTotal, together with a status and an image stream
        /// that may be null.
        /// </summary>
        public delegate void GetChapterImage_cb(eChapterImageCbStatus status, int pageNo, int pageTotal, MemoryStream? stream,
            NameFormatter.ValuesDict format, object? userData);

        public abstract string GetChapterDownloadUrl(Database.Chapter chapter);
        public abstract string GetChapterViewUrl(Database.Chapter chapter);
        public abstract string GetSeriesViewUrl(Database.Series series);
        public abstract string GetSeriesCoversUrl(Database.Series series);
        public abstract string GetSeriesInfoUrl(List<string> seriesIds);
        public abstract string GetSeriesChaptersUrl(Database.Series series, int page);
        public abstract string GetGroupsInfoUrl(List<string> groupIds);
        public abstract string GetAuthorsInfoUrl(List<string> authorsIds);
        public abstract string GetNewFavoriteChaptersUrl(int pageNo);
        public abstract string GetAllFavoriteSeriesUrl(int pageNo);
        public abstract void GetNewFavorites(bool dlNew);
        public abstract void GetSeriesInfo(List<Database.Series> series, SeriesInfo_cb cb, bool favorite);
        public abstract void GetSeriesChapters(Database.Series series, bool dlNew, NewChapter_cb cb, object? userData);
        public abstract void CheckFavoriteSeries(object userData, FavoriteSeries_cb cb);
        public abstract void RecheckKnownGroups(object userData);
        public abstract void RecheckKnownAuthors(object userData);
        public abstract void FollowSeries(Database.Series series);
        public abstract void UnfollowSeries(Database.Series series);
        public abstract void GetUnknowns();
        public abstract void FindAbandonedAuthors(object userData, AbandonedAuthors_cb cb);
        public abstract void FetchSeriesCoverImage(Database.Series series, string fullImageUrl);

        public abstract void GetChapterPages(Database.Chapter chapter, NameFormatter.ValuesDict format, GetChapterImage_cb cb, object? userData);

        /// <summary>
        /// Name and BaseUrl begin as the text "Set Me!"; because they are get-only, a subclass can
        /// change them only by overriding the properties.
        /// </summary>
        protected SiteComplex(HttpQueue queue)
        {
            this.Name = "Set Me!";
            this.BaseUrl = "Set Me!";
            this._httpQueue = queue;
        }

        protected virtual string Name { get; }

        protected virtual string BaseUrl { get; }

        /// <summary>
        /// Same rule as SiteBasic.AddDomain: a URL starting with "http" passes through, and any
        /// other loses its leading slashes and gets BaseUrl in front, so "img/1.png" becomes
        /// BaseUrl + "img/1.png".
        /// </summary>
        public virtual string GetSiteUrl(string url)
        {
            if (url.StartsWith("http") == true)
                return url;
            return BaseUrl + url.TrimStart(Global.fslashChar);
        }

        public event EventHandler<SeriesUpdateEventArgs>? SeriesUpdate_Event;
        /// <summary>
        /// Raises the event only when at least one handler is subscribed; with none, the call does
        /// nothing.
        /// </summary>
        protected void SendSeriesUpdateEvent(object sender, SeriesUpdateEventArgs e)
        {
            if (SeriesUpdate_Event != null)
                SeriesUpdate_Event(sender, e);
        }

        public event EventHandler<ChapterUpdateEventArgs>? ChapterUpdate_Event;
        public event EventHandler<FavoritesDoneEventArgs>? FavoritesDone_Event;
        public event EventHandler<GroupUpdateEventArgs>? GroupUpdate_Event;
        public event EventHandler<AuthorUpdateEventArgs>? AuthorUpdate_Event;
        public event EventHandler<CoverUpdateEventArgs>? CoverUpdate_Event;
        /// <summary>
        /// Follows the same pattern as SendSeriesUpdateEvent, but these Send methods are public, so
        /// code outside subclasses can raise them too.
        /// </summary>
        public void SendCoverUpdateEvent(object sender, CoverUpdateEventArgs e)
        {
            if (CoverUpdate_Event != null)
                CoverUpdate_Event(sender, e);
        }

        public void SendChapterUpdateEvent(object sender, ChapterUpdateEventArgs e)
        {
            if (ChapterUpdate_Event != null)
                ChapterUpdate_Event(sender, e);
        }

        public void SendFavoritesDoneEvent(object? sender, FavoritesDoneEventArgs e)
        {
            if (FavoritesDone_Event != null)
                FavoritesDone_Event(sender, e);
        }

        public void SendAuthorUpdateEvent(object sender, AuthorUpdateEventArgs e)
        {
            if (AuthorUpdate_Event != null)
                AuthorUpdate_Event(sender, e);
        }

        public void SendGroupUpdateEvent(object sender, GroupUpdateEventArgs e)
        {
            if (GroupUpdate_Event != null)
                GroupUpdate_Event(sender, e);
        }

        public int HttpQueueCount()
        {
            return _httpQueue.Count();
        }

        /// <summary>
        /// Sets the flag that subclass code reads and also tells the shared queue to cancel.
        /// </summary>
        public virtual void Cancel()
        {
            _cancel = true;
            _httpQueue.Cancel();
        }

        /// <summary>
        /// Only the flag is cleared; nothing here restarts or resets the queue after Cancel.
        /// </summary>
        public virtual void UnCancel()
        {
            _cancel = false;
        }
    }
}
