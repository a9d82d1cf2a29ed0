using System;
using System.IO;

namespace PoliteMangadexDL
{
	/// <summary>
	/// Appends unhandled exceptions to exceptions.log beside the database, or beside the program
	/// when no database is known.
	/// </summary>
	public static class ExceptionLogger
	{
		public const string FileName = "exceptions.log";

		public static string LogPath()
		{
			string? dir = string.IsNullOrEmpty(Global.dbFile) ? null : Path.GetDirectoryName(Global.dbFile);
			return Path.Combine(string.IsNullOrEmpty(dir) ? VersionInfo.GetAppPath() : dir, FileName);
		}

		public static void Append(Exception ex)
		{
			try
			{
				File.AppendAllText(LogPath(), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {VersionInfo.GetVersionString("PMDL", true)}\r\n" +
					$"Last URL: {Global.lastUrl}\r\n{ex}\r\n\r\n");
			}
			catch (Exception)
			{
				// Nowhere left to report it.
			}
		}
	}
}
