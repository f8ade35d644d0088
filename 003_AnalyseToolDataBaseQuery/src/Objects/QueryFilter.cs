using Oracle.ManagedDataAccess.Client;

namespace AnalyseTool.DataBase.Query.Objects;

/// <summary>
/// Class that defines a base class to handle filter types
/// </summary>
public class QueryFilter
{
    /// <summary>
    /// String representing the name of the column to filter
    /// </summary>
    public string Column { get; set; } = "";


    /// <summary>
    /// Get the condition that would be applied to the query in case the filter is active
    /// </summary>
    public virtual(string? Where, OracleParameter? WhereParam) GetWhere(int parmIndex)
    {
        // The base filter never adds a condition; subclasses override this.
        return (null, null);
    }
}
