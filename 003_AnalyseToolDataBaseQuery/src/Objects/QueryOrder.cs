namespace AnalyseTool.DataBase.Query.Objects;

/// <summary>
/// Represents an SQL <c>ORDER BY</c> clause.
/// </summary>
public class QueryOrder
{
    /// <summary>
    /// The name of the column to order by.
    /// </summary>
    public string? Column { get; set; }
    
    /// <summary>
    /// <inheritdoc cref="QueryOrderType"/>
    /// </summary>
    public QueryOrderType OrderType { get; set; }
    
    /// <summary>
    /// Returns null when no column is set, so callers can leave out ORDER BY. Any value other than
    /// Asc gives DESC.
    /// </summary>
    public virtual string? GetOrderString()
    {
        return !string.IsNullOrWhiteSpace(Column) ? Column + " " + (OrderType == QueryOrderType.Asc ? "ASC" : "DESC") : null;
    }

    /// <summary>
    /// Same text as GetOrderString, but an empty string instead of null.
    /// </summary>
    public override string ToString()
    {
        return !string.IsNullOrWhiteSpace(Column) ? Column + " " + (OrderType == QueryOrderType.Asc ? "ASC" : "DESC") :  string.Empty;
    }
}
