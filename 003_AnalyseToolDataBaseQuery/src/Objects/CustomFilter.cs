using Oracle.ManagedDataAccess.Client;

namespace AnalyseTool.DataBase.Query.Objects;

/// <summary>
/// Allows the user to add a custom where clause to the query
/// </summary>
public class CustomFilter : QueryFilter
{
    /// <summary>
    /// The custom where clause to be added to the query
    /// </summary>
    public string? CustomWhere { get; set; }

    /// <summary>
    /// A ready OracleParameter to be used in the where clause
    /// </summary>
    public OracleParameter? WhereParam { get; set; }


    /// <summary>
    /// CustomWhere goes into the SQL as raw text; parmIndex is ignored, so the parameter keeps
    /// whatever name it already has.
    /// </summary>
    public override (string? Where, OracleParameter? WhereParam) GetWhere(int parmIndex)
    {
        return !string.IsNullOrWhiteSpace(CustomWhere) ? (CustomWhere, WhereParam) : (null, null);
    }
}
