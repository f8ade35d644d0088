/*
 * Checks the WHERE fragments and Oracle bind parameters that text, custom and grouped query
 * filters build, and how the private Query.BuildWhere joins them with AND.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AnalyseTool.DataBase.Query;
using AnalyseTool.DataBase.Query.Objects;
using Oracle.ManagedDataAccess.Client;
using Xunit;

namespace AnalyseTool.Tests;

public class QueryFilterTests
{
    [Fact]
    public void TextFilterBuildsExactOrEscapedLikeCondition()
    {
        // The argument numbers the parameter, here :p3, and ExactMatch without CaseSensitive
        // compares both sides in upper case.
        var (where, p) = new TextFilter { Column = "JOB", SrcText = "a_1", ExactMatch = true }.GetWhere(3);
        Assert.Equal("UPPER(JOB) = UPPER(:p3)", where);
        Assert.Equal((":p3", "a_1"), (p.ParameterName, (string)p.Value));

        (where, p) = new TextFilter { Column = "JOB", SrcText = "a_1", CaseSensitive = true }.GetWhere(4);
        // The C# "\\" reaches SQL as a single backslash, the escape character EscapeLike puts
        // before _ in the value.
        Assert.Equal("JOB LIKE :p4 ESCAPE '\\'", where);
        Assert.Equal(@"%a\_1%", p.Value);

        // Text that is only whitespace adds no condition and no parameter.
        Assert.Equal((null, null), new TextFilter { Column = "JOB", SrcText = " " }.GetWhere(1));
    }

    [Fact]
    public void GroupJoinsItsFiltersWithOrWithoutParameter()
    {
        var group = new QueryFilterGroup
        {
            UseOr = true,
            SeparatedWhere = true,
            Filters =
            [
                new TextFilter { Column = "JOB", SrcText = "x", ExactMatch = true, CaseSensitive = true },
                new CustomFilter { CustomWhere = "1 = 1" },
                new CustomFilter { CustomWhere = "QTY > :q", WhereParam = new OracleParameter(":q", 5) },
            ]
        };
        // Starting from 0, the text filter takes :p1 and end comes back as 3 after three children;
        // the custom filter keeps its own :q, and the one without a parameter adds none.
        var (where, ps) = group.GetWhere(0, out int end);
        Assert.Equal("( JOB = :p1 OR 1 = 1 OR QTY > :q )", where);
        Assert.Equal([":p1", ":q"], ps.Select(x => x.ParameterName));
        Assert.Equal(3, end);
        // The overload without the out index gives (null, null) for this group.
        Assert.Equal((null, null), group.GetWhere(1));
    }

    [Fact]
    public void BuildWhereAndsFiltersAndGroupsForThePagingQueries()
    {
        var buildWhere = typeof(Query).GetMethod("BuildWhere", BindingFlags.NonPublic | BindingFlags.Static)!;
        QueryFilter[] filters =
        [
            new TextFilter { Column = "JOB", SrcText = "J1", ExactMatch = true },
            new QueryFilterGroup { UseOr = true, SeparatedWhere = true, Filters =
                [new TextFilter { Column = "A", SrcText = "x", CaseSensitive = true }, new TextFilter { Column = "B", SrcText = "y", CaseSensitive = true }] },
            new CustomFilter { CustomWhere = "1 = 1" },
            new TextFilter { Column = "C", SrcText = "" },
        ];
        // Numbering runs on across filters: JOB takes :p1, the group itself index 2 and its
        // children :p3 and :p4, and the empty text filter drops out without leaving a stray AND.
        var (where, ps) = ((string, List<OracleParameter>))buildWhere.Invoke(null, [filters])!;
        Assert.Equal(" WHERE UPPER(JOB) = UPPER(:p1) AND ( A LIKE :p3 ESCAPE '\\' OR B LIKE :p4 ESCAPE '\\' ) AND 1 = 1", where);
        Assert.Equal(["J1", "%x%", "%y%"], ps.Select(x => (string)x.Value));

        var (none, noParams) = ((string, List<OracleParameter>))buildWhere.Invoke(null, [new QueryFilter[] { new TextFilter() }])!;
        // With no condition at all the result is an empty string, not a bare WHERE.
        Assert.Equal(string.Empty, none);
        Assert.Empty(noParams);
    }
}
