using Microsoft.Win32;

namespace PoliteMangadexDL
{
	public static class EnvironmentHelper
	{
		/// <summary>
		/// Wine keeps its own key in the (emulated) registry.
		/// </summary>
		public static bool IsWine()
		{
			try
			{
				using RegistryKey? key = Registry.CurrentUser.OpenSubKey(@"Software\Wine");
				return key != null;
			}
			catch (System.Exception)
			{
				return false;
			}
		}
	}
}
