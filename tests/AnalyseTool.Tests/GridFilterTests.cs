/*
 * Exercises the grid header filters in two forms. DataGridFilterSet<Row> matches rows in memory
 * through registered selectors. RemoteGridFilterSet turns the same editors into query filters and
 * a sort order for the database pages. In-memory tests fetch a filter's editor by key, set its
 * mode and value, call Apply, then keep the rows for which the set's IsMatch holds. Remote tests
 * register keys with column expressions and capture what Refresh hands to ExecuteQueryAsync. They
 * pass the captured filters through Query's private BuildWhere by reflection, then compare the SQL
 * text, bound values and order string. The natural-sort comparer is checked on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using AnalyseTool.Controls.GridHeaderFilters.Filtering;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Core.Enums;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Editors;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.RemoteAdapters;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Sorting;
using AnalyseTool.DataBase.Query;
using AnalyseTool.DataBase.Query.Objects;
using Oracle.ManagedDataAccess.Client;
using Xunit;

namespace AnalyseTool.Tests;

/// <summary>Header filters and sorting: the in-memory set the pop-ups use and the remote set of the order lists.</summary>
public class GridFilterTests
{
    /// <summary>
    /// Quantity and time are nullable so that a row with no values can be matched against every
    /// filter type.
    /// </summary>
    public record Row(string Name, int? Qty = null, DateTime? At = null);

    /// <summary>
    /// Two rows on 5 March at 10:00 and 23:00, one at midnight on 6 March, and one row with every
    /// value null. The expected lists follow this array's order.
    /// </summary>
    private static readonly Row[] Rows =
    [
        new("Alpha", 5, new DateTime(2026, 3, 5, 10, 0, 0)),
        new("alphabet", 12, new DateTime(2026, 3, 5, 23, 0, 0)),
        new("Beta", 120, new DateTime(2026, 3, 6)),
        new(null),
    ];

    /// <summary>
    /// One filter per kind, under the keys NAME, QTY and AT. These keys are used by the tests
    /// below.
    /// </summary>
    private static DataGridFilterSet<Row> NewSet()
    {
        DataGridFilterSet<Row> set = [];
        set.RegisterText("NAME", x => x.Name);
        set.RegisterNumber("QTY", x => x.Qty);
        set.RegisterDateTime("AT", x => x.At);
        return set;
    }

    /// <summary>
    /// Throws KeyNotFoundException for an unknown key. The cast throws if the filter's editor is of
    /// another type.
    /// </summary>
    private static T Editor<T>(Controls.GridHeaderFilters.Filtering.Core.IGridFilterSet set, string key)
        => set.TryGetFilter(key, out var f) ? (T)f.Editor : throw new KeyNotFoundException(key);

    /// <summary>
    /// Applies only the named filter, but IsMatch tests the whole set, so filters applied earlier
    /// still narrow the result. Rows with a null name are listed as null.
    /// </summary>
    private static string Shown(DataGridFilterSet<Row> set, string key)
    {
        set.TryGetFilter(key, out var f);
        f.Apply();
        return string.Join(",", Rows.Where(set.IsMatch).Select(r => r.Name ?? "null"));
    }

    /// <summary>
    /// Equals without case finds only Alpha, since alphabet is longer. Case-sensitive Equals on
    /// alpha finds nothing. NotEquals keeps the null row. Contains with " PHA " matching two names
    /// shows the text is trimmed before comparing.
    /// </summary>
    [Theory]
    [InlineData("Equals", false, "alpha", "Alpha")]
    [InlineData("Equals", true, "alpha", "")]
    [InlineData("NotEquals", false, "alpha", "alphabet,Beta,null")]
    [InlineData("Contains", false, " PHA ", "Alpha,alphabet")]
    [InlineData("StartsWith", false, "be", "Beta")]
    [InlineData("EndsWith", true, "bet", "alphabet")]
    public void InMemoryTextModes(string mode, bool caseSensitive, string text, string shown)
    {
        var set = NewSet();
        // The lowercase key finds the filter registered as NAME, so key lookup ignores case.
        var e = Editor<TextFilterEditor>(set, "name");
        (e.MatchMode, e.CaseSensitive, e.Text) = (Enum.Parse<TextMatchMode>(mode), caseSensitive, text);
        Assert.Equal(shown, Shown(set, "NAME"));
    }

    /// <summary>
    /// StartsWith and EndsWith compare the digits as text: 12 starts both 12 and 120, and 5 ends
    /// only 5. The row with no quantity never passes an active number filter. With no value the
    /// filter shows every row.
    /// </summary>
    [Theory]
    [InlineData("Equals", 12, "alphabet")]
    [InlineData("NotEquals", 12, "Alpha,Beta")]
    [InlineData("Greater", 12, "Beta")]
    [InlineData("GreaterOrEqual", 12, "alphabet,Beta")]
    [InlineData("Less", 12, "Alpha")]
    [InlineData("LessOrEqual", 12, "Alpha,alphabet")]
    [InlineData("StartsWith", 12, "alphabet,Beta")]
    [InlineData("EndsWith", 5, "Alpha")]
    [InlineData("Less", null, "Alpha,alphabet,Beta,null")]
    public void InMemoryNumberModes(string mode, int? value, string shown)
    {
        var set = NewSet();
        var e = Editor<NumberFilterEditor>(set, "QTY");
        (e.Mode, e.Value) = (Enum.Parse<NumberMatchMode>(mode), value);
        Assert.Equal(shown, Shown(set, "QTY"));
    }

    [Theory]
    [InlineData(false, "2026-03-05", null, null, null, "Alpha,alphabet")] // one day, no time: the whole day
    [InlineData(false, "2026-03-05", "10:00", null, null, "Alpha")]       // with a time: that instant only
    [InlineData(true, "2026-03-05", "12:00", "2026-03-06", null, "alphabet,Beta")]   // a to-date without time: to its end
    [InlineData(true, null, null, "2026-03-05", "22:00", "Alpha")]
    [InlineData(true, "2026-03-06", null, "2026-03-05", null, "Alpha,alphabet,Beta")]  // reversed days: swapped, both whole days
    public void InMemoryDateModes(bool range, string fromDate, string fromTime, string toDate, string toTime, string shown)
    {
        // A time string is parsed onto an arbitrary day, 2000-01-01, so only its time of day
        // counts.
        DateTime? D(string s) => s == null ? null : DateTime.Parse(s.Contains(':') ? "2000-01-01 " + s : s);
        var set = NewSet();
        var e = Editor<DateTimeFilterEditor>(set, "AT");
        (e.UseRange, e.FromDate, e.FromTime, e.ToDate, e.ToTime) = (range, D(fromDate), D(fromTime), D(toDate), D(toTime));
        Assert.Equal(shown, Shown(set, "AT"));
    }

    [Fact]
    public void ClearAllFiltersShowsEveryRowAgain()
    {
        var set = NewSet();
        Editor<TextFilterEditor>(set, "NAME").Text = "alpha";
        Editor<NumberFilterEditor>(set, "QTY").Value = 5;
        Shown(set, "NAME");
        // The NAME filter applied on the line above still holds. Alpha is the only row that has
        // alpha and quantity 5.
        Assert.Equal("Alpha", Shown(set, "QTY"));

        // Clearing turns every filter inactive, so all four rows, the null row included, match
        // again.
        set.ClearAllFilters(false);
        Assert.All(set, f => Assert.False(f.IsActive));
        Assert.Equal(Rows.Length, Rows.Count(set.IsMatch));
    }

    [Fact]
    public void NaturalSortOrdersDigitRunsByValue()
    {
        var items = new[] { "A10", "10", null, "2", "A2", "02", "1" }.Select(p => new Row(p)).ToList();
        // Digit runs compare by value, so A2 comes before A10, and nulls sort first. When values
        // tie, 2 comes before 02. Numbers come before names starting with letters.
        items.Sort(new ItemPropertyComparer("Name", descending: false).Compare);
        Assert.Equal([null, "1", "2", "02", "10", "A2", "A10"], items.Select(x => x.Name));
        items.Sort(new ItemPropertyComparer("Name", descending: true).Compare);
        // Descending is the exact reverse of ascending, null last.
        Assert.Equal(["A10", "A2", "10", "02", "2", "1", null], items.Select(x => x.Name));
    }

    // ---- remote: the filters and order RemoteGridFilterSet hands to the order pages' paging queries ----

    private static void AssertQuery(string where, object[] values, string order, (string Where, object[] Values, string Order) r)
    {
        Assert.Equal(where, r.Where);
        Assert.Equal(values, r.Values);
        Assert.Equal(order, r.Order);
    }

    /// <summary>
    /// Registers each key against a column expression such as P.JOB and captures the filters and
    /// order that Refresh passes on. It then builds the WHERE text and parameter values from the
    /// filters with BuildWhere. With no sort the order string is null.
    /// </summary>
    private static (string Where, object[] Values, string Order) RunRemote(Action<RemoteGridFilterSet> setUp)
    {
        var set = new RemoteGridFilterSet();
        set.RegisterText("JOB", "P.JOB");
        set.RegisterNumber("QTY", "P.QTY");
        set.RegisterDateTime("CREATED", "P.CREATED");
        IReadOnlyList<QueryFilter> filters = null;
        QueryOrder order = null;
        set.ExecuteQueryAsync = (f, o) => { (filters, order) = (f, o); return Task.CompletedTask; };
        setUp(set);
        set.Refresh();

        var buildWhere = typeof(Query).GetMethod("BuildWhere", BindingFlags.NonPublic | BindingFlags.Static)!;
        var (where, ps) = ((string, List<OracleParameter>))buildWhere.Invoke(null, [filters])!;
        return (where, ps.Select(p => p.Value).ToArray(), order?.GetOrderString());
    }

    private static void Apply(RemoteGridFilterSet set, string key, Action<object> edit)
    {
        // Same order as in memory: fetch the editor by key, change it, then Apply so the set takes
        // the new state.
        set.TryGetFilter(key, out var f);
        edit(f.Editor);
        f.Apply();
    }

    /// <summary>
    /// The text a_1 contains an underscore. In LIKE modes it is escaped with a backslash and the
    /// clause gets ESCAPE '\'. Equals and NotEquals bind the text unchanged. Without case
    /// sensitivity, both the column and the parameter are wrapped in UPPER.
    /// </summary>
    [Theory]
    [InlineData("Equals", false, "UPPER(P.JOB) = UPPER(:p1)", "a_1")]
    [InlineData("NotEquals", true, "P.JOB <> :p1", "a_1")]
    [InlineData("Contains", false, "UPPER(P.JOB) LIKE UPPER(:p1) ESCAPE '\\'", @"%a\_1%")]
    [InlineData("StartsWith", true, "P.JOB LIKE :p1 ESCAPE '\\'", @"a\_1%")]
    [InlineData("EndsWith", false, "UPPER(P.JOB) LIKE UPPER(:p1) ESCAPE '\\'", @"%a\_1")]
    public void RemoteTextModes(string mode, bool caseSensitive, string where, string value)
    {
        var r = RunRemote(s => Apply(s, "JOB", e => { var t = (TextFilterEditor)e; (t.MatchMode, t.CaseSensitive, t.Text) = (Enum.Parse<TextMatchMode>(mode), caseSensitive, "a_1"); }));
        AssertQuery(" WHERE " + where, [value], null, r);
    }

    /// <summary>
    /// Comparison modes bind the number itself. StartsWith and EndsWith compare TO_CHAR of the
    /// column and bind a text pattern, 12% or %12.
    /// </summary>
    [Theory]
    [InlineData("Equals", "P.QTY = :p1", 12)]
    [InlineData("NotEquals", "P.QTY <> :p1", 12)]
    [InlineData("Greater", "P.QTY > :p1", 12)]
    [InlineData("GreaterOrEqual", "P.QTY >= :p1", 12)]
    [InlineData("Less", "P.QTY < :p1", 12)]
    [InlineData("LessOrEqual", "P.QTY <= :p1", 12)]
    [InlineData("StartsWith", "TO_CHAR(P.QTY) LIKE :p1 ESCAPE '\\'", "12%")]
    [InlineData("EndsWith", "TO_CHAR(P.QTY) LIKE :p1 ESCAPE '\\'", "%12")]
    public void RemoteNumberModes(string mode, string where, object value)
    {
        var r = RunRemote(s => Apply(s, "QTY", e => { var n = (NumberFilterEditor)e; (n.Mode, n.Value) = (Enum.Parse<NumberMatchMode>(mode), 12); }));
        AssertQuery(" WHERE " + where, [value], null, r);
    }

    [Fact]
    public void RemoteDateModesAndOrder()
    {
        var day = new DateTime(2026, 3, 5);
        // A date with a time becomes a plain equality on that instant.
        var r = RunRemote(s => Apply(s, "CREATED", e => { var d = (DateTimeFilterEditor)e; (d.FromDate, d.FromTime) = (day, day.AddHours(10)); }));
        AssertQuery(" WHERE P.CREATED = :p1", [day.AddHours(10)], null, r);

        // One day without a time: both bounds in one bracketed group.
        r = RunRemote(s => { Apply(s, "CREATED", e => ((DateTimeFilterEditor)e).FromDate = day); s.SetSort("QTY", OrderType.Descending, "Qty"); });
        // A whole day runs from midnight to one tick before the next midnight. A QTY descending
        // sort adds P.QTY DESC.
        AssertQuery(" WHERE ( P.CREATED >= :p2 AND P.CREATED <= :p3 )", [day, day.AddDays(1).AddTicks(-1)], "P.QTY DESC", r);

        // With UseRange and only a to-date, the one bound is the end of that day.
        r = RunRemote(s => { Apply(s, "CREATED", e => { var d = (DateTimeFilterEditor)e; (d.UseRange, d.ToDate) = (true, day); }); s.SetSort("JOB", OrderType.Ascending, "Job"); });
        AssertQuery(" WHERE P.CREATED <= :p1", [day.AddDays(1).AddTicks(-1)], "P.JOB ASC", r);

        // Setting the same key's sort to None removes it, and with no filters the WHERE text is
        // empty.
        r = RunRemote(s => { s.SetSort("JOB", OrderType.Ascending, "Job"); s.SetSort("JOB", OrderType.None, "Job"); });
        AssertQuery(string.Empty, [], null, r);
    }
}
