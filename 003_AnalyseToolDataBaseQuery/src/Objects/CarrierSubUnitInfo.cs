using System;

namespace AnalyseTool.DataBase.Query.Objects;

/// <summary>
/// Details of either a Fixture or Magazine of a unit, not a main carrier
/// </summary>
public class CarrierSubUnitInfo : QueryResult
{
    /// <summary>
    /// The UnitID that is related to these info IDs
    /// </summary>
    public string UnitId { get; set; } = string.Empty;

    /// <summary>
    /// The type of the UnitID
    /// </summary>
    public string UnitIdType { get; set; } = string.Empty;

    /// <summary>
    /// The Carrier (Fixture or Magazine) ID
    /// </summary>
    public string CarrierId { get; set; } = string.Empty;

    /// <summary>
    /// The type of the carrier (Fixture or Magazine)
    /// </summary>
    public string CarrierIdType { get; set; } = string.Empty;

    /// <summary>
    /// The position of the carrier where the unit is located
    /// </summary>
    public string Position { get; set; } = string.Empty;

    /// <summary>
    /// When the unit was added to the carrier
    /// </summary>
    public DateTime? Created { get; set; }

    /// <summary>
    /// When the unit was removed from the carrier, if it was removed. Otherwise, this is null.
    /// </summary>
    public DateTime? Deleted { get; set; }

    /// <summary>
    /// Wether the unit was removed from this carrier. Also set if the position includes "s" or 'S'
    /// </summary>
    public bool IsDeleted => Deleted is not null || Position.Contains("S") || Position.Contains("s");

    /// <summary>
    /// UnitIdType is not included in the text.
    /// </summary>
    public override string ToString()
    {
        return $"{UnitId} | {CarrierId} | {CarrierIdType} | {Position} | {Created} | {Deleted}";
    }
}
