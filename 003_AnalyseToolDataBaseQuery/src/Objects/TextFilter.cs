using Oracle.ManagedDataAccess.Client;

namespace AnalyseTool.DataBase.Query.Objects;

/// <summary>
/// Filters based on text in a column
/// </summary>
public class TextFilter : QueryFilter
{
    /// <summary>
    /// The input text from user
    /// </summary>
    public string SrcText { get; set; } = "";

    /// <summary>
    /// Searches in a case sensitive way
    /// </summary>
    public bool CaseSensitive { get; set; }

    /// <summary>
    /// Searches in an exact match way instead of a partial string match
    /// </summary>
    public bool ExactMatch { get; set; }

    /// <summary>
    /// Get the condition that would be applied to the query in case the filter is active
    /// </summary>
    public override (string? Where, OracleParameter? WhereParam) GetWhere(int parmIndex)
    {
        // Whitespace-only input adds no condition and no parameter.
        if (string.IsNullOrWhiteSpace(SrcText)) return (null, null);
        var indexedParm = $":p{parmIndex}";
        if (ExactMatch)
        {
            // When not case sensitive, UPPER is applied to both the column and the parameter.
            return (CaseSensitive ? $"{Column} = {indexedParm}" : $"UPPER({Column}) = UPPER({indexedParm})",
                new OracleParameter(indexedParm, SrcText));
        }

        // The input is escaped so that % and _ match literally inside the %...% pattern, with
        // backslash as the ESCAPE character.
        var escaped = Converters.EscapeLike(SrcText);
        var pattern = "%" + escaped + "%";
        return (CaseSensitive ? $"{Column} LIKE {indexedParm} ESCAPE '\\'" : $"UPPER({Column}) LIKE UPPER({indexedParm}) ESCAPE '\\'",
            new OracleParameter(indexedParm, pattern));
    }
}
