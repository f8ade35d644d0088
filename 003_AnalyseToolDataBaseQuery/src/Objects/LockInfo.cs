using System;

namespace AnalyseTool.DataBase.Query.Objects;

/// <summary>
/// Short lock record of a unit or order.
/// </summary>
public class LockInfoShort : QueryResult
{
    public string Id { get; set; }
    public string StepId { get; set; }
    public string Operator { get; set; }
    public string Comment { get; set; }
    public DateTime? Created { get; set; }
}

/// <summary>
/// Full lock record, with the unlock details.
/// </summary>
public class LockInfo : QueryResult
{
    public string Order { get; set; }
    public string LockId { get; set; }
    public string LockOperator { get; set; }
    public string LockComment { get; set; }
    public string LockFrom { get; set; }
    public DateTime? LockCreated { get; set; }
    public DateTime? LockDeleted { get; set; }
    public string UnlockOperator { get; set; }
    public string UnlockComment { get; set; }
}
