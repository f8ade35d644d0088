/*
 * Property classes for a unit's WIP data: WipInfo can point to another WipInfo through
 * LatestStatus, MamaInfo holds the unit's MAMA record, BuildInfo describes a part built in or out,
 * and WipHistoryLog holds one transaction. WipInfo and MamaInfo each keep a LockId string next to
 * an optional LockInfo object. None of them has logic.
 */
using System;

namespace AnalyseTool.DataBase.Query.Objects;

/// <summary>
/// WIP record of a unit.
/// </summary>
public class WipInfo : QueryResult
{
    public string Order { get; set; }
    public string Job { get; set; }
    public DateTime? OrderTerminated { get; set; }
    public string UnitId { get; set; }
    public string LockId { get; set; }
    public string SubsetId { get; set; }
    public string Process { get; set; }
    public string UnitIdType { get; set; }
    public string Material { get; set; }
    public string Equipment { get; set; }
    public string Station { get; set; }
    public string StationDescription { get; set; }
    public UnitResult Result { get; set; }
    /// <summary>
    /// State uses UnitState while Result uses UnitResult; they are separate values and both must be
    /// read.
    /// </summary>
    public UnitState State { get; set; }
    public DateTime? Created { get; set; }
    public DateTime? Updated { get; set; }
    /// <summary>
    /// OrderLockId is separate from the unit's own LockId, so an order lock and a unit lock are
    /// held independently.
    /// </summary>
    public string OrderLockId { get; set; }
    public bool IsHistory { get; set; }
    public int? AssemblyCount { get; set; }
    /// <summary>
    /// Null until filled, even when LockId is set.
    /// </summary>
    public LockInfoShort? LockInfo { get; set; }

    /// <summary>
    /// The scrapped record this one replaced as the latest, if any.
    /// </summary>
    public WipInfo? LatestStatus { get; set; }
}

/// <summary>
/// MAMA record of a unit.
/// </summary>
public class MamaInfo : QueryResult
{
    public string UnitId { get; set; }
    public string UnitIdType { get; set; }
    public string Material { get; set; }
    public string LockId { get; set; }
    public LockInfoShort? LockInfo { get; set; }
}

/// <summary>
/// A part or semi built into or out of a unit.
/// </summary>
public class BuildInfo : QueryResult
{
    public BuildType Type { get; set; }
    public string UnitId { get; set; }
    public string UnitIdType { get; set; }
    public string Material { get; set; }
    public string Description { get; set; }
    public DateTime? Created { get; set; }
    public DateTime? Removed { get; set; }
    public DateTime? Updated { get; set; }
}

/// <summary>
/// One WIP history transaction of a unit.
/// </summary>
public class WipHistoryLog : QueryResult
{
    public string BaseUnitId { get; set; }
    public string TransactionType { get; set; }
    public string SrcOrder { get; set; }
    public string DstOrder { get; set; }
    public string SrcProcessId { get; set; }
    public string DstProcessId { get; set; }
    public string SrcProcessStep { get; set; }
    public string DstProcessStep { get; set; }
    public string SrcStepDescription { get; set; }
    public string DstStepDescription { get; set; }
    public string SrcEquipment { get; set; }
    public string DstEquipment { get; set; }
    public string UnitIdIn { get; set; }
    public string UnitIdInType { get; set; }
    public string UnitIdOut { get; set; }
    public string UnitIdOutType { get; set; }
    public string Operator { get; set; }
    public string Comment { get; set; }
    /// <summary>
    /// Unlike most counts in these classes, the quantities are non-nullable ints, so an unset
    /// quantity reads as 0 and cannot be told apart from a real zero.
    /// </summary>
    public int Qty { get; set; }
    public int QtyLoss { get; set; }
    public int QtyFail { get; set; }
    public int CreatedSub { get; set; }
    public DateTime? Created { get; set; }
}
