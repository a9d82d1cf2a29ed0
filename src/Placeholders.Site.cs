// PLACEHOLDER until the "Site layer" issue: declarations only, so the program compiles and starts.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace PoliteMangadexDL
{
	public class MangaDexBasic : SiteBasic
	{
		public override string Name => "MangaDex";
		protected override string BaseUrl => "https://api.mangadex.org/";
		public MangaDexBasic() { client = new CurlHttpClient(Global.userAgent, BaseUrl); }
		public override bool Login(AuthCheck_cb cb) { cb("Login not written yet", false); return false; }
	}

	public partial class MangaDexComplex
	{
		private readonly JsonSerializerSettings jsonSettings = new();
		private const int apiLimit = 100;
		private readonly HashSet<string> pendingUnknowns = new();
		private readonly Dictionary<string, HashSet<string>> _readChapterIds = new();
		private readonly Dictionary<string, System.DateTime> _badServers = new();
		private static readonly Regex reServer = MyRegex();
		private static readonly MemoryStream dummyMemoryStream = new(0);
		private string req = "";

		public MangaDexComplex(HttpQueue queue) : base(queue) { }

		public override string GetChapterDownloadUrl(Database.Chapter chapter) => "";
		public override string GetChapterViewUrl(Database.Chapter chapter) => "";
		public override string GetSeriesViewUrl(Database.Series series) => "";
		public override string GetSeriesCoversUrl(Database.Series series) => "";
		public override string GetSeriesInfoUrl(List<string> seriesIds) => "";
		public override string GetSeriesChaptersUrl(Database.Series series, int page) => "";
		public override string GetGroupsInfoUrl(List<string> groupIds) => "";
		public override string GetAuthorsInfoUrl(List<string> authorsIds) => "";
		public override string GetNewFavoriteChaptersUrl(int pageNo) => "";
		public override string GetAllFavoriteSeriesUrl(int pageNo) => "";
		public override void GetUnknowns() { }
		string GetCoverImageUrl(Database.Series series, string fileName) => "";
		string GetFollowSeriesUrl(Database.Series series) => "";
		string GetSeriesChaptersReadUrl(Database.Series series) => "";
		string GetChapterServerUrl(Database.Chapter chapter) => "";
		void FetchGroupInfo(Database.Group group) { }
		void FetchAuthorInfo(Database.Author author) { }
		void FetchSeriesInfo(Database.Series series) { }
		void FetchCoverInfo(string coverId) { }
		void CheckSeriesForBlankAuthors(Database.Series series) { }
		public void ClearDbFetchItems() { }
		void SendChapterRead() { }
	}
}
