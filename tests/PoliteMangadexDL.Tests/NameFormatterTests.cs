/*
 * Tests NameFormatter's pattern language. Braces mark optional groups around one %-variable or a
 * named variable such as {pri}, and a group is left out when its value is missing or ignored.
 * Format takes a ValuesDict and an ignore set. With notPageIgnore, the page and extension groups
 * drop out, giving a chapter name. A dictionary holding only the series gives the series folder
 * path.
 */
using Xunit;
using static PoliteMangadexDL.NameFormatter;

namespace PoliteMangadexDL.Tests
{
    public class NameFormatterTests
    {
        private const string SaveName = @"{%s}\{%s}{ v%02v}{ c%03c}{ %t}{ - %03p}{ [%g]}{%e}";

        [Fact]
        public void SaveNameFormatsPagePathChapterPathAndSeriesPath()
        {
            NameFormatter fmt = new(SaveName);
            ValuesDict values = new()
            {
                [eVariable.series] = "Foo", [eVariable.volume] = "1", [eVariable.chapter] = "5", [eVariable.title] = "Bar",
                [eVariable.page] = "7", [eVariable.group] = "G", [eVariable.extension] = ".jpg",
            };
            Assert.True(fmt.IsValid);
            // Every value present: volume padded to two digits, chapter and page to three.
            Assert.Equal(@"Foo\Foo v01 c005 Bar - 007 [G].jpg", fmt.Format(values, null));
            Assert.Equal(@"Foo\Foo v01 c005 Bar [G]", fmt.Format(values, notPageIgnore));
            Assert.Equal(@"Foo\Foo", fmt.Format(new ValuesDict { [eVariable.series] = "Foo" }, notPageIgnore));
        }

        [Theory]
        [InlineData(true, "5.5", "c005.5")]
        [InlineData(false, "5.5", "c5.5")]
        [InlineData(true, "Extra", "cExtra")]
        public void ChapterPaddingFollowsChapInitialPad(bool chapInitialPad, string chapter, string expected)
        {
            // Replaces the global settings, which Format reads for chapInitialPad; later tests see
            // this object.
            Global.settings = new Settings(null) { chapInitialPad = chapInitialPad };
            // With padding on, only the whole part is padded: "5.5" becomes "005.5", and
            // non-numeric text such as "Extra" is left as it is.
            Assert.Equal(expected, new NameFormatter("{c%03c}").Format(new ValuesDict { [eVariable.chapter] = chapter }, null));
        }

        [Theory]
        [InlineData("{%s")]
        [InlineData("{a{%s}}")]
        [InlineData("%s}")]
        [InlineData("{%x}")]
        [InlineData("{foo}")]
        [InlineData("{%00c}")]
        [InlineData("{ c%}")]
        [InlineData("{%s %c}")]
        public void ParseRejectsBadPattern(string pattern)
        {
            // Starts from a valid formatter to show that a failed Parse also leaves it invalid.
            NameFormatter fmt = new(SaveName);
            Assert.Throws<NameFormatterException>(() => fmt.Parse(pattern));
            Assert.False(fmt.IsValid);
        }

        [Fact]
        public void CommandPatternFillsPriorityAndFilename()
        {
            NameFormatter fmt = new("\"yourprogram.exe\" \"{pri}\" \"{filename}\"");
            // Named variables are filled the same way as %-variables, and the quotes outside the
            // braces are kept as literal text.
            ValuesDict values = new() { [eVariable.priority] = "2", [eVariable.filename] = @"C:\manga\Foo.cbz" };
            Assert.Equal(@"""yourprogram.exe"" ""2"" ""C:\manga\Foo.cbz""", fmt.Format(values, null));
        }
    }
}
