/*
 * Checks the Query methods behind the order pages and pop-ups against rows inserted per test into
 * two databases, Db.Mes and Db.Pa. Db.Reset clears both before each test. Helpers seed a fixed set
 * of five jobs and five inventory units, and build the filter arrays that the inventory page's
 * unit-state filter passes. Each test inserts only the columns it reads and calls Query with the
 * filters, pages, sorts or QuerySettings a page would pass. It then asserts row order, counts and
 * mapped properties. Query's private BuildWhere is reached by reflection to check the text emitted
 * for a blank search group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Analyse.Pane.Extensions.DataBaseCollections;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Core.Enums;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.RemoteAdapters;
using AnalyseTool.DataBase.Query;
using AnalyseTool.DataBase.Query.Objects;
using AnalyseTool.Pages.OrderSearchPage.OrderInfoPageSubPages;
using Oracle.ManagedDataAccess.Client;
using Xunit;

namespace AnalyseTool.Tests;

/// <summary>
/// The order, material and analysis queries (003 Query with DefaultQueries.sql) on rows inserted into the
/// PostgreSQL stand-ins, called with the filters, pages and sorts 001's order pages and pop-ups pass.
/// </summary>
[Collection(Db.Collection)]
public class OrderQueryTests : IAsyncLifetime
{
    public Task InitializeAsync() => Db.Reset();
    public Task DisposeAsync() => Task.CompletedTask;

    private static Task Mes(string sql) => Db.Exec(Db.Mes, sql);
    private static Task Pa(string sql) => Db.Exec(Db.Pa, sql);
    /// <summary>
    /// Joins ids with spaces so order and content can be compared in one string.
    /// </summary>
    private static string Ids(IEnumerable<string> ids) => string.Join(" ", ids);

    /// <summary>
    /// By UPDATED, newest first, the jobs run J3, J1, J2, J4, J5. J3 and J4 are history rows.
    /// QTY_TOTAL is 10, 5, 20, 1 and 50.
    /// </summary>
    private static Task Jobs() =>
        Mes("INSERT INTO WIP.JOBS (JOB, JOB_TYPE, ORDER_NUMBER, MATERIAL, MATERIAL_TYPE, MATERIAL_VERSION, QTY_TOTAL, IS_HISTORY, CREATED, UPDATED) VALUES " +
            "('J1', 'PROD', '100', 'M1', 'FERT', 'A', 10, 'FALSE', '2026-01-01', '2026-01-05'), ('J2', 'PROD', '200', 'M2', 'FERT', 'A', 5, 'FALSE', '2026-01-02', '2026-01-04'), " +
            "('J3', 'REWORK', '300', 'M1', 'FERT', 'B', 20, 'TRUE', '2026-01-03', '2026-01-06'), ('J4', 'PROD', '400', 'X1', 'HALB', 'A', 1, 'TRUE', '2026-01-04', '2026-01-03'), " +
            "('J5', 'PROD', '500', 'M5', 'FERT', 'A', 50, 'FALSE', '2026-01-05', '2026-01-02')");

    // The inventory page's unit-state filters (OrderInventoryPageViewModel): 0 = any quantity set, 2 = none set.
    private static QueryFilter[] State(int state) => state == 0
        ? [new QueryFilterGroup { UseOr = true, SeparatedWhere = true, Filters = Qty(TextMatchMode.NotEquals) }]
        : Qty(TextMatchMode.Equals);

    /// <summary>
    /// Compares the four quantity columns as case-sensitive text against 0. The unit-state filters
    /// are built from these four comparisons.
    /// </summary>
    private static QueryFilter[] Qty(TextMatchMode mode) => new[] { "QTY_CHECKIN", "QTY_YIELD", "QTY_LOSS", "QTY_FAIL" }
        .Select(c => (QueryFilter)new OracleTextMatchQueryFilter { CaseSensitive = true, Column = c, MatchMode = mode, SrcText = "0" }).ToArray();

    /// <summary>
    /// For J1: U1 has yield, U2 is checked in and locked by L1, U3 has every quantity zero and lock
    /// text 0, and U4 failed. J2 has only U9. By UPDATED the J1 units run U3 13:00, U2 12:00, U1
    /// 11:00, U4 10:00.
    /// </summary>
    private static Task Inventory() =>
        Mes("INSERT INTO WIP.V_WIP_SUBSET_JOIN (JOB, UNIT_ID_IN, UNIT_ID_IN_TYPE, PROCESS_STEP_ID, PROCESS_STEP, EQUIPMENT, LOCK_DESCRIPT, QTY_CHECKIN, QTY_FAIL, QTY_YIELD, QTY_LOSS, CREATED, UPDATED) VALUES " +
            "('J1', 'U1', 'DMC', 20, 'OP20', 'EQ20', NULL, 0, 0, 1, 0, '2026-01-02 08:00', '2026-01-02 11:00'), ('J1', 'U2', 'DMC', 10, 'OP10', 'EQ10', 'L1', 1, 0, 0, 0, '2026-01-02 08:00', '2026-01-02 12:00'), " +
            "('J1', 'U3', 'DMC', 10, 'OP10', 'EQ10', '0', 0, 0, 0, 0, '2026-01-02 08:00', '2026-01-02 13:00'), ('J1', 'U4', 'DMC', 20, 'OP20', 'EQ20', NULL, 0, 1, 0, 0, '2026-01-02 08:00', '2026-01-02 10:00'), " +
            "('J2', 'U9', 'DMC', 20, 'OP20', 'EQ20', NULL, 0, 0, 1, 0, '2026-01-02 08:00', '2026-01-02 09:00')");

    [Fact]
    public async Task GetOrderInfoReadsTheOrderWithItsLock()
    {
        // PPLAN_COMPLETE 'Y' is read as true. QTY_LOSS and TERMINATED are NULL and must stay null.
        // The lock row is joined through LOCK_ID L7.
        await Mes("INSERT INTO WIP.JOBS (JOB, JOB_TYPE, MATERIAL, PPLAN_NAME, PPLAN_COMPLETE, LOCK_ID, QTY_TOTAL, QTY_YIELD, QTY_LOSS, TARGET_END, TERMINATED) VALUES " +
                  "('J1', 'PROD', 'M1', 'PP1', 'Y', 'L7', 10, 7, NULL, '2026-02-01', NULL)");
        await Mes("INSERT INTO WIP.LOCKS (LOCK_DESCRIPT, STEP_ID, OPERATOR, USER_COMMENT) VALUES ('L7', '20', 'op', 'material missing')");

        var query = new Query();
        var order = await query.GetOrderInfo("J1");
        Assert.Equal(("J1", "PROD", "M1", "PP1", true), (order.Job, order.JobType, order.Material, order.PPlan, order.PPlanComplete));
        Assert.Equal((10, 7, (int?)null, new DateTime(2026, 2, 1), (DateTime?)null), (order.QtyTotal, order.QtyYield, order.QtyLoss, order.TargetEnd, order.Terminated));
        Assert.Equal(("L7", "20", "material missing"), (order.LockInfo.Id, order.LockInfo.StepId, order.LockInfo.Comment));
        Assert.Equal("M1", (await query.GetOrderMaterial("J1")).Value);
        // An unknown job returns an object whose Job is null, not a null result.
        Assert.Null((await query.GetOrderInfo("J9")).Job);
    }

    [Fact]
    public async Task GetOrderInfoPageAsyncPagesFiltersAndSortsForEachLocator()
    {
        await Jobs();
        var query = new Query();
        var byUpdated = new QueryOrder { Column = "UPDATED", OrderType = QueryOrderType.Desc };

        // All (the list page's default locator and sort): every order, page 2 of 3 rows each.
        var (count, page) = await query.GetOrderInfoPageAsync(null, new QueryPage { PageIndex = 2, PageSize = 3 }, byUpdated, QueryLocator.All);
        Assert.Equal((5, "J4 J5"), (count, Ids(page.Values.Select(o => o.Job))));
        (_, page) = await query.GetOrderInfoPageAsync(null, new QueryPage { PageSize = 3 }, byUpdated);
        Assert.Equal(["J3", "J1", "J2"], page.Values.Select(o => o.Job));
        Assert.Equal(("M1", "FERT", "B", 20, true), (page.Values[0].Material, page.Values[0].MaterialType, page.Values[0].MaterialVersion, page.Values[0].QtyTotal, page.Values[0].IsHistory));

        // Online, header text and number filters, smallest quantity first.
        (count, page) = await query.GetOrderInfoPageAsync(
            [new OracleTextMatchQueryFilter { Column = "PRODUCT_DEFINITION", SrcText = "m", MatchMode = TextMatchMode.Contains },
             new OracleNumberQueryFilter { Column = "QTY_TOTAL", Mode = NumberMatchMode.Less, NumberValue = 20 }],
            new QueryPage(), new QueryOrder { Column = "QTY_TOTAL", OrderType = QueryOrderType.Asc }, QueryLocator.Online);
        Assert.Equal((2, "J2 J1"), (count, Ids(page.Values.Select(o => o.Job))));

        // Offline is the history: number text match (TO_CHAR) and a date range from a day, oldest first.
        var history = await query.GetOrderInfoPageAsync(null, new QueryPage(), new QueryOrder { Column = "CREATED", OrderType = QueryOrderType.Asc }, QueryLocator.History);
        Assert.Equal(["J3", "J4"], history.List.Values.Select(o => o.Job));
        (count, page) = await query.GetOrderInfoPageAsync(
            [new OracleNumberQueryFilter { Column = "QTY_TOTAL", Mode = NumberMatchMode.StartsWith, TextValue = "2" },
             new OracleDateTimeQueryFilter { Column = "CREATED", Mode = DateTimeFilterMode.Range, From = new DateTime(2026, 1, 3) }], new QueryPage(), null, QueryLocator.Offline);
        Assert.Equal((1, "J3"), (count, Ids(page.Values.Select(o => o.Job))));

        // The order page's search bar: one OR group over four columns, passed by name as queryID.
        QueryFilter[] search = [new QueryFilterGroup { UseOr = true, SeparatedWhere = true, Filters = new[] { "JOB", "ORDER_NUMBER", "PRODUCT_DEFINITION", "PRODUCT_VERSION" }
            .Select(c => (QueryFilter)new OracleTextMatchQueryFilter { Column = c, SrcText = "m1", MatchMode = TextMatchMode.Equals }).ToArray() }];
        (count, page) = await query.GetOrderInfoPageAsync(search, new QueryPage { PageSize = 1 }, byUpdated, queryID: QueryLocator.None);
        Assert.Equal((2, "J3"), (count, Ids(page.Values.Select(o => o.Job))));
    }

    [Fact]
    public async Task BlankSearchTextAddsNoCondition()
    {
        // The search bar's OR group (OrderSearchBarViewModel preview, OrderListPageViewModel) with blank text.
        var blank = new QueryFilterGroup { UseOr = true, SeparatedWhere = true, Filters = new[] { "JOB", "ORDER_NUMBER", "PRODUCT_DEFINITION", "PRODUCT_VERSION" }
            .Select(c => (QueryFilter)new OracleTextMatchQueryFilter { Column = c, SrcText = " " }).ToArray() };
        var buildWhere = typeof(Query).GetMethod("BuildWhere", BindingFlags.NonPublic | BindingFlags.Static)!;
        // Reads only the WHERE text from the (text, parameters) pair that BuildWhere returns.
        string Where(params QueryFilter[] filters) => (((string, List<OracleParameter>))buildWhere.Invoke(null, [filters])!).Item1;
        // Whitespace-only text in every group member adds no condition, so no WHERE appears at
        // all.
        Assert.Equal(string.Empty, Where(blank));
        // Next to the blank group, the job-type filter is the only clause in the text.
        Assert.Equal(" WHERE UPPER(JOB_TYPE) = UPPER(:p6)", Where(blank, new OracleTextMatchQueryFilter { Column = "JOB_TYPE", SrcText = "rework", MatchMode = TextMatchMode.Equals }));

        // The preview's query: the six newest orders.
        await Jobs();
        // With the blank group the query behaves as unfiltered: all five jobs, newest update
        // first.
        var (count, page) = await new Query().GetOrderInfoPageAsync([blank], new QueryPage { PageSize = 6 }, new QueryOrder { Column = "UPDATED", OrderType = QueryOrderType.Desc }, QueryLocator.All);
        Assert.Equal((5, "J3 J1 J2 J4 J5"), (count, Ids(page.Values.Select(o => o.Job))));
    }

    [Fact]
    public async Task InventoryRowsShowEachUnitsResult()
    {
        await Inventory();
        var (_, rows) = await new Query().GetOrderInventoryPageAsync("J1", new List<QueryFilter>(), new QueryPage(), new QueryOrder { Column = "UNIT_ID_IN", OrderType = QueryOrderType.Asc });
        // Yield gives Pass, a check-in quantity gives CheckIn, all zeros give None, and a fail
        // quantity gives Fail.
        Assert.Equal([("U1", UnitResult.Pass), ("U2", UnitResult.CheckIn), ("U3", UnitResult.None), ("U4", UnitResult.Fail)],
            rows.Values.Select(u => new OrderInventoryUnitViewModel(u)).Select(u => (u.UnitId, u.Result)));
    }

    [Fact]
    public async Task InventorySeriesAreNumberedFromOneAndNoUnitsGiveNone()
    {
        await Inventory();
        var query = new Query();
        // Only J1's units form one series, numbered 1. A job without units gives no series.
        Assert.Equal([("J1", 1)], (await query.GetOrderInventory("J1")).ToWipLimiterSeriesModels().Select(s => (s.Job, s.Index)));
        Assert.Empty((await query.GetOrderInventory("J9")).ToWipLimiterSeriesModels());
    }

    [Fact]
    public async Task OrderInventoryPagesAndCounts()
    {
        await Inventory();
        await Mes("INSERT INTO WIP.LOCKS (LOCK_DESCRIPT, STEP_ID, OPERATOR, USER_COMMENT) VALUES ('L1', '10', 'op', 'hold')");
        // The run U1 belongs to J2, so only U4 pairs with J1 in the EVA match below.
        await Mes("INSERT INTO EVA.RUNS (RUNID, JOB) VALUES ('U4', 'J1'), ('U1', 'J2')");
        var query = new Query();

        // The inventory page: unit-state filter, newest update first, 2 a page.
        var (total, rows) = await query.GetOrderInventoryPageAsync("J1", State(0), new QueryPage { PageSize = 2 }, new QueryOrder { Column = "UPDATED", OrderType = QueryOrderType.Desc });
        Assert.Equal(3, total);
        Assert.Equal(["U2", "U1"], rows.Values.Select(u => u.UnitId));
        // U2's lock L1 is joined to its LOCKS row for step id and comment.
        Assert.Equal(("L1", "10", "hold", 1, "OP10"), (rows.Values[0].LockInfo.Id, rows.Values[0].LockInfo.StepId, rows.Values[0].LockInfo.Comment, rows.Values[0].QtyCheckIn, rows.Values[0].ProcessStep));
        (total, rows) = await query.GetOrderInventoryPageAsync("J1", State(2), new QueryPage { PageIndex = 1 }, null);
        // State 2 keeps only U3. Its lock text 0 yields no LockInfo, as checked next.
        Assert.Equal((1, "U3"), (total, Ids(rows.Values.Select(u => u.UnitId))));
        Assert.Null(rows.Values[0].LockInfo);

        // The order pop-up: settings with a custom where, sort and page; the count is over the where.
        var settings = new QuerySettings { Page = 2, ResultCount = 2, OrderBy = "UNIT_ID_IN ASC", CustomWhere = " AND ( QTY_CHECKIN > 0 OR QTY_YIELD > 0 OR QTY_LOSS > 0 OR QTY_FAIL > 0 ) " };
        var popUp = await query.GetOrderInventory("J1", settings);
        Assert.Equal((3, "U4"), (popUp.InitialCount, Ids(popUp.Values.Select(u => u.UnitId))));
        var all = await query.GetOrderInventory("J1");
        // Without settings every J1 unit comes back in no guaranteed order, so the ids are sorted
        // before comparing.
        Assert.Equal((4, "U1 U2 U3 U4"), (all.InitialCount, Ids(all.Values.Select(u => u.UnitId).Order())));
        // The value is passed as a quoted SQL literal, and the count covers every J1 row.
        Assert.Equal(4, await query.GetResultCount("WIP.V_WIP_SUBSET_JOIN", "JOB", "'J1'"));
        Assert.Equal(["U4"], (await query.GetOrderInventoryEvaMatch("J1")).Values.Select(u => u.UnitId));
        Assert.Equal(["U4"], (await query.GetOrderInventoryEvaMatch("J1", new QuerySettings { ResultCount = 2, OrderBy = "UNIT_ID_IN" })).Values.Select(u => u.UnitId));
    }

    [Fact]
    public async Task InventoryHeaderFilterOnProcessStepIdKeepsTheUnitsAtThatStep()
    {
        // The grid's PROCESS_STEP_ID text filter (OrderInventoryPageViewModel) on a number column, matched as text as in Oracle.
        await Inventory();
        // PROCESS_STEP_ID is numeric but matched as text: 10 selects U2 and U3, and 20 selects U1
        // and U4.
        async Task<(int, string)> AtStep(TextMatchMode mode, string text)
        {
            var (total, rows) = await new Query().GetOrderInventoryPageAsync("J1", [new OracleTextMatchQueryFilter { Column = "PROCESS_STEP_ID", SrcText = text, MatchMode = mode }],
                new QueryPage(), new QueryOrder { Column = "UNIT_ID_IN", OrderType = QueryOrderType.Asc });
            return (total, Ids(rows.Values.Select(u => u.UnitId)));
        }
        Assert.Equal((2, "U2 U3"), await AtStep(TextMatchMode.Contains, "10"));
        Assert.Equal((2, "U1 U4"), await AtStep(TextMatchMode.Equals, "20"));
    }

    [Fact]
    public async Task GetOrderOperationFlowHangsEachStepsSuccessorsOnIt()
    {
        await Mes("INSERT INTO WIP.JOB_STEPS (JOB, PROCESS_STEP_ID, PROCESS_STEP, DESCRIPTION_SHORT, EQUIPMENT_LIST, MANDATORY, QTY_YIELD) VALUES " +
                  "('J1', 10, 'OP10', 'Print', 'EQ10', 'Y', 5), ('J1', 20, 'OP20', 'Solder', 'EQ20', 'Y', 4), ('J1', 30, 'OP30', 'Rework', 'EQ30', 'N', NULL), ('J2', 10, 'OP10', 'Print', 'EQ10', 'Y', 1)");
        // The map has J1 flows 10 to 20, 20 to 30, 20 to 99, 30 to 20, and 50 to 10, where step 50
        // does not exist. It also has one J2 flow, so the test shows which entries end up on which
        // step.
        await Mes("INSERT INTO WIP.JOB_STEP_MAP VALUES ('J1', 10, 20, 'YIELD'), ('J1', 20, 30, 'FAIL'), ('J1', 20, 99, 'YieldAndFail'), ('J1', 30, 20, 'YIELD'), ('J1', 50, 10, 'YIELD'), ('J2', 10, 20, 'YIELD')");

        var steps = (await new Query().GetOrderOperationFlow("J1")).Values;
        // Steps come in id order. MANDATORY 'N' makes step 30 optional.
        Assert.Equal([(10, "OP10", "Print", false), (20, "OP20", "Solder", false), (30, "OP30", "Rework", true)], steps.Select(s => (s.StepIndex.Value, s.StepId, s.StepName, s.IsOptionalStep)));
        Assert.Equal((5, (int?)null), (steps[0].QtyYield, steps[2].QtyYield));
        Assert.Equal([(10, 20, OrderStepFlowType.Yield)], steps[0].Flow.Select(f => (f.CurrentStep, f.NextStep, f.FlowType)));
        // Step 20 has two successors in no fixed order, so they are sorted before comparing. Step
        // 30 keeps its single flow back to 20.
        Assert.Equal([(30, OrderStepFlowType.Fail), (99, OrderStepFlowType.YieldAndFail)], steps[1].Flow.Select(f => (f.NextStep, f.FlowType)).Order());
        Assert.Single(steps[2].Flow);
    }

    [Fact]
    public async Task IntegrationsOfTheOrderItsStepAndItsBom()
    {
        await Mes("INSERT INTO WIP.JOBS (JOB, MATERIAL) VALUES ('J1', 'M1')");
        await Mes("INSERT INTO WIP.JOB_STEPS (JOB, PROCESS_STEP_ID, EQUIPMENT_LIST) VALUES ('J1', 10, 'EQ10'), ('J1', 20, 'EQ20')");
        // C3 has no MATERIALS row but is still listed. The J2 row must not appear.
        await Mes("INSERT INTO WIP.JOB_MATERIALS VALUES ('J1', 20, 'OP20', 'C3', 4), ('J1', 10, 'OP10', 'C1', 2), ('J1', 20, 'OP20', 'C2', 1.5), ('J2', 10, 'OP10', 'C1', 1)");
        await Mes("INSERT INTO WIP.MATERIALS (PART_NUMBER, PART_NAME, PART_TYPE, PART_GROUP) VALUES ('C1', 'Chip', 'ROH', 'IC'), ('C2', 'Cap', 'ROH', 'PAS')");
        await Pa("INSERT INTO dbo.Bom VALUES ('M1', 'EQ10', 'OP10', 'C1', 'ROH', 'IC', 'Chip', 2), ('M1', 'EQ20', 'OP20', 'C2', 'ROH', 'PAS', 'Cap', 1.5), " +
                 "('M1', 'EQX', 'OPX', 'C9', 'ROH', 'PAS', 'Res', 1), ('M2', 'EQ10', 'OP10', 'C5', 'ROH', 'IC', 'Chip5', 1)");
        var query = new Query();

        var all = (await query.GetOrderAllIntegrations("J1")).Values;
        // Rows come ordered by step id, then material. Quantities are read as doubles, 1.5
        // included.
        Assert.Equal([("10", "C1", 2d), ("20", "C2", 1.5), ("20", "C3", 4d)], all.Select(i => (i.ProcessStepId, i.Material, i.Qty)));
        Assert.Equal(("J1", "OP10", "Chip", "ROH", "IC"), (all[0].Job, all[0].ProcessStep, all[0].MaterialName, all[0].MaterialType, all[0].MaterialGroup));
        Assert.Equal(["C2", "C3"], (await query.GetOrderStepIntegrations("J1", "OP20", "20")).Values.Select(i => i.Material));

        // As the operations page: the order's material and the equipment of its steps.
        var material = (await query.GetOrderMaterial("J1")).Value;
        var equipment = (await query.GetOrderOperationFlow("J1")).Values.Select(s => s.Equipment).ToArray();
        // The BOM rows for M1 are kept only when their equipment is one of the order's steps. This
        // drops the EQX row, and the M2 row has another material.
        var bom = (await query.GetOrderBomIntegrations(material, equipment)).Values;
        Assert.Equal([("OP10", "C1", "Chip", 2d), ("OP20", "C2", "Cap", 1.5)], bom.Select(i => (i.ProcessStep, i.Material, i.MaterialName, i.Qty)));
    }

    [Fact]
    public async Task GetOrderLogNewestFirst()
    {
        await Mes("INSERT INTO WIP.JOB_LOG VALUES ('J1', 'CREATE', NULL, 'op', 'created', '2026-01-01 08:00'), ('J1', 'LOCK', 'hold', 'op2', 'locked', '2026-01-02 08:00'), ('J2', 'CREATE', NULL, 'op', 'created', '2026-01-03 08:00')");
        var log = (await new Query().GetOrderLog("J1")).Values;
        // Only J1's entries, newest first. The NULL comment is read as an empty string.
        Assert.Equal([("LOCK", "hold", "op2", "locked"), ("CREATE", "", "op", "created")], log.Select(l => (l.Transaction, l.Comment, l.Operator, l.Log)));
        Assert.Equal(new DateTime(2026, 1, 2, 8, 0, 0), log[0].Created);
    }

    [Fact]
    public async Task HistorySubPageLoadsTheOrderLogOnceAndOnRefresh()
    {
        await Mes("INSERT INTO WIP.JOB_LOG VALUES ('J1', 'CREATE', NULL, 'op', 'created', '2026-01-01 08:00'), ('J2', 'CREATE', NULL, 'op', 'created', '2026-01-03 08:00')");
        var history = new OrderHistoryPageViewModel();
        await history.InitDataAsync("J1");
        Assert.Equal(["CREATE"], history.Rows.Select(l => l.Transaction));

        await Mes("INSERT INTO WIP.JOB_LOG VALUES ('J1', 'LOCK', 'hold', 'op2', 'locked', '2026-01-02 08:00')");
        // A second InitDataAsync for the same job does not reload, so the newly inserted entry is
        // not shown yet.
        await history.InitDataAsync("J1");
        Assert.Single(history.Rows);
        // RefreshDataAsync reloads and picks up the LOCK entry, newest first.
        await history.RefreshDataAsync();
        Assert.Equal(["LOCK", "CREATE"], history.Rows.Select(l => l.Transaction));
        Assert.False(history.IsLoading);
    }

    [Fact]
    public async Task MaterialPopUpReadsWipSapAndInstallations()
    {
        await Mes("INSERT INTO WIP.JOBS (JOB, MATERIAL, MATERIAL_TYPE) VALUES ('J1', 'M1', 'FERT'), ('J5', 'P9', 'FERT'), ('J6', 'P9', 'FERT')");
        await Mes("INSERT INTO WIP.MATERIALS VALUES ('D1', 'M1', 'Board', 'HALB', 'PCB', 'main board', '2026-01-01', NULL), ('D9', 'P9', 'Panel', 'FERT', 'PNL', NULL, NULL, NULL)");
        await Mes("INSERT INTO WIP.JOB_MATERIALS (JOB, PART_NUMBER) VALUES ('J5', 'M1'), ('J6', 'M1'), ('J5', 'C1')");
        await Pa("INSERT INTO dbo.SapMaterials (SAP_ID, MATERIAL_NAME, Plant, Type, Description, Subgroup, SAMAG, Price) VALUES ('M1', 'Board', 'P1', 'HALB', 'main board', 'SG', 'X', 12.5), ('P8', 'Panel8', NULL, 'FERT', NULL, NULL, NULL, NULL)");
        await Pa("INSERT INTO dbo.Bom (MATERIAL, PART_NUMBER) VALUES ('P8', 'M1'), ('P8', 'M1'), ('P7', 'C1')");
        var query = new Query();

        var order = await query.GetOrderInfo("J1");
        var wip = await query.GetWipMaterialInfo("J1");
        // The WIP info is found through the job's material M1 in the MATERIALS table.
        Assert.Equal(("D1", "M1", "Board", "HALB", "PCB", "main board"), (wip.DefinitionId, wip.Material, wip.PartName, wip.PartType, wip.PartGroup, wip.Description));
        var sap = await query.GetSapMaterialInfo(order.Material);
        Assert.Equal(("M1", "P1", "HALB", "SG", "X", 12.5), (sap.SapId, sap.Plant, sap.Type, sap.SubGroup, sap.SaMag, sap.Price));
        // A SAP row with a NULL price gives a null Price.
        Assert.Null((await query.GetSapMaterialInfo("P8")).Price);

        // M1 is a component in J5 and J6, both of material P9, so the result is one entry. The J5
        // row with C1 is not counted.
        Assert.Equal([("P9", "FERT", "Panel")], (await query.GetMaterialInstallations(order.Material)).Values.Select(m => (m.Material, m.PartType, m.PartName)));
        // With true the BOM table is used: P8 lists M1 twice but appears once, and P7 uses another
        // part.
        Assert.Equal([("P8", "FERT", "Panel8")], (await query.GetMaterialInstallations(order.Material, true)).Values.Select(m => (m.Material, m.PartType, m.PartName)));
    }

    [Fact]
    public async Task QueryTestAndQueryFailTakeACustomWhereSortAndPage()
    {
        await Mes("INSERT INTO TST.TESTS (ID, PASS_FAIL, STATION, \"RESOURCE\", COLLECTION_ORDER, TEST_TIMESTAMP) VALUES " +
                  "(1, 'PASS', 'ST1', 'R1', 1, '2026-01-01 08:00'), (2, 'FAIL', 'ST1', 'R1', 2, '2026-01-01 09:00'), (3, 'PASS', 'ST2', 'R2', 1, NULL)");
        await Mes("INSERT INTO TST.FAILS (ID, TEST_ID, DESCRIPTION, FAIL_TYPE_1, STATION, FAIL_TIMESTAMP) VALUES (10, 2, 'open', 'SOLDER', 'ST1', '2026-01-01 09:01'), (11, 2, 'short', 'SOLDER', 'ST1', NULL), (12, 7, 'x', 'X', 'ST2', NULL)");
        var query = new Query();

        // The custom where, sort and page are passed through: station ST1 sorted by ID descending
        // gives 2 then 1.
        var tests = (await query.QueryTest(new QuerySettings { CustomWhere = "STATION = 'ST1'", OrderBy = "ID DESC", Page = 1, ResultCount = 10 })).Values;
        Assert.Equal([(2L, "FAIL", 2), (1L, "PASS", 1)], tests.Select(t => (t.Id.Value, t.PassFail, t.CollectionOrder.Value)));
        Assert.Equal(("R1", new DateTime(2026, 1, 1, 9, 0, 0)), (tests[0].Resource, tests[0].TestTimeStamp));
        // Page 2 of one row by ascending ID holds ID 2, so Page counts from 1 here.
        var second = Assert.Single((await query.QueryTest(new QuerySettings { CustomWhere = "STATION = 'ST1'", OrderBy = "ID", Page = 2, ResultCount = 1 })).Values);
        Assert.Equal(2L, second.Id);

        // Page 0 still returns the first rows. The fail with test id 7 is excluded by the where.
        var fails = (await query.QueryFail(new QuerySettings { CustomWhere = "TEST_ID = 2", OrderBy = "ID", Page = 0, ResultCount = 5 })).Values;
        Assert.Equal([(10L, 2L, "open", "SOLDER"), (11L, 2L, "short", "SOLDER")], fails.Select(f => (f.FailId.Value, f.TestId.Value, f.Description, f.FailType1)));
        Assert.Null(fails[1].FailTimeStamp);
    }
}
