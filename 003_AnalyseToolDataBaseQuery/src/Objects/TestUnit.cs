/*
 * Property classes for rows of a Test and a Fail table, which share the station, hardware,
 * resource, software, collector and substrate fields; neither has logic.
 */
using System;

namespace AnalyseTool.DataBase.Query.Objects;

/// <summary>
/// A row of the Test table.
/// </summary>
public class TestUnit : QueryResult
{
    public long? Id { get; set; }
    public DateTime? TestTimeStamp { get; set; }
    public int? CollectionOrder { get; set; }
    public string EquipmentService { get; set; }
    /// <summary>
    /// PassFail is free text, not a UnitResult, so a verdict is read by comparing strings.
    /// </summary>
    public string PassFail { get; set; }
    public string IdType { get; set; }
    public string StateId { get; set; }
    public string TestType { get; set; }
    public string TestStepId { get; set; }
    public string Station { get; set; }
    public string Hardware { get; set; }
    public string Resource { get; set; }
    public string SoftwareRevision { get; set; }
    public string DataCollector { get; set; }
    public string SubstrateId { get; set; }
    public string SubstrateType { get; set; }
}

/// <summary>
/// A row of the Fail table.
/// </summary>
public class FailUnit : QueryResult
{
    public long? FailId { get; set; }
    /// <summary>
    /// TestId has the same long? type as TestUnit.Id, so fail and test rows can be compared
    /// directly; two nulls compare equal in C#, so check for null first.
    /// </summary>
    public long? TestId { get; set; }
    public DateTime? FailTimeStamp { get; set; }
    public int? CollectionOrder { get; set; }
    public string StateId { get; set; }
    public string Description { get; set; }
    public string FailType1 { get; set; }
    public string FailType2 { get; set; }
    public string IdType { get; set; }
    public string TestStepId { get; set; }
    public string Station { get; set; }
    public string Hardware { get; set; }
    public string Resource { get; set; }
    public string SoftwareRevision { get; set; }
    public string DataCollector { get; set; }
    public string SubstrateId { get; set; }
    public string SubstrateType { get; set; }
}
