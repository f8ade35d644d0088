namespace AnalyseTool.DataBase.Query.Objects;

/// <summary>
/// Represents a single page of results, with the limits for the query.
/// </summary>
public class QueryPage
{
    /// <summary>
    /// <inheritdoc cref="QueryPage"/>
    /// </summary>
    public int PageIndex { get; set; } = 1;
    
    /// <summary>
    /// <inheritdoc cref="QueryPage"/>
    /// </summary>
    public int PageSize { get; set; } = 50;
}
