/*
 * Property classes for order (job) query results and the records around an order: the order
 * itself, its inventory units, its route steps with their outgoing flows, integrated materials,
 * log entries and the orders a unit passed through. Most of them carry a Job string. OrderStep
 * owns its list of OrderStepFlow, and OrderIntegration feeds the MaterialInfoBase constructor,
 * which copies its Material, MaterialType and MaterialName into Material, PartType and PartName.
 * Apart from the initialised Flow list the classes have no logic.
 */
using System;
using System.Collections.Generic;

namespace AnalyseTool.DataBase.Query.Objects;

/// <summary>
/// MES order (job) record.
/// </summary>
public class OrderInfo : QueryResult
{
    public string Job { get; set; }
    public string JobType { get; set; }
    public string OrderNumber { get; set; }
    public string Material { get; set; }
    public string MaterialType { get; set; }
    public string MaterialGroup { get; set; }
    public string MaterialVersion { get; set; }
    public string PPlan { get; set; }
    public string PPlanVersion { get; set; }
    public DateTime? PPlanReleased { get; set; }
    /// <summary>
    /// Non-nullable bool, so it is false until set, unlike the nullable dates around it.
    /// </summary>
    public bool PPlanComplete { get; set; }
    public DateTime? HistoryUpdated { get; set; }
    public DateTime? Terminated { get; set; }
    public string ProductionArea { get; set; }
    public string Priority { get; set; }
    public string UserComment { get; set; }
    public DateTime? CreationComplete { get; set; }
    public DateTime? TargetStart { get; set; }
    public DateTime? TargetEnd { get; set; }
    public DateTime? ProcessStart { get; set; }
    public DateTime? ProcessEnd { get; set; }
    /// <summary>
    /// The quantities are nullable ints: null means no value was assigned, which differs from 0, so
    /// sums or comparisons need a null check or a ?? default.
    /// </summary>
    public int? QtyTotal { get; set; }
    public int? QtyStarted { get; set; }
    public int? QtyYield { get; set; }
    public int? QtyLoss { get; set; }
    public int? QtyRemoved { get; set; }
    public int? QtyReceived { get; set; }
    public int? QtyYieldTotal { get; set; }
    public int? QtyYieldTarget { get; set; }
    public string UserStringId { get; set; }
    public string LockId { get; set; }
    public DateTime? Created { get; set; }
    public DateTime? Updated { get; set; }
    public bool IsHistory { get; set; }
    /// <summary>
    /// Nullable and separate from the LockId string above; it stays null until a caller fills it,
    /// so a set LockId does not by itself mean LockInfo is present.
    /// </summary>
    public LockInfoShort? LockInfo { get; set; }
}

/// <summary>
/// A unit in the inventory of an order.
/// </summary>
public class OrderInventoryUnit : QueryResult
{
    public string Job { get; set; }
    public string Material { get; set; }
    public string Equipment { get; set; }
    public string SubDevice { get; set; }
    public string UnitId { get; set; }
    public string UnitIdType { get; set; }
    public string ProcessStepId { get; set; }
    public string ProcessStep { get; set; }
    public string SubsetId { get; set; }
    public int? RepeatCounter { get; set; }
    public int? QtyCheckIn { get; set; }
    public int? QtyFail { get; set; }
    public int? QtyYield { get; set; }
    public int? QtyLoss { get; set; }
    public UnitResult Result { get; set; }
    public string UserStringId { get; set; }
    public string LockId { get; set; }
    public DateTime? Created { get; set; }
    public DateTime? Updated { get; set; }
    public LockInfoShort? LockInfo { get; set; }
}

/// <summary>
/// One operation (process step) of an order's route, with the flows leaving it.
/// </summary>
public class OrderStep : QueryResult
{
    public string Job { get; set; }
    public int? StepIndex { get; set; }
    public string ProcessPlan { get; set; }
    public string ProcessGroup { get; set; }
    public string StepName { get; set; }
    public string StepId { get; set; }
    public string StepDescription { get; set; }
    public int? RepeatCounter { get; set; }
    public int? SubsetCounter { get; set; }
    public bool IsOptionalStep { get; set; }
    public string Equipment { get; set; }
    public DateTime? ProcessStart { get; set; }
    public DateTime? ProcessEnd { get; set; }
    public int? QtyYield { get; set; }
    public int? QtyCheckIn { get; set; }
    public int? QtyProcessStart { get; set; }
    public int? QtyProcessEnd { get; set; }
    public int? QtyLoss { get; set; }
    public int? QtyFail { get; set; }
    public int? QtyStartTotal { get; set; }
    public int? QtyYieldTotal { get; set; }
    public string UserStringId { get; set; }
    public string LockId { get; set; }
    public string AttachId { get; set; }
    public DateTime? Created { get; set; }
    public DateTime? Updated { get; set; }
    /// <summary>
    /// Initialised to an empty list, so a step with no outgoing flows has Count 0 rather than null,
    /// and code adding flows can call Add without creating the list first.
    /// </summary>
    public List<OrderStepFlow> Flow { get; set; } = new();
}

/// <summary>
/// A flow from one step of an order to the next; -1 where the step is unknown.
/// </summary>
public class OrderStepFlow : QueryResult
{
    /// <summary>
    /// Nullable ints: besides null, the class comment reserves -1 for an unknown step, so a lookup
    /// by step number has to treat both null and -1 as no step before indexing.
    /// </summary>
    public int? CurrentStep { get; set; }
    public int? NextStep { get; set; }
    public OrderStepFlowType FlowType { get; set; }
    public bool IsOptionalStep { get; set; }
}

/// <summary>
/// A material integrated at a step of an order.
/// </summary>
public class OrderIntegration : QueryResult
{
    public string Job { get; set; }
    public string ProcessStep { get; set; }
    public string ProcessStepId { get; set; }
    public string Material { get; set; }
    public string MaterialType { get; set; }
    public string MaterialGroup { get; set; }
    public string MaterialName { get; set; }
    /// <summary>
    /// Unlike the nullable quantities of the other classes, Qty is a non-nullable double, so it is
    /// 0 until set and can hold fractional amounts.
    /// </summary>
    public double Qty { get; set; }
}

/// <summary>
/// No logic; every member is a string except the nullable Created date, so an entry with no
/// timestamp keeps Created null.
/// </summary>
public class OrderLog : QueryResult
{
    public string Job { get; set; }
    public string Transaction { get; set; }
    public string Comment { get; set; }
    public string Operator { get; set; }
    public DateTime? Created { get; set; }
    public string Log { get; set; }
}

/// <summary>
/// One order a unit went through.
/// </summary>
public class OrderUnitHistory : QueryResult
{
    public string Job { get; set; }
    public string IdType { get; set; }
    public string Material { get; set; }
    public string StationGroup { get; set; }
    public string Station { get; set; }
    public string StationName { get; set; }
    /// <summary>
    /// The per-order unit counts are nullable ints, so a missing count is null, not 0.
    /// </summary>
    public int? CheckIn { get; set; }
    public int? Fail { get; set; }
    public int? Pass { get; set; }
    public int? Scrap { get; set; }
    public DateTime? Created { get; set; }
    public DateTime? Updated { get; set; }
    public DateTime? Terminated { get; set; }
    public string LockId { get; set; }
    public string LockComment { get; set; }
    /// <summary>
    /// Plain bool, false until set; OrderInfo and WipInfo have a field of the same name.
    /// </summary>
    public bool IsHistory { get; set; }
}
