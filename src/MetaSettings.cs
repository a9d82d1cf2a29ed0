using System.Configuration;

namespace PoliteMangadexDL
{
	/// <summary>
	/// Settings read before any database is open, from the appSettings of the program's .config
	/// file.
	/// </summary>
	public static class MetaSettings
	{
		public static readonly string dbFile = ConfigurationManager.AppSettings["dbFile"] ?? "";
	}
}
