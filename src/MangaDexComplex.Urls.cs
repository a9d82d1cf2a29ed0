/*
 * Builds every MangaDex address the downloader requests. Server bases pass through _address, so
 * one environment variable can redirect them all. Most builders return paths relative to ApiUrl,
 * while view links use WebUrl and cover images use UploadsUrl. Queries share helpers for ids,
 * languages and paging.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PoliteMangadexDL
{
	// Defines stuff peculiar to Mangadex
	public partial class MangaDexComplex : SiteComplex
	{
		/// <summary>
		/// The environment variable PMDL_SITE (e.g. http://127.0.0.1:5080) points every server
		/// address below at one local stand-in site; unset, the real addresses are used.
		/// </summary>
		public const string SiteEnvVar = "PMDL_SITE";

		/// <summary>
		/// Read on every property access, so setting or clearing the variable takes effect at once;
		/// trimming a trailing slash keeps exactly one slash before standInPath.
		/// </summary>
		private static string _address(string standInPath, string real)
		{
			string? site = Environment.GetEnvironmentVariable(SiteEnvVar);
			return string.IsNullOrWhiteSpace(site) ? real : site.TrimEnd('/') + "/" + standInPath;
		}

		public static string ApiUrl => _address("api/", "https://api.mangadex.org/");
		public static string AuthUrl => _address("auth/realms/mangadex/protocol/openid-connect/token", "https://auth.mangadex.org/realms/mangadex/protocol/openid-connect/token");
		public static string UploadsUrl => _address("uploads/", "https://uploads.mangadex.org/");
		public static string UpdateUrl => _address("pmd/", "https://selnotro.example/pmd/");
		public const string WebUrl = "https://mangadex.org/";

		/// <summary>
		/// Asks for every rating, so the queries that include it are not narrowed by rating.
		/// </summary>
		private const string AllContentRatings = "contentRating[]=safe&contentRating[]=suggestive&contentRating[]=erotica&contentRating[]=pornographic";

		protected override string Name => "MangaDex";
		protected override string BaseUrl => ApiUrl;

		/// <summary>
		/// Escapes each id and repeats ids[] once per id: for ids a and b it gives
		/// ids[]=a&amp;ids[]=b.
		/// </summary>
		private static string _ids(List<string> ids) => string.Join("&", ids.Select(id => "ids[]=" + Uri.EscapeDataString(id)));

		/// <summary>
		/// Falls back to English when settings or its language list is null; each code becomes one
		/// translatedLanguage[] parameter.
		/// </summary>
		private static string _languages() =>
			string.Join("&", (Global.settings?.getLanguages ?? ["en"]).Select(l => "translatedLanguage[]=" + Uri.EscapeDataString(l)));

		// Pages are counted from 1.
		private static string _page(int pageNo) => $"limit={apiLimit}&offset={(pageNo - 1) * apiLimit}";

		public override string GetChapterDownloadUrl(Database.Chapter chapter) => $"chapter/{chapter.id}";
		public override string GetChapterViewUrl(Database.Chapter chapter) => $"{WebUrl}chapter/{chapter.id}";
		public override string GetSeriesViewUrl(Database.Series series) => $"{WebUrl}title/{series.id}";
		public override string GetSeriesCoversUrl(Database.Series series) => $"cover?limit={apiLimit}&manga[]={series.id}";
		public override string GetSeriesInfoUrl(List<string> seriesIds) =>
			$"manga?limit={apiLimit}&{_ids(seriesIds)}&{AllContentRatings}&includes[]=cover_art&includes[]=author&includes[]=artist";
		/// <summary>
		/// Page n starts at offset (n - 1) * apiLimit, so page 3 skips two full pages; the feed
		/// callback keeps raising the page until one returns fewer than apiLimit entries.
		/// </summary>
		public override string GetSeriesChaptersUrl(Database.Series series, int page) =>
			$"manga/{series.id}/feed?{_page(page)}&{_languages()}&{AllContentRatings}&order[volume]=asc&order[chapter]=asc";
		public override string GetGroupsInfoUrl(List<string> groupIds) => $"group?limit={apiLimit}&{_ids(groupIds)}";
		public override string GetAuthorsInfoUrl(List<string> authorsIds) => $"author?limit={apiLimit}&{_ids(authorsIds)}";
		private string GetCoversInfoUrl(List<string> coverIds) => $"cover?limit={apiLimit}&{_ids(coverIds)}";
		// Newest first, so paging can stop at the last check time.
		public override string GetNewFavoriteChaptersUrl(int pageNo) =>
			$"user/follows/manga/feed?{_page(pageNo)}&{_languages()}&{AllContentRatings}&order[updatedAt]=desc";
		/// <summary>
		/// Unlike the chapter feeds, this adds no language or content-rating filter.
		/// </summary>
		public override string GetAllFavoriteSeriesUrl(int pageNo) =>
			$"user/follows/manga?{_page(pageNo)}&includes[]=cover_art&includes[]=author&includes[]=artist";
		/// <summary>
		/// Absolute on UploadsUrl rather than relative to the API.
		/// </summary>
		private string GetCoverImageUrl(Database.Series series, string fileName) => $"{UploadsUrl}covers/{series.id}/{fileName}";
		private string GetFollowSeriesUrl(Database.Series series) => $"manga/{series.id}/follow";
		private string GetSeriesChaptersReadUrl(Database.Series series) => $"manga/{series.id}/read";
		private string GetChapterServerUrl(Database.Chapter chapter) => $"at-home/server/{chapter.id}";
	}
}
