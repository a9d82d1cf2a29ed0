using System;
using System.IO;
using System.Reflection;

namespace PoliteMangadexDL
{
	/// <summary>
	/// The program's version, from the assembly version the project file sets.
	/// </summary>
	public static class VersionInfo
	{
		public static Version? GetVersion()
		{
			return Assembly.GetExecutingAssembly().GetName().Version;
		}

		/// <summary>
		/// "PMDL v7.2.0" (window title), or with alternate the full "PMDL 7.2.0.0" (about box, crash
		/// report). Without a name only the version number is given.
		/// </summary>
		public static string GetVersionString(string appName = "", bool alternate = false)
		{
			Version v = GetVersion() ?? new Version(0, 0, 0, 0);
			string version = alternate ? v.ToString() : $"v{v.Major}.{v.Minor}.{v.Build}";
			return string.IsNullOrEmpty(appName) ? version.TrimStart('v') : $"{appName} {version}";
		}

		public static string GetAppPath()
		{
			return AppDomain.CurrentDomain.BaseDirectory;
		}

		public static bool CanWriteToAppPath()
		{
			try
			{
				string test = Path.Combine(GetAppPath(), $"write-test-{Guid.NewGuid():N}.tmp");
				File.WriteAllText(test, "");
				File.Delete(test);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
