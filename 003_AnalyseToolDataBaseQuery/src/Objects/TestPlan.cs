namespace AnalyseTool.DataBase.Query.Objects;

/// <summary>
/// Header of a test plan; Name holds the plan name once found.
/// </summary>
public class TestPlanHeader : QueryResult
{
    public string Release { get; set; }
    public string Version { get; set; }
    public string Description { get; set; }
    public string AccessGroup { get; set; }
    public string Group { get; set; }
}

public class TestPlanParameter : QueryResult
{
    public string Nr { get; set; }
    public string Value { get; set; }
    public string Parameter { get; set; }
    public string Format { get; set; }
}

public class TestPlanTestStep : QueryResult
{
    public string Sequence { get; set; }
    public string Id { get; set; }
    public string StepName { get; set; }
    public string SubSequence { get; set; }
    public string Description { get; set; }
    public string DataType { get; set; }
    public string Format { get; set; }
    public string Unit { get; set; }
    public float MinValue { get; set; }
    public float MaxValue { get; set; }
}

public class TestPlanAttribute : QueryResult
{
    public string Sequence { get; set; }
    public string Description { get; set; }
    public string Result { get; set; }

    /// <summary>
    /// The attribute's group name is its Name, as TestPlanHeader keeps the plan name in Name.
    /// </summary>
    public string GroupName { get => Name; set => Name = value; }
    public string GroupDescription { get; set; }
}
