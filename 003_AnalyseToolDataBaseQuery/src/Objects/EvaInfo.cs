/*
 * Plain property classes that carry test-run query results: EvaInfo describes one run of a unit
 * and can hold EvaTestRunInfo rows in FailRuns, while EvaTestInfoText holds only an id,
 * description and text. Each derives from QueryResult and has no logic except the TestId alias.
 */
using System;
using System.Collections.Generic;

namespace AnalyseTool.DataBase.Query.Objects;

/// <summary>
/// One test run (EVA) of a unit.
/// </summary>
public class EvaInfo : QueryResult
{
    public string UnitId { get; set; }
    public DateTime? RunDate { get; set; }
    public string UnitIdType { get; set; }
    public string Material { get; set; }
    public UnitResult Result { get; set; }
    public string TestPlan { get; set; }
    public string TestPlanVersion { get; set; }
    public string Station { get; set; }
    public string TestSoftware { get; set; }
    public string TestSoftwareVersion { get; set; }
    public string TestSoftwareType { get; set; }
    public string Order { get; set; }
    public string RunKey { get; set; }
    public string RunSeq { get; set; }
    /// <summary>
    /// Nullable and not initialised, so it stays null until a caller assigns a list; check it
    /// before iterating.
    /// </summary>
    public List<EvaTestRunInfo>? FailRuns { get; set; }
}

/// <summary>
/// One measurement of a test run; a null value or limit is NaN.
/// </summary>
public class EvaTestRunInfo : QueryResult
{
    public string Sequence { get; set; }
    public string SubSequence { get; set; }
    public string Id { get; set; }
    /// <summary>
    /// Read-only alias: reading TestId returns whatever Id holds, and it cannot be set on its own.
    /// </summary>
    public string TestId => Id;
    public string Description { get; set; }
    public float? Value { get; set; }
    public float? MinValue { get; set; }
    public float? MaxValue { get; set; }
    public UnitResult Result { get; set; }
    public string ValueType { get; set; }
    public string Attribute { get; set; }
    public string TextInfo { get; set; }
}

public class EvaTestInfoText : QueryResult
{
    public string Id { get; set; }
    public string Description { get; set; }
    public string TextInfo { get; set; }
}
