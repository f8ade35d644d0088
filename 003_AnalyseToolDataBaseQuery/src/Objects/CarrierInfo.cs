using System;

namespace AnalyseTool.DataBase.Query.Objects;

/// <summary>
/// Details of a carrier (Fixture of Magazine), not of a sub unit inside it.
/// </summary>
public class CarrierInfo : QueryResult
{
    /// <summary>
    /// Whether the carrier is a magazine, fixture or similar. Directly got from the carrier type through the TemporaryParser method.
    /// </summary>
    public bool IsTemporary => TemporaryParser(CarrierIdType);
    
    /// <summary>
    /// Whether the carrier has a deleted date.
    /// </summary>
    public bool HasDeleted { get; set; }

    /// <summary>
    /// The Carrier (Fixture or Magazine) ID
    /// </summary>
    public string CarrierId { get; set; } = string.Empty;

    /// <summary>
    /// The type of the carrier (Fixture or Magazine)
    /// </summary>
    public string CarrierIdType { get; set; } = string.Empty;

    /// <summary>
    /// The type of the carrier (Fixture or Magazine)
    /// </summary>
    public string CarrierType { get; set; } = string.Empty;

    /// <summary>
    /// The lock ID
    /// </summary>
    public string LockId { get; set; } = string.Empty;
    
    public string ShortDescription { get; set; } = string.Empty;

    public string LongDescription { get; set; } = string.Empty;
    
    /// <summary>
    /// What location id is this carrier set to
    /// </summary>
    public string LocationId { get; set; } = string.Empty;

    public string Status { get; set; } = string.Empty;

    public string SupplierId { get; set; } = string.Empty;

    public string UnitId { get; set; } = string.Empty;

    public string UnitIdType { get; set; } = string.Empty;

    public string Position { get; set; } = string.Empty;
    
    /// <summary>
    /// When the carrier link was created
    /// </summary>
    public DateTime? Created { get; set; }

    /// <summary>
    /// When the carrier link was removed, if it was removed. Otherwise, this is null.
    /// </summary>
    public DateTime? Deleted { get; set; }

    /// <summary>
    /// Max capacity of the magazine, if it is a magazine. Otherwise, this is null.
    /// </summary>
    public int? MaxCapacity { get; set; }

    /// <summary>
    /// How many units are actually there of the magazine, if it is a magazine. Otherwise, this is null
    /// </summary>
    public int? ActualCapacity { get; set; }

    /// <summary>
    /// How many times this carrier has been used, if it is a fixture. Otherwise, this is null
    /// </summary>
    public int? UseCount { get; set; }

    public override string ToString()
    {
        return $"{CarrierId} | {CarrierIdType} | {Created} | {Deleted}";
    }

    /// <summary>
    /// Whether the carrier type denotes a temporary carrier (magazine, counter, box, fixture and similar).
    /// </summary>
    /// <param name="carrierType">The carrier type to test a parser</param>
    private static bool TemporaryParser(string carrierType)
    {
        // Matching is by substring, not case sensitive, so any type containing "FIN" also counts
        // as temporary. A null CarrierIdType throws.
        return carrierType.ToUpper().Contains("MAGAZINE") ||
               carrierType.ToUpper().Contains("COUNTER") ||
               carrierType.ToUpper().Contains("BOX") ||
               carrierType.ToUpper().Contains("FIXTURE") ||
               carrierType.ToUpper().Contains("FIN");
    }
}
