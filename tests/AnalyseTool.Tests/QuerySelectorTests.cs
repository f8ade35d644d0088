/*
 * Checks that QuerySelector finds every named SQL block in its embedded query files, and that it
 * fills placeholders either as quoted literals or as raw text.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using AnalyseTool.DataBase.Query;
using Xunit;

namespace AnalyseTool.Tests;

public class QuerySelectorTests
{
    [Theory]
    [InlineData("DefaultQueries")]
    [InlineData("TestPlanQueries")]
    public void EveryBlockIsFoundByItsOwnName(string file)
    {
        // The embedded file itself, read the way QuerySelector reads it.
        QuerySelector.Get(file, out string data);
        // A block runs from a "-- BLS name" line to "-- BLE", and the lazy match stops at the
        // first end marker.
        var blocks = Regex.Matches(data, @"^-- BLS[ \t]*(\S+)[ \t]*\r?\n([\s\S]*?)-- BLE", RegexOptions.Multiline);
        Assert.NotEmpty(blocks);
        // A block whose name starts another's (OrderInfo, OrderInfoOnline, ...) must still give its own body.
        foreach (Match b in blocks)
            Assert.Equal(b.Groups[2].Value.Trim().Replace(";", ""), QuerySelector.Get(file, b.Groups[1].Value, null));
    }

    [Fact]
    public void PlaceholdersAreQuotedOrInsertedAsGiven()
    {
        // In quoted mode the value is wrapped in single quotes and quotes inside it are doubled,
        // so O'Brien becomes 'O''Brien'.
        var quoted = QuerySelector.Get("DefaultQueries", "WipInfo", new() { { ":unitId", "O'Brien" } });
        Assert.Contains("'O''Brien'", quoted);
        Assert.DoesNotContain(":unitId", quoted);

        // With false the values go in unquoted, so the condition text stays exactly as given.
        var raw = QuerySelector.Get("DefaultQueries", "ResultCounter", new() { { ":table", "T" }, { ":column", "C" }, { ":value", "'J' AND X = 1" } }, false);
        Assert.Contains("'J' AND X = 1", raw);
        Assert.DoesNotContain(":value", raw);
    }

    [Fact]
    public void UnknownBlockThrows()
    {
        Assert.ThrowsAny<System.Exception>(() => QuerySelector.Get("DefaultQueries", "NoSuchBlock", null));
    }
}
