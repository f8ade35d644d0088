/*
 * Property classes for product analyse query results of a unit: ProductAnalyzeInfo carries a short
 * set of record and analyse fields with their two dates, and ProductAnalyzeAllInfo carries the
 * full row with plant, unit, detection, causer, user and price fields. Neither has logic, and the
 * short class holds no unit id or material of its own.
 */
using System;

namespace AnalyseTool.DataBase.Query.Objects;

/// <summary>
/// Essential product analyse record of a unit.
/// </summary>
public class ProductAnalyzeInfo : QueryResult
{
    /// <summary>
    /// Every field but the two dates is a string, statuses and states included, so comparisons on
    /// them are text comparisons.
    /// </summary>
    public string RecordUser { get; set; }
    public string RecordStation { get; set; }
    public string RecordFault { get; set; }
    public string RecordStatus { get; set; }
    public string AnalyzeUser { get; set; }
    public string AnalyzeStatus { get; set; }
    public string AnalyzeState { get; set; }
    public string AnalyzeDescription { get; set; }
    public DateTime? RecordDate { get; set; }
    public DateTime? AnalyzeDate { get; set; }
}

/// <summary>
/// Full product analyse record of a unit.
/// </summary>
public class ProductAnalyzeAllInfo : QueryResult
{
    public string Plant { get; set; }
    public string Building { get; set; }
    public string FocusFactory { get; set; }
    public string ProductFamily { get; set; }
    public string AccountingProductFamily { get; set; }
    public string UnitId { get; set; }
    public string UnitIdType { get; set; }
    public string SubsetId { get; set; }
    public string Material { get; set; }
    public string Location { get; set; }
    public string Order { get; set; }
    public string ProductionVersion { get; set; }
    public string Customer { get; set; }
    public string ProductType { get; set; }
    public string Subgroup { get; set; }
    public string DetectionProduction { get; set; }
    public string DetectionLine { get; set; }
    public string DetectionStation { get; set; }
    public string DetectionOperationNumber { get; set; }
    public string DetectionWorkCenterGroup { get; set; }
    public string DetectedFault { get; set; }
    public string DetectionParms { get; set; }
    public string Status { get; set; }
    public string AnalyzeState { get; set; }
    public string Shift { get; set; }
    public string Message { get; set; }
    public string CauserBuilding { get; set; }
    public string CauserProduction { get; set; }
    public string CauserLine { get; set; }
    public string CauserStation { get; set; }
    public string CauserFault { get; set; }
    public string CauserParams { get; set; }
    public string Status2 { get; set; }
    public string Protocol { get; set; }
    public string ProtocolType { get; set; }
    public string CostCollector { get; set; }
    /// <summary>
    /// Price and PredictedPrice are strings here, unlike the double? Price of SapMaterialInfo, so
    /// arithmetic needs parsing first and must allow for text that is not a number.
    /// </summary>
    public string Price { get; set; }
    public string ComputerName { get; set; }
    public string UserName { get; set; }
    public string UserFullName { get; set; }
    public string UserName2 { get; set; }
    public string UserFullName2 { get; set; }
    public string MesStation { get; set; }
    public string PredictedPrice { get; set; }
    public string CarrierId { get; set; }
    public string CarrierPosition { get; set; }
    public string TransactionType { get; set; }
    public DateTime? DetectionDate { get; set; }
    public DateTime? Date2 { get; set; }
    public DateTime? MesDate { get; set; }
    /// <summary>
    /// Week is a nullable int kept beside DetectionDate; nothing here derives one from the other,
    /// so they can disagree if set separately.
    /// </summary>
    public int? Week { get; set; }
}
