// What .NET Framework 4.8 lacks and the Polyfill package does not give: used by Global.cs,
// Program.cs and the two [GeneratedRegex] methods, whose implementing parts repeat their patterns.
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace PoliteMangadexDL
{
	internal enum HighDpiMode
	{
		DpiUnaware,
		SystemAware,
		PerMonitor,
		PerMonitorV2,
		DpiUnawareGdiScaled
	}

	internal static class NetFxCompat
	{
		extension(string)
		{
			public static string Concat(ReadOnlySpan<char> a, ReadOnlySpan<char> b) => a.ToString() + b.ToString();
		}

		// DPI awareness of a .NET Framework program is set in its manifest; unaware is the
		// default there, so nothing is left to do at run time.
		extension(Application)
		{
			public static bool SetHighDpiMode(HighDpiMode mode) => mode == HighDpiMode.DpiUnaware;
		}
	}

	internal static partial class StringToDoubleForSort
	{
		private static readonly Regex _leadingNumberRegex = new(@"^[0-9]*\.?[0-9]+", RegexOptions.Compiled);

		private static partial Regex LeadingNumberRegex() => _leadingNumberRegex;
	}

	public partial class MangaDexComplex
	{
		// A new instance each call: reServer keeps the one it gets, and its initialiser may run before a static
		// field of this file is set.
		private static partial Regex ServerHostRegex() => new("https?://(.*?)/", RegexOptions.Compiled);
	}
}

namespace System.Text.RegularExpressions
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
	internal sealed class GeneratedRegexAttribute(string pattern, RegexOptions options) : Attribute
	{
		public string Pattern { get; } = pattern;
		public RegexOptions Options { get; } = options;
	}
}
