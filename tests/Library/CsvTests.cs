using System.Linq;
using Xunit;

public class CsvTests
{
    [Fact]
    public void EncodedLinesDecodeBackToTheirFields()
    {
        var first = new[] { "a,b", "say \"hi\"", "", "two\r\nlines", "\"" };
        var second = new[] { "plain", "x" };
        // The last line ends with a line break too, as CSV text mostly does.
        var text = first.EncodeCsvLine() + "\r\n" + second.EncodeCsvLine() + "\r\n";

        Assert.Equal(first, text.DecodeCsvLine());
        var rows = text.DecodeCsvLines().ToList();
        Assert.Equal(2, rows.Count);
        Assert.Equal(first, rows[0]);
        Assert.Equal(second, rows[1]);
    }

    [Theory]
    [InlineData("a\"b\"c", new[] { "abc" })]                 // a lone quote toggles quoting
    [InlineData("\"a\nb\",c", new[] { "a\r\nb", "c" })]      // a quoted LF comes back as CRLF
    public void DecodingFollowsTheQuoteRules(string line, string[] fields)
    {
        Assert.Equal(fields, line.DecodeCsvLine());
    }

    [Fact]
    public void SkipEmptyLeavesOutEmptyFields()
    {
        Assert.Equal("a,b", new[] { "a", "", null, "b" }.EncodeCsvLine(skipEmpty: true));
    }
}
