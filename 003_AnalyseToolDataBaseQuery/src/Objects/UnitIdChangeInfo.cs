using System;

namespace AnalyseTool.DataBase.Query.Objects;

/// <summary>
/// Each change of the UnitID throughout the flow of the unit (known as genealogy)
/// Useful to view alternative ids for a given unit
/// </summary>
public class UnitIdChangeInfo : QueryResult
{
    /// <summary>
    /// The "before" Unit ID
    /// </summary>
    public string InUnitId { get; set; } = string.Empty;

    /// <summary>
    /// The type of the "before" unit ID
    /// </summary>
    public string InUnitIdType { get; set; } = string.Empty;

    /// <summary>
    /// The "after" unit ID
    /// </summary>
    public string OutUnitId { get; set; } = string.Empty;

    /// <summary>
    /// The type of the "after" unit ID
    /// </summary>
    public string OutUnitIdType { get; set; } = string.Empty;

    /// <summary>
    /// When the change happened
    /// </summary>
    public DateTime? Created { get; set; }
}
