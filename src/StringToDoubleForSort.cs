/*
 * Pulls the leading decimal number out of a string so text can sort numerically, and returns -1
 * for blank input or text that does not start with a number.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace PoliteMangadexDL;

internal static partial class StringToDoubleForSort
{
    [GeneratedRegex(@"^[0-9]*\.?[0-9]+", RegexOptions.Compiled)]
    private static partial Regex LeadingNumberRegex();

    public static double Parse(string? str)
    {
        if (string.IsNullOrWhiteSpace(str))
        {
            return -1;
        }

        Match match = LeadingNumberRegex().Match(str);

        // For example, "12.5abc" gives 12.5 and ".5" gives 0.5.
        return match.Success && double.TryParse(match.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result)
            ? result
            : -1;
    }
}
