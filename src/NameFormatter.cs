/*
 * Turns a name pattern and a set of values into a name in two steps. Parse splits the pattern into
 * parts, each either plain text or a brace group holding text before, one variable, a pad width
 * and text after. Format then walks those parts with a ValuesDict: plain text is always written,
 * and a group only when its value is non-blank and not ignored. Pad zero-fills numbers. Parse must
 * run, through the constructor or directly, before Format. A pattern that fails to parse throws
 * NameFormatterException and leaves no parts and IsValid false, so Format then returns an empty
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace PoliteMangadexDL
{
    /// <summary>
    /// Turns a name pattern such as <c>{%s}\{%s}{ v%02v}{ c%03c}</c> into a name from a set of values. Text outside
    /// braces is written as it is; a brace group holds text and one variable and is written only when that variable
    /// has a value; a group holding only a name (<c>{pri}</c>) is replaced by that value.
    /// </summary>
    public class NameFormatter
    {
        public class NameFormatterException : Exception
        {
            public NameFormatterException(string message) : base(message) { }
        }

        public enum eVariable
        {
            series, HSeries, volume, chapter, title, langAbbrev, langFull, date, time, authors, group, extension, page,
            priority, filename
        }

        public class ValuesDict
        {
            /// <summary>
            /// A variable never set reads as null, which Format treats the same as a blank value.
            /// </summary>
            private readonly Dictionary<eVariable, string?> _values = new();

            public string? this[eVariable variable]
            {
                get => _values.TryGetValue(variable, out string? value) ? value : null;
                set => _values[variable] = value;
            }
        }

        /// <summary>Leaves out the page number and extension, giving the chapter's name rather than a page's.</summary>
        public static readonly HashSet<eVariable> notPageIgnore = [eVariable.page, eVariable.extension];

        // Key (one letter after '%', or a name alone in braces), variable, help text.
        private static readonly (string key, eVariable variable, string help)[] _keys =
        [
            ("s", eVariable.series, "series name"),
            ("h", eVariable.HSeries, "\"H\" for an H series"),
            ("v", eVariable.volume, "volume"),
            ("c", eVariable.chapter, "chapter"),
            ("t", eVariable.title, "chapter title"),
            ("p", eVariable.page, "page number"),
            ("e", eVariable.extension, "file extension, with its dot"),
            ("g", eVariable.group, "group"),
            ("a", eVariable.authors, "authors and artists"),
            ("l", eVariable.langAbbrev, "language code"),
            ("L", eVariable.langFull, "language name"),
            ("d", eVariable.date, "chapter date"),
            ("T", eVariable.time, "chapter time"),
            ("pri", eVariable.priority, "series priority (command)"),
            ("filename", eVariable.filename, "saved file (command)"),
        ];

        /// <summary>
        /// Built from _keys, so a new key shows up here by itself. One-letter keys are listed as %X
        /// and longer keys as {name}.
        /// </summary>
        public static readonly string[] NameHelp =
        [
            @"Text outside { } is written as it is; \ starts a folder.",
            "{text%Xtext} is written only when variable X has a value, e.g. { v%v}.",
            "%03c or %3c pads a number with zeros to 3 places (005); text such as Extra is not padded.",
            "A decimal number (5.5 -> 005.5) is padded only when chapter initial pad is on.",
            "One variable per { }. Variables:",
            .. _keys.Where(k => k.key.Length == 1).Select(k => $"  %{k.key}  {k.help}"),
            "Command names:",
            .. _keys.Where(k => k.key.Length > 1).Select(k => $"  {{{k.key}}}  {k.help}"),
        ];

        /// <summary>
        /// The whole value must be digits with an optional fraction: "5.5" gives groups "5" and
        /// ".5", while "Extra" or "5a" do not match and are never padded.
        /// </summary>
        private static readonly Regex _number = new(@"^(\d+)(\.\d+)?$");

        // Parsed pattern: text before the variable, the variable (none for plain text), pad width, text after.
        private List<(string before, eVariable? variable, int width, string after)> _parts = [];

        public bool IsValid { get; private set; }

        /// <summary>
        /// With no format nothing is parsed, so IsValid stays false and Format returns "".
        /// </summary>
        public NameFormatter(string? format = null)
        {
            if (format != null)
                Parse(format);
        }

        public void Parse(string format)
        {
            // Cleared first so that a throw below leaves the formatter empty and invalid rather
            // than holding the previous pattern.
            _parts = [];
            IsValid = false;
            List<(string, eVariable?, int, string)> parts = [];
            int i = 0;
            while (i < format.Length)
            {
                // Finds the next brace of either kind. A '}' found first has no opening brace, and
                // finding none means the rest is plain text.
                int open = format.IndexOfAny(['{', '}'], i);
                if (open < 0)
                    open = format.Length;
                else if (format[open] == '}')
                    throw Error("'}' without '{'", open);
                if (open > i)
                    parts.Add((format.Substring(i, open - i), null, 0, ""));
                if (open == format.Length)
                    break;
                // The group ends at the very next brace, so a '{' here means a nested group, which
                // is refused.
                int close = format.IndexOfAny(['{', '}'], open + 1);
                if (close < 0)
                    throw Error("'{' is not closed", open);
                if (format[close] == '{')
                    throw Error("'{' inside { }", close);
                parts.Add(ParseGroup(format, open + 1, close));
                i = close + 1;
            }
            _parts = parts;
            IsValid = true;
        }

        /// <summary>
        /// For " v%02v" (start just after '{'), pct is 2, the digits "02" give width 2 and the
        /// letter 'v' gives volume, returning (" v", volume, 2, ""). A group without '%' must be a
        /// multi-letter name such as {pri}, which has no surrounding text.
        /// </summary>
        private static (string, eVariable?, int, string) ParseGroup(string format, int start, int end)
        {
            string text = format.Substring(start, end - start);
            int pct = text.IndexOf('%');
            if (pct < 0)
            {
                var named = _keys.FirstOrDefault(k => k.key.Length > 1 && k.key == text);
                if (named.key == null)
                    throw Error($"unknown name {{{text}}}", start - 1);
                return ("", named.variable, 0, "");
            }
            if (text.IndexOf('%', pct + 1) >= 0)
                throw Error("two variables in one { }", start - 1);
            int j = pct + 1;
            while (j < text.Length && char.IsDigit(text[j]))
                j++;
            if (j == text.Length)
                throw Error("'%' without a variable letter", start + pct);
            int width = 0;
            // Width is parsed only when digits follow '%', so "%0c" fails the range check while
            // "%c" keeps width 0, meaning no padding.
            if (j > pct + 1 && (!int.TryParse(text.Substring(pct + 1, j - pct - 1), out width) || width < 1 || width > 99))
                throw Error("pad width must be 1 to 99", start + pct);
            var letter = _keys.FirstOrDefault(k => k.key.Length == 1 && k.key[0] == text[j]);
            if (letter.key == null)
                throw Error($"unknown variable %{text[j]}", start + j);
            return (text.Substring(0, pct), letter.variable, width, text.Substring(j + 1));
        }

        /// <summary>
        /// Positions are counted from 0 internally and shown from 1.
        /// </summary>
        private static NameFormatterException Error(string message, int index)
            => new($"Name pattern: {message} at character {index + 1}");

        /// <summary>
        /// A blank or ignored value drops the whole group, along with its text. For example, "{%s}{
        /// v%02v}{ c%03c}" with series "X", volume "3" and no chapter gives "X v03".
        /// </summary>
        public string Format(ValuesDict values, HashSet<eVariable>? ignore)
        {
            StringBuilder sb = new();
            foreach (var (before, variable, width, after) in _parts)
            {
                if (variable is not eVariable v)
                {
                    sb.Append(before);
                    continue;
                }
                string? value = values[v];
                if (string.IsNullOrWhiteSpace(value) || ignore?.Contains(v) == true)
                    continue;
                sb.Append(before).Append(Pad(value!, width)).Append(after);
            }
            return sb.ToString();
        }

        private static string Pad(string value, int width)
        {
            // For width 3, "5" gives "005" and "5.5" gives "005.5", unless chapInitialPad is
            // false, in which case it stays "5.5". With no settings loaded the comparison is
            // false, so decimals are padded.
            Match m = _number.Match(value);
            // chapInitialPad: a decimal number pads its whole (initial) part; off, only whole numbers are padded.
            if (width == 0 || !m.Success || (m.Groups[2].Success && Global.settings?.chapInitialPad == false))
                return value;
            return m.Groups[1].Value.PadLeft(width, '0') + m.Groups[2].Value;
        }
    }
}
