namespace AnalyseTool.DataBase.Query.Objects;

/// <summary>
/// Represents the settings for a query.
/// </summary>
public class QuerySettings
{
    /// <summary>
    /// The order by clause for the query.
    /// </summary>
    public string? OrderBy { get; set; }

    /// <summary>
    /// The custom where clause for the query.
    /// </summary>
    public string? CustomWhere { get; set; }

    /// <summary>
    /// The number of results to return.
    /// </summary>
    public int ResultCount { get; set; } = 0;

    /// <summary>
    /// The page number for pagination when returning results.
    /// </summary>
    public int Page { get; set; } = 0;

}
