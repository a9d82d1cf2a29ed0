/*
 * Tests the site layer without a window: one MangaDexBasic wrapped in an HttpQueue feeds a
 * MangaDexComplex, all talking to the StandIn site. The constructor installs
 * TestSupport.PumpedContext as the thread's synchronization context, so callbacks posted by the
 * site layer are run on the test thread by the WaitFor helpers. Dispose restores the earlier
 * context and closes the global database. Most tests log in through _basic first. They then start
 * an operation and wait either on a flag set from an event or callback, or on the site layer going
 * idle.
 */
namespace PoliteMangadexDL.Tests
{
    /// <summary>
    /// The site layer as the main window joins it: MangaDexBasic, its HttpQueue and MangaDexComplex,
    /// against the stand-in site with site-data.json.
    /// </summary>
    public class SiteTests : IDisposable
    {
        private const string Series1 = "aaaa0001-0000-4000-8000-000000000001", Series2 = "aaaa0002-0000-4000-8000-000000000002";
        private readonly StandIn _site = new("site-data.json");
        /// <summary>
        /// The tests change these settings' fields directly, and the logins below show that _basic
        /// sees those changes.
        /// </summary>
        private readonly Settings _settings = StandIn.NewSettings();
        private readonly MangaDexBasic _basic = new();
        private readonly MangaDexComplex _mangadex;
        /// <summary>
        /// Kept so that Dispose can put back the context that was current before.
        /// </summary>
        private readonly SynchronizationContext? _context = SynchronizationContext.Current;

        public SiteTests()
        {
            // The site's answers come back on this thread, as they come back on the main window's
            // (WaitFor runs them); from worker threads they would share the database with it.
            SynchronizationContext.SetSynchronizationContext(TestSupport.PumpedContext.Active = new());
            _mangadex = new MangaDexComplex(new HttpQueue(_basic));
        }

        public void Dispose()
        {
            _site.Dispose();
            TestSupport.PumpedContext.Active = null;
            SynchronizationContext.SetSynchronizationContext(_context);
            Global.db.Close();
            Global.db = null;
        }

        /// <summary>
        /// Waits until nothing is queued or in flight and no fetch items are left to look up.
        /// </summary>
        private void _waitForUnknowns() => TestSupport.WaitForIdle(_mangadex, () => Global.db.GetAllFetchItems().Count == 0);

        [Fact]
        public void LoginGetsTokensAndAWrongPasswordIsRefused()
        {
            var said = new List<(string, bool)>();
            Assert.True(_basic.Login((info, ok) => said.Add((info, ok))));
            Assert.False(string.IsNullOrEmpty(_settings.authToken));
            // The last report passed to the callback carries the login's outcome as its flag.
            Assert.True(said.Last().Item2);

            _settings.password = "wrong";
            // The refresh token is blanked too, so only the wrong password is left to log in with.
            _settings.refreshToken = "";
            Assert.False(_basic.Login((info, ok) => said.Add((info, ok))));
            Assert.False(said.Last().Item2);
        }

        [Fact]
        public void ExpiredTokenIsRenewedAndTheRequestTriedAgain()
        {
            Assert.True(_basic.Login((_, _) => { }));
            _settings.authToken = "expired";
            // DoGet renews the expired token and repeats the request, so the caller gets the
            // followed-series page and never sees the refusal.
            var (status, page) = _basic.DoGet("user/follows/manga?limit=10&offset=0");
            Assert.Equal(System.Net.HttpStatusCode.OK, status);
            Assert.Contains(Series1, page);
            Assert.NotEqual("expired", _settings.authToken);
        }

        [Fact]
        public void FindNewStoresSeriesChaptersGroupsAndAuthors()
        {
            Assert.True(_basic.Login((_, _) => { }));
            bool done = false;
            var queued = new List<string>();
            _mangadex.FavoritesDone_Event += (_, _) => done = true;
            _mangadex.ChapterUpdate_Event += (_, e) => { if (e.download) queued.Add(e.chapter.id); };
            _mangadex.GetNewFavorites(dlNew: true);
            // FavoritesDone only marks the end of the favorites pass; groups and authors can still
            // be under lookup, hence the second wait.
            TestSupport.WaitFor(() => done);
            _waitForUnknowns();

            Assert.Equal("First Light", Global.db.GetSeries(Series1)?.name);
            Assert.Equal("Second Wind", Global.db.GetSeries(Series2)?.name);
            // Series3 is not followed, so it is not stored.
            Assert.Null(Global.db.GetSeries("aaaa0003-0000-4000-8000-000000000003"));
            Assert.Equal(["eeee0001-0000-4000-8000-000000000001", "eeee0002-0000-4000-8000-000000000002", "eeee0003-0000-4000-8000-000000000003"],
                Global.db.GetAllChaptersForSeries(Series1).Select(c => c.id).OrderBy(id => id));
            Assert.Equal("Alpha Scans", Global.db.GetGroup("bbbb0001-0000-4000-8000-000000000001")?.name);
            Assert.Equal("Beta Team", Global.db.GetGroup("bbbb0002-0000-4000-8000-000000000002")?.name);
            Assert.Equal("Writer One", Global.db.GetAuthor("cccc0001-0000-4000-8000-000000000001")?.name);
            Assert.Equal("Painter Two", Global.db.GetAuthor("cccc0002-0000-4000-8000-000000000002")?.name);
            Assert.Equal(["cccc0002-0000-4000-8000-000000000002"], Global.db.GetSeries(Series1)!.artists);
            // With dlNew true, new chapters come back flagged for download, and this one must be
            // among them.
            Assert.Contains("eeee0004-0000-4000-8000-000000000004", queued);
            // The newest chapter's time becomes the last check time.
            Assert.Equal(new DateTime(2026, 3, 9, 10, 0, 0, DateTimeKind.Utc), _settings.lastTime.ToUniversalTime());
        }

        [Fact]
        public void FollowAndUnfollowReachTheSite()
        {
            Assert.True(_basic.Login((_, _) => { }));
            var series = new Database.Series { id = "aaaa0003-0000-4000-8000-000000000003", name = "Not Followed" };
            _mangadex.FollowSeries(series);
            _mangadex.UnfollowSeries(new Database.Series { id = Series2, name = "Second Wind" });
            TestSupport.WaitForIdle(_mangadex);

            string state = _site.State();
            Assert.Contains("aaaa0003-0000-4000-8000-000000000003", state.Substring(0, state.IndexOf("\"read\"")));
            Assert.DoesNotContain(Series2, state.Substring(0, state.IndexOf("\"read\"")));
        }

        [Fact]
        public void ChapterTheSiteNoLongerHasIsReportedDeleted()
        {
            Assert.True(_basic.Login((_, _) => { }));
            var statuses = new List<SiteComplex.eChapterImageCbStatus>();
            var chapter = new Database.Chapter { id = "eeee0003-0000-4000-8000-000000000003", series = Series1 };
            // Only the status is kept from each callback.
            _mangadex.GetChapterPages(chapter, new NameFormatter.ValuesDict(), (status, _, _, _, _, _) => statuses.Add(status), null);
            TestSupport.WaitFor(() => statuses.Count > 0);
            Assert.Equal([SiteComplex.eChapterImageCbStatus.DELETED], statuses);
        }

        [Fact]
        public void PagesAMirrorRefusesComeFromTheMainServerAndOnlyImagesAreHandedOn()
        {
            // Chapter 7's at-home mirror answers every page with 503.
            Assert.True(_basic.Login((_, _) => { }));
            var got = new List<(SiteComplex.eChapterImageCbStatus, int, bool)>();
            var chapter = new Database.Chapter { id = "eeee0004-0000-4000-8000-000000000004", series = Series2 };
            _mangadex.GetChapterPages(chapter, new NameFormatter.ValuesDict(),
                (status, page, _, stream, _, _) => got.Add((status, page, stream!.ToArray().Take(4).SequenceEqual(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }))), null);
            TestSupport.WaitFor(() => got.Any(g => g.Item1 == SiteComplex.eChapterImageCbStatus.DONE));
            // Also waits for the read mark that the site records for the chapter.
            TestSupport.WaitFor(() => _site.State().Contains(chapter.id));
            TestSupport.WaitForIdle(_mangadex);

            var ok = SiteComplex.eChapterImageCbStatus.OK;
            // All three pages arrive in order, then DONE with page 0 and no image.
            Assert.Equal([(ok, 1, true), (ok, 2, true), (ok, 3, true), (SiteComplex.eChapterImageCbStatus.DONE, 0, false)], got);
        }

        [Fact]
        public void ResponseHeadersComeBackWithTheResponse()
        {
            using var client = new CurlHttpClient("test", _site.Url);
            // The status comes back as an int, and the headers as a dictionary keyed by header
            // name.
            var (status, _, headers) = client.DoGetAndPostLibCurl(_site.Url + "/_state", "");
            Assert.Equal(200, status);
            Assert.StartsWith("application/json", headers["Content-Type"]);
        }

        [Fact]
        public void GroupMissingFromABatchIsMarkedDeleted()
        {
            // A placeholder name that the recheck must replace with the site's name.
            var known = new Database.Group { id = "bbbb0001-0000-4000-8000-000000000001", name = "<unknown>" };
            var gone = new Database.Group { id = "bbbb0009-0000-4000-8000-000000000009", name = "Vanished" };
            Global.db.SaveGroup(known);
            Global.db.SaveGroup(gone);
            _mangadex.RecheckKnownGroups(null);
            _waitForUnknowns();

            Assert.Equal("Alpha Scans", Global.db.GetGroup(known.id)?.name);
            Assert.False(Global.db.GetGroup(known.id)!.deleted);
            // A group the site did not return is kept and flagged as deleted, not removed.
            Assert.True(Global.db.GetGroup(gone.id)!.deleted);
        }
    }
}
