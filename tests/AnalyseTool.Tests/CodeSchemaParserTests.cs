/*
 * Checks how CodeSchemaParser.Parse picks a schema: enabled schemas are tried in list order, a
 * match with an empty capture does not count, and failures come back in the result with a message
 * rather than as an exception.
 */
using AnalyseTool.Services;
using Xunit;

namespace AnalyseTool.Tests;

/// <summary>
/// The rules of the code schemas kept on the settings page (Application.CodeSchemaCollection).
/// </summary>
public class CodeSchemaParserTests
{
    [Fact]
    public void FirstEnabledMatchingSchemaGivesItsReturnGroup()
    {
        // Only "unit" can decide: "off" is disabled, "other" needs a leading X, and "late" would
        // also match but comes after "unit".
        CodeSchema[] schemas =
        [
            new() { Name = "off", Pattern = "^(.+)$", IsEnabled = false },
            new() { Name = "other", Pattern = "^X(\\d+)$", IsEnabled = true },
            new() { Name = "unit", Pattern = "^U(?<id>\\d+)-(\\d+)$", ReturnGroup = "id", IsEnabled = true },
            new() { Name = "late", Pattern = "^(U.*)$", IsEnabled = true },
        ];

        var r = CodeSchemaParser.Parse("U123-45", schemas);

        Assert.True(r.Success);
        Assert.Equal(("unit", "123"), (r.SchemaName, r.ExtractedValue));
        // ReturnGroup "0" picks the whole match, so "U123" comes back rather than the digits
        // alone.
        Assert.Equal("U123", CodeSchemaParser.Parse("U123-45", [new() { Name = "all", Pattern = "^U(\\d+)", ReturnGroup = "0", IsEnabled = true }]).ExtractedValue);
    }

    [Fact]
    public void EmptyCaptureFallsThroughAndIgnoreCaseMatchesOtherCase()
    {
        CodeSchema[] schemas =
        [
            new() { Name = "empty", Pattern = "^U(\\d*)", IsEnabled = true },
            new() { Name = "nocase", Pattern = "^u(\\w+)$", IgnoreCase = true, IsEnabled = true },
        ];

        // "empty" matches "UABC" with an empty group, so the next schema decides; with no
        // ReturnGroup its first group gives "ABC".
        var r = CodeSchemaParser.Parse("UABC", schemas);

        Assert.Equal(("nocase", "ABC"), (r.SchemaName, r.ExtractedValue));
    }

    [Fact]
    public void BadPatternEmptyInputAndNoMatchFail()
    {
        // A pattern that does not compile fails the parse with the schema's name instead of
        // throwing.
        var bad = CodeSchemaParser.Parse("U1", [new() { Name = "bad", Pattern = "(", IsEnabled = true }]);
        Assert.False(bad.Success);
        Assert.Equal("bad", bad.SchemaName);
        Assert.StartsWith("Hibás regex a(z) 'bad' sémában", bad.ErrorMessage);
        Assert.False(CodeSchemaParser.IsPatternValid("(", out var error));
        Assert.NotNull(error);

        Assert.Equal("Kód nincs megadva", CodeSchemaParser.Parse(" ", []).ErrorMessage);
        Assert.Equal("Hiányos vagy nem megfelelő séma", CodeSchemaParser.Parse("Z9", [new() { Pattern = "^U", IsEnabled = true }]).ErrorMessage);
    }
}
