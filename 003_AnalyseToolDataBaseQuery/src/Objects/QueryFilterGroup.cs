using System.Collections.Generic;
using System.Linq;
using Oracle.ManagedDataAccess.Client;

namespace AnalyseTool.DataBase.Query.Objects;

/// <summary>
/// Query filter group
/// </summary>
public class QueryFilterGroup : QueryFilter
{
    /// <summary>
    /// Array of filters
    /// </summary>
    public QueryFilter[] Filters { get; set; } = [];

    /// <summary>
    /// Use or instead of and clause to join the "where" details of the filters.
    /// </summary>
    public bool UseOr { get; set; }

    /// <summary>
    /// Whether the filter group has filters to add to the "where" clause.
    /// </summary>
    public bool HasFilters => Filters.Length > 0;

    /// <summary>
    /// Returns no condition for a group; use the overload with the end index to get the group's "where" details.
    /// </summary>
    public override (string? Where, OracleParameter? WhereParam) GetWhere(int parmIndex)
    {
        // A group contributes nothing through this overload, so a group nested inside another
        // group is skipped.
        return (null, null);
    }

    /// <summary>
    /// Asks the sub filters to add their "where" details with the start index if the parameters.
    /// Separates the conditions with and <c>( )</c> clause so that the "where" clause can also glue this filter with other filters
    /// </summary>
    public (string? Where, List<OracleParameter> WhereParam) GetWhere(int startIndex, out int endIndex)
    {
        List<string> wheres = [];
        List<OracleParameter> parameters = [];
        var parmIndex = startIndex;

        // The index goes up for every filter, even one that adds nothing, so parameter numbers can
        // have gaps. With a start of 0 and three filters, they get :p1, :p2 and :p3, and endIndex
        // is 3.
        foreach (var filter in Filters)
        {
            parmIndex++;
            var (sWhere, sParam) = filter.GetWhere(parmIndex);
            // A filter without a condition adds nothing; a condition without a parameter, such
            // as a CustomFilter without WhereParam, adds its condition alone.
            if (sWhere == null) continue;
            wheres.Add(sWhere);
            if (sParam != null) parameters.Add(sParam);
        }

        endIndex = parmIndex;

        // Gives an empty string rather than null when no filter adds anything.
        if (wheres.Count == 0) return (string.Empty, parameters);
        return ((SeparatedWhere ? "( " : "") + string.Join(UseOr ? " OR " : " AND ", wheres) + (SeparatedWhere ? " )" : ""), parameters);
    }

    /// <summary>
    /// Whether we want to separate the where condition group with `( )` or not next to the others
    /// </summary>
    public bool SeparatedWhere { get; set; }
}
