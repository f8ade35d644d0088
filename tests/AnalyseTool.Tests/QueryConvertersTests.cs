/*
 * Checks the static string-to-enum converters the query objects use for unit results, counter
 * sets, build types and flow types, and the escaping applied to LIKE patterns.
 */
using AnalyseTool.DataBase.Query.Objects;
using Xunit;

namespace AnalyseTool.Tests;

// Inside the namespace, so it wins over 001's AnalyseTool.Converters namespace.
using Converters = AnalyseTool.DataBase.Query.Objects.Converters;

public class QueryConvertersTests
{
    [Theory]
    [InlineData("pass", UnitResult.Pass)]
    [InlineData("F", UnitResult.Fail)]
    [InlineData("SCRAP", UnitResult.Scrap)]
    [InlineData("C", UnitResult.CheckIn)]
    [InlineData("", UnitResult.None)]
    public void ResultCodesMapToUnitResult(string code, UnitResult expected)
    {
        // Codes match in any case and in short or full form, as "F" and "SCRAP" show, and an empty
        // code gives None.
        Assert.Equal(expected, Converters.StringToUnitResult(code));
        // Round trip: the string form of each state must map back to that same state.
        Assert.Equal(expected, Converters.StringToUnitResult(Converters.UnitStateToString(expected)));
    }

    [Theory]
    [InlineData("1", "1", "0", "0", UnitResult.CheckIn)]
    [InlineData("0", "2", "1", "0", UnitResult.Fail)]
    [InlineData("0", "0", "1", "1", UnitResult.Pass)]
    [InlineData("0", "0", "0", "1", UnitResult.Scrap)]
    [InlineData("0", "0", "0", "0", UnitResult.None)]
    public void FirstCounterSetGivesTheState(string checkIn, string fail, string yield, string loss, UnitResult expected)
    {
        // The first non-zero counter in the order check-in, fail, yield, loss decides the state,
        // so fail 2 wins over yield 1.
        Assert.Equal(expected, Converters.ResArrayToUnitState(checkIn, fail, yield, loss));
    }

    [Fact]
    public void BuildAndFlowTypesMap()
    {
        Assert.Equal(BuildType.Part, "part".StringToBuildType());
        Assert.Equal(BuildType.Semi, "SEMI".StringToBuildType());
        Assert.Equal(BuildType.None, "other".StringToBuildType());
        Assert.Equal(OrderStepFlowType.YieldAndFail, Converters.StringToFlowType("YieldAndFail"));
        Assert.Equal(OrderStepFlowType.Fail, Converters.StringToFlowType("FAIL"));
        Assert.Equal(OrderStepFlowType.None, Converters.StringToFlowType(""));
    }

    [Fact]
    public void EscapeLikeEscapesBackslashFirst()
    {
        // Backslash is doubled before _ and % get their escapes; in the other order the escape
        // backslashes just added would be doubled too.
        Assert.Equal(@"a\_b\\c\%", Converters.EscapeLike(@"a_b\c%"));
    }
}
