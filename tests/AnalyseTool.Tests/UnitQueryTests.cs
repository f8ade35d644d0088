/*
 * Checks the unit search queries against rows inserted straight into the MES and ProductAnalyse
 * databases. Before each test, InitializeAsync runs Db.Reset. The test then inserts only the rows
 * its case needs through the Mes, Pa, Wip and Steps helpers, calls a new Query, and asserts on the
 * objects it returns. Some tests also pass the result to UnitSearchModel or to a pop-up view
 * model, to check the text and state that the page builds from it. All tests share the Db
 * collection, so xUnit runs them one after another with the other tests in that collection.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using AnalyseTool.DataBase.Query;
using AnalyseTool.DataBase.Query.Objects;
using AnalyseTool.Pages.UnitSearchPage;
using AnalyseTool.Pages.UnitSearchPage.PopUp;
using Xunit;

namespace AnalyseTool.Tests;

/// <summary>
/// The unit search queries (003 Query with DefaultQueries.sql / TestPlanQueries.sql) on rows inserted into the
/// PostgreSQL stand-ins, called as 001's unit page and its pop-ups call them.
/// </summary>
[Collection(Db.Collection)]
public class UnitQueryTests : IAsyncLifetime
{
    /// <summary>
    /// xUnit calls InitializeAsync before every test of the class, so Db.Reset always runs ahead of
    /// that test's inserts; DisposeAsync has nothing of its own to undo.
    /// </summary>
    public Task InitializeAsync() => Db.Reset();
    public Task DisposeAsync() => Task.CompletedTask;

    /// <summary>
    /// Mes sends SQL to the database holding the WIP, EVA, MAMA, CAR and TP schemas used below; Pa
    /// sends it to the one holding the dbo tables.
    /// </summary>
    private static Task Mes(string sql) => Db.Exec(Db.Mes, sql);
    private static Task Pa(string sql) => Db.Exec(Db.Pa, sql);

    // One WIP record: job, unit, step id, step, equipment, material, quantities (check-in, fail, yield, loss),
    // lock, history flag, created, updated.
    private static Task Wip(string job, string unit, int step, string material, string qty, string lockId, string history, string created, string updated) =>
        Mes("INSERT INTO WIP.V_WIP_SUBSET_JOIN (JOB, UNIT_ID_IN, UNIT_ID_IN_TYPE, SUBSET_ID_L, PROCESS_STEP_ID, PROCESS_STEP, EQUIPMENT, MATERIAL, " +
            "QTY_CHECKIN, QTY_FAIL, QTY_YIELD, QTY_LOSS, LOCK_DESCRIPT, IS_HISTORY, CREATED, UPDATED) VALUES " +
            $"('{job}', '{unit}', 'DMC', 'S1', {step}, 'OP{step}', 'EQ{step}', '{material}', {qty}, {lockId}, '{history}', '{created}', '{updated}')");

    /// <summary>
    /// Step 20 belongs to group SMT and is described as Solder; step 30 belongs to group END and is
    /// described as Scrap bin. The queries join WIP records to these rows, which is where the
    /// Solder in WipStation and the SMT in the order history come from.
    /// </summary>
    private static Task Steps(string job) =>
        Mes($"INSERT INTO WIP.JOB_STEPS (JOB, PROCESS_STEP_ID, PROCESS_GROUP, DESCRIPTION_SHORT) VALUES ('{job}', 20, 'SMT', 'Solder'), ('{job}', 30, 'END', 'Scrap bin')");

    [Fact]
    public async Task GetUnitInfoAggregatesWhatTheUnitPageShows()
    {
        // U1 replaced OLD1 and was later replaced by NEW1, so BeforeUnitId and AfterUnitId are
        // read from the two directions of this one table.
        await Mes("INSERT INTO WIP.UNIT_ID_CHANGES VALUES ('OLD1', 'LABEL', 'U1', 'DMC', '2026-01-01 08:00'), ('U1', 'DMC', 'NEW1', 'LABEL', '2026-01-05 08:00')");
        // The quantity argument is spliced in as four raw values (check-in, fail, yield, loss). A
        // yield of 1 reads as UnitResult.Pass, and the raw NULL leaves the record without a lock.
        await Wip("J1", "U1", 20, "M1", "0, 0, 1, 0", "NULL", "FALSE", "2026-01-02 10:00", "2026-01-02 11:00");
        await Steps("J1");
        // The order has a lock id and a NULL termination. That gives OrderIsLocked true and
        // OrderIsTerminated false, while the unit, whose own lock is NULL, stays unlocked.
        await Mes("INSERT INTO WIP.JOBS (JOB, LOCK_ID, TERMINATED) VALUES ('J1', 'OL1', NULL)");
        // K1 passed an hour after the day K0 failed. K1 is newer, so it is listed first, and
        // EvaStation later takes TP1 - ST1 from it.
        await Mes("INSERT INTO EVA.RUNS VALUES ('U1', 'DMC', 'M1', 'TP1', '3', 'ST1', 'TSW', '1.0', 'ICT', 'J1', 'K1', '1', 'PASS', '2026-01-03 09:00'), " +
                  "('U1', 'DMC', 'M1', 'TP1', '3', 'ST0', 'TSW', '1.0', 'ICT', 'J1', 'K0', '1', 'FAIL', '2026-01-02 09:00')");
        // Both results belong to run K0. T10 failed with 5.5 against a maximum of 5, so it is the
        // single FailRuns entry, and T20, which passed, is left out.
        await Mes("INSERT INTO EVA.RESULTS (RUNID, RUN_KEY, RUN_SEQ, ORDER_ID, SUB_ORDER_ID, TEST_ID, DESCRIPTION, VALUE_TYPE, RESULT, TEST_VALUE, MIN_VAL, MAX_VAL) VALUES " +
                  "('U1', 'K0', '1', '10', '1', 'T10', 'Voltage', 'N', 'FAIL', 5.5, 1, 5), ('U1', 'K0', '1', '20', '1', 'T20', 'Current', 'N', 'PASS', 1, 0, 2)");
        // The PART build row makes C1 a component of U1, read back as BuildType.Part with its
        // description Chip.
        await Mes("INSERT INTO MAMA.BUILDS VALUES ('U1', 'PART', 'C1', 'DMC', 'M2', 'Chip', '2026-01-02 10:30', NULL, NULL)");
        // U1 sits at position 3 of tray CAR1, and CAR1 sits at position 7 of rack RACK1.
        // GetUnitInfo returns only the first level; the rack comes from GetCarrierSubUnitInfo
        // further down.
        await Mes("INSERT INTO CAR.POSITIONS VALUES ('CAR1', 'TRAY', '3', 'U1', 'DMC', '2026-01-02 12:00', NULL), ('RACK1', 'RACK', '7', 'CAR1', 'TRAY', '2026-01-02 12:00', NULL)");
        // This SAP row is the source of the Description Board for material M1.
        await Pa("INSERT INTO dbo.SapMaterials (SAP_ID, MATERIAL_NAME) VALUES ('M1', 'Board')");
        // Read back as RecordUser from FullName, RecordFault from DetectedFault, AnalyzeStatus
        // from Status2 and AnalyzeDescription from Message.
        await Pa("INSERT INTO dbo.ProductAnalyse (UnitId, FullName, DetectionStation, DetectedFault, Status, Status2, Message, DetectionDate) VALUES " +
                 "('U1', 'Ann', 'AOI', 'Short', 'Analízis', 'Selejt', 'bridged', '2026-01-04 07:00')");

        var query = new Query();
        var unit = await query.GetUnitInfo("U1");

        Assert.Equal(("OLD1", "NEW1"), (unit.BeforeUnitId, unit.AfterUnitId));
        // The unit has a WIP record that is not a history record, so Location is Wip.
        Assert.Equal((UnitLocation?)UnitLocation.Wip, unit.Location);
        Assert.Equal(("J1", "M1", "DMC", "Board"), (unit.Order, unit.Material, unit.UnitIdType, unit.Description));
        Assert.Equal((true, false, false), (unit.OrderIsLocked, unit.OrderIsTerminated, unit.IsLocked));
        Assert.Equal(UnitResult.Pass, unit.ActualWipInfo.Result);
        // Newest run first; only the failed run gets its failed test steps.
        Assert.Equal(["K1", "K0"], unit.EvaInfo.Select(e => e.RunKey));
        // For a passing run, FailRuns stays null rather than an empty list.
        Assert.Null(unit.EvaInfo[0].FailRuns);
        var fail = Assert.Single(unit.EvaInfo[1].FailRuns);
        // Test values and limits come back as float.
        Assert.Equal(("T10", "Voltage", 5.5f, 5f), (fail.TestId, fail.Description, fail.Value, fail.MaxValue));
        var build = Assert.Single(unit.BuildInfos);
        Assert.Equal((BuildType.Part, "C1", "Chip"), (build.Type, build.UnitId, build.Description));
        Assert.Equal(("CAR1", "TRAY", "3"), (unit.CarrierUnitInfo.CarrierId, unit.CarrierUnitInfo.CarrierIdType, unit.CarrierUnitInfo.Position));
        var pa = Assert.Single(unit.ProductAnalyzeInfo);
        Assert.Equal(("Ann", "Short", "Selejt", "bridged"), (pa.RecordUser, pa.RecordFault, pa.AnalyzeStatus, pa.AnalyzeDescription));

        // The page then looks up the carrier's own carrier and shows the summary.
        var outer = await query.GetCarrierSubUnitInfo(unit.CarrierUnitInfo.CarrierId);
        // RACK1 comes from the second CAR.POSITIONS row, which holds CAR1 itself as the unit.
        Assert.Equal("RACK1", outer.CarrierId);
        var model = new UnitSearchModel { UnitInfo = unit };
        // Without a LatestStatus, WipStation is equipment, dash, step description and one trailing
        // space. WipDate formats UPDATED as yyyy-MM-dd HH:mm:ss. EvaStation pairs the test plan
        // and station of the newest run.
        Assert.Equal(("EQ20 - Solder ", "2026-01-02 11:00:00", "TP1 - ST1"), (model.WipStation, model.WipDate, model.EvaStation));
    }

    [Fact]
    public async Task ScrappedOrEmptyNewestWipRecordGivesWayToTheLaterResult()
    {
        await Steps("J1");
        // Scrapped at 10:00 (newest update), but another record was updated after the scrap was created.
        await Wip("J1", "U2", 30, "M1", "0, 0, 0, 1", "NULL", "FALSE", "2026-01-02 10:00", "2026-01-02 12:00");
        // Updated at 11:00, after the 10:00 scrap was created, this pass record wins as
        // ActualWipInfo.
        await Wip("J1", "U2", 20, "M1", "0, 0, 1, 0", "NULL", "FALSE", "2026-01-02 09:00", "2026-01-02 11:00");
        // Newest record without a result; the later one failed and is in the history.
        await Wip("J1", "U3", 30, "M1", "0, 0, 0, 0", "NULL", "FALSE", "2026-01-02 10:00", "2026-01-02 12:00");
        // Fail quantity 1 on a history record; this record is chosen over the newer one that has
        // no quantity set.
        await Wip("J1", "U3", 20, "M1", "0, 1, 0, 0", "NULL", "TRUE", "2026-01-02 09:00", "2026-01-02 11:00");

        var query = new Query();
        var scrapped = await query.GetUnitInfo("U2");
        // Station holds the step id as text. Step 20 comes from the pass record, and step 30, with
        // a loss of 1, becomes LatestStatus with UnitResult.Scrap.
        Assert.Equal(("20", UnitResult.Pass), (scrapped.ActualWipInfo.Station, scrapped.ActualWipInfo.Result));
        Assert.Equal(("30", UnitResult.Scrap), (scrapped.ActualWipInfo.LatestStatus.Station, scrapped.ActualWipInfo.LatestStatus.Result));
        Assert.Equal((UnitLocation?)UnitLocation.Wip, scrapped.Location);
        // With a LatestStatus, WipStation ends with the later step's description followed by its
        // result.
        Assert.EndsWith(" : Scrap bin Scrap)", new UnitSearchModel { UnitInfo = scrapped }.WipStation);

        var empty = await query.GetUnitInfo("U3");
        Assert.Equal(("20", UnitResult.Fail, true), (empty.ActualWipInfo.Station, empty.ActualWipInfo.Result, empty.ActualWipInfo.IsHistory));
        // The newer record without a result is dropped, not kept as LatestStatus as the scrap
        // record was.
        Assert.Null(empty.ActualWipInfo.LatestStatus);
        // The chosen record is a history record, so Location becomes WipHistory instead of Wip.
        Assert.Equal((UnitLocation?)UnitLocation.WipHistory, empty.Location);
    }

    [Fact]
    public async Task UnitInMamaOnlyOrInBothWipAndMama()
    {
        // U5 has lock ML1 with an operator and a comment. U6 has lock id '0' and no details, and
        // IsLocked stays false for it below, so '0' is not read as a lock.
        await Mes("INSERT INTO MAMA.UNITS (UNIT_ID, UNIT_ID_TYPE, MATERIAL, LOCK_ID, LOCK_OPERATOR, LOCK_COMMENT, LOCK_CREATED) VALUES " +
                  "('U5', 'SERIAL', 'M5', 'ML1', 'mop', 'quarantine', '2026-01-06 06:00'), ('U6', 'SERIAL', 'M6', '0', NULL, NULL, NULL)");
        // All three material names are needed, because U6 shows both its WIP material M1 and its
        // MAMA material M6.
        await Mes("INSERT INTO WIP.MATERIALS (PART_NUMBER, PART_NAME) VALUES ('M5', 'Housing'), ('M6', 'Cover'), ('M1', 'Board')");
        // This WIP record makes U6 known to both WIP and MAMA.
        await Wip("J1", "U6", 20, "M1", "0, 0, 1, 0", "NULL", "FALSE", "2026-01-02 09:00", "2026-01-02 11:00");

        var query = new Query();
        var mama = await query.GetUnitInfo("U5");
        Assert.Equal((UnitLocation?)UnitLocation.Mama, mama.Location);
        // No ProductAnalyse name: the WIP material name is used.
        Assert.Equal(("M5", "SERIAL", "Housing"), (mama.Material, mama.UnitIdType, mama.Description));
        Assert.Empty(mama.WipInfo);
        // A MAMA lock has no WIP step, so StepId is the fixed text MAMA.
        Assert.Equal(("ML1", "MAMA", "mop", "quarantine"), (mama.LockInfoShort.Id, mama.LockInfoShort.StepId, mama.LockInfoShort.Operator, mama.LockInfoShort.Comment));

        var both = await query.GetUnitInfo("U6");
        Assert.Equal((UnitLocation?)UnitLocation.Wip, both.Location);
        // When both sources know the unit, each field is joined as (WIP) value | (MAMA) value, and
        // Location still prefers Wip.
        Assert.Equal("(WIP) M1 | (MAMA) M6", both.Material);
        Assert.Equal("(WIP) DMC | (MAMA) SERIAL", both.UnitIdType);
        Assert.Equal("(WIP) Board | (MAMA) Cover", both.Description);
        Assert.False(both.IsLocked);
    }

    [Fact]
    public async Task LockedUnitCarriesItsLockAndTheLockDetails()
    {
        // The lock id is passed already quoted because the helper splices it raw. Quantities 1, 0,
        // 0, 0 mean the unit is only checked in, which reads as UnitResult.CheckIn.
        await Wip("J1", "U4", 20, "M1", "1, 0, 0, 0", "'L1'", "FALSE", "2026-01-02 09:00", "2026-01-02 11:00");
        // Lock L1 was set by op with the comment hold and later released by op2 with the comment
        // free.
        await Mes("INSERT INTO WIP.LOCKS VALUES ('L1', 'J1', 'U4', '20', 'op', 'hold', 'op2', 'free', '2026-01-02 10:00', '2026-01-03 10:00')");

        var query = new Query();
        var unit = await query.GetUnitInfo("U4");
        Assert.True(unit.IsLocked);
        // LockInfoShort holds only the side of the lock that set it; the release side comes from
        // GetWipLockInfo below.
        Assert.Equal(("L1", "20", "op", "hold", new DateTime(2026, 1, 2, 10, 0, 0)),
            (unit.LockInfoShort.Id, unit.LockInfoShort.StepId, unit.LockInfoShort.Operator, unit.LockInfoShort.Comment, unit.LockInfoShort.Created));
        Assert.Equal(UnitResult.CheckIn, unit.ActualWipInfo.Result);

        var details = await query.GetWipLockInfo("L1");
        Assert.Equal(("J1", "U4", "op2", "free", new DateTime(2026, 1, 3, 10, 0, 0)),
            (details.Order, details.LockFrom, details.UnlockOperator, details.UnlockComment, details.LockDeleted));
    }

    [Fact]
    public async Task UnknownUnitComesBackEmptyAndNoIdGivesNull()
    {
        var query = new Query();
        // An id found in no table still returns a UnitInfo. The id is echoed back and the text
        // fields are empty strings, not null.
        var unit = await query.GetUnitInfo("NOPE");
        Assert.Equal(("NOPE", "", "", "", ""), (unit.UnitId, unit.BeforeUnitId, unit.AfterUnitId, unit.Material, unit.Description));
        Assert.Null(unit.Location);
        Assert.Null(unit.ActualWipInfo);
        // MamaInfo is present but carries no UnitId.
        Assert.Null(unit.MamaInfo.UnitId);
        Assert.Empty(unit.WipInfo);
        Assert.Empty(unit.EvaInfo);
        Assert.Empty(unit.BuildInfos);
        Assert.Empty(unit.ProductAnalyzeInfo);
        Assert.Equal("", unit.CarrierUnitInfo.CarrierId);
        // Only an empty id gives null instead of an empty UnitInfo.
        Assert.Null(await query.GetUnitInfo(""));
    }

    [Fact]
    public async Task UnitIdHistoryBothWaysAndWipHistoryLog()
    {
        // OLD1 and OLD2 both became U1, an hour apart, and U1 later became NEW1.
        await Mes("INSERT INTO WIP.UNIT_ID_CHANGES VALUES ('OLD1', 'LABEL', 'U1', 'DMC', '2026-01-01 08:00'), ('OLD2', 'LABEL', 'U1', 'DMC', '2026-01-01 09:00'), " +
                  "('U1', 'DMC', 'NEW1', 'LABEL', '2026-01-05 08:00')");
        // U1 appears once as UNIT_ID_IN and once only as UNIT_ID_OUT of a split from OLD1; the row
        // for unit X must not appear.
        await Mes("INSERT INTO WIP.HISTORY_LOG (TRANSACTION_TYPE, SRC_JOB, DST_JOB, SRC_STEP, DST_STEP, UNIT_ID_IN, UNIT_ID_OUT, OPERATOR, USER_COMMENT, QTY, QTY_FAIL, CREATED) VALUES " +
                  "('checkin', 'J1', 'J1', 'OP10', 'OP20', 'U1', 'U1', 'op', 'in', 1, NULL, '2026-01-02 09:00'), " +
                  "('split', 'J0', 'J1', 'OP0', 'OP10', 'OLD1', 'U1', 'op', NULL, 2, 1, '2026-01-01 08:00'), " +
                  "('checkin', 'J9', 'J9', 'OP10', 'OP20', 'X', 'X', 'op', NULL, 1, 0, '2026-01-03 08:00')");

        var query = new Query();
        var before = (await query.GetBeforeAllUnitId("U1")).Values;
        // Earlier ids come newest first, so OLD2 (09:00) is listed before OLD1 (08:00).
        Assert.Equal(["OLD2", "OLD1"], before.Select(x => x.InUnitId));
        Assert.Equal(("LABEL", "U1", "DMC"), (before[0].InUnitIdType, before[0].OutUnitId, before[0].OutUnitIdType));
        var after = Assert.Single((await query.GetAfterAllUnitId("U1")).Values);
        Assert.Equal(("U1", "NEW1", new DateTime(2026, 1, 5, 8, 0, 0)), (after.InUnitId, after.OutUnitId, after.Created));

        var log = (await query.GetWipHistoryLog("U1")).Values;
        // The log is newest first: the check-in comes before the earlier split.
        Assert.Equal(["checkin", "split"], log.Select(x => x.TransactionType));
        // A NULL QTY_FAIL reads as 0, and BaseUnitId is the searched id.
        Assert.Equal(("U1", "OP10", "OP20", 1, 0), (log[0].BaseUnitId, log[0].SrcProcessStep, log[0].DstProcessStep, log[0].Qty, log[0].QtyFail));
        // A NULL USER_COMMENT reads as an empty string.
        Assert.Equal(("J0", "OLD1", 1, ""), (log[1].SrcOrder, log[1].UnitIdIn, log[1].QtyFail, log[1].Comment));
    }

    [Fact]
    public async Task EvaRunPopUpReadsTestRunTextsAndTestPlan()
    {
        // K0 uses plan version 2 with result code F, and K1 uses version 3 with PASS.
        await Mes("INSERT INTO EVA.RUNS VALUES ('U1', 'DMC', 'M1', 'TP1', '3', 'ST1', 'TSW', '1.0', 'ICT', 'J1', 'K1', '1', 'PASS', '2026-01-03 09:00'), " +
                  "('U1', 'DMC', 'M1', 'TP1', '2', 'ST0', 'TSW', '1.0', 'ICT', 'J1', 'K0', '1', 'F', '2026-01-02 09:00')");
        // In K0, T10 failed with no minimum, and T11 is a string step with no values. K1's result
        // row must not appear among K0's steps.
        await Mes("INSERT INTO EVA.RESULTS VALUES ('U1', 'K0', '1', '10', '1', 'T10', 'Voltage', 'N', 'F', 5.5, NULL, 5, 'V', 'too high'), " +
                  "('U1', 'K0', '1', '10', '2', 'T11', 'Flag', 'S', 'P', NULL, NULL, NULL, NULL, NULL), ('U1', 'K1', '1', '10', '1', 'T10', 'Voltage', 'N', 'P', 3, 1, 5, 'V', NULL)");
        // The text row without a test id is the run's global text; the row with T10 is that test's
        // text.
        await Mes("INSERT INTO EVA.TEXTS VALUES ('U1', 'K0', '1', NULL, NULL, 'operator note'), ('U1', 'K0', '1', 'T10', 'Voltage', 'probe 3')");
        await Mes("INSERT INTO TP.HEADERS VALUES ('K0', '1', 'R2', '2', 'TP1', 'board test', 'QA', 'ICT')");
        // The parameters are inserted out of order and come back sorted by their number.
        await Mes("INSERT INTO TP.PARAMETERS VALUES ('K0', '1', '2', '5', 'Vmax', 'V'), ('K0', '1', '1', '3.3', 'Vcc', 'V')");
        await Mes("INSERT INTO TP.STEPS VALUES ('K0', '1', '10', 'T10', 'Voltage', '1', 'rail', 'N', '%.2f', 'V', NULL, 5)");
        await Mes("INSERT INTO TP.ATTRIBUTES VALUES ('K0', '1', '1', 'fixture', 'F7', 'HW', 'hardware')");

        var query = new Query();
        var history = (await query.GetEvaInfoHistory("U1")).Values;
        // Unlike GetUnitInfo, the history lists the older run first. The short code F and the word
        // PASS both map to UnitResult values.
        Assert.Equal([("K0", "2", UnitResult.Fail), ("K1", "3", UnitResult.Pass)], history.Select(e => (e.RunKey, e.TestPlanVersion, e.Result)));
        var eva = history[0];

        var steps = (await query.GetEvaTestRunInfo(eva.UnitId, eva.RunKey, eva.RunSeq)).Values;
        Assert.Equal([("T10", UnitResult.Fail, "V", "too high"), ("T11", UnitResult.Pass, "", "")], steps.Select(s => (s.TestId, s.Result, s.Attribute, s.TextInfo)));
        // A NULL limit reads as float.NaN rather than 0.
        Assert.Equal((5.5f, float.NaN, 5f), (steps[0].Value, steps[0].MinValue, steps[0].MaxValue));
        Assert.Equal("operator note", (await query.GetEvaGlobalTextInfo(eva.UnitId, eva.RunKey, eva.RunSeq)).Value);
        var text = Assert.Single((await query.GetEvaTestInfoText(eva.UnitId, eva.RunKey, eva.RunSeq)).Values);
        Assert.Equal(("T10", "Voltage", "probe 3"), (text.Id, text.Description, text.TextInfo));

        var header = await query.GetTestPlanHeader(eva.RunKey, eva.RunSeq);
        Assert.Equal(("TP1", "R2", "2", "board test", "QA", "ICT"), (header.Name, header.Release, header.Version, header.Description, header.AccessGroup, header.Group));
        Assert.Equal([("1", "Vcc", "3.3"), ("2", "Vmax", "5")], (await query.GetTestPlanParameters(eva.RunKey, eva.RunSeq)).Values.Select(p => (p.Nr, p.Parameter, p.Value)));
        var step = Assert.Single((await query.GetTestPlanTestSteps(eva.RunKey, eva.RunSeq)).Values);
        Assert.Equal(("T10", "Voltage", "V", float.NaN, 5f), (step.Id, step.StepName, step.Unit, step.MinValue, step.MaxValue));
        var attribute = Assert.Single((await query.GetTestPlanAttributes(eva.RunKey, eva.RunSeq)).Values);
        Assert.Equal(("HW", "fixture", "F7", "hardware"), (attribute.Name, attribute.Description, attribute.Result, attribute.GroupDescription));
        // A run without a header row still returns a header; its Name is the text TestPlanHeader
        // query.
        Assert.Equal("TestPlanHeader query", (await query.GetTestPlanHeader("K9", "1")).Name);
    }

    [Fact]
    public async Task EvaRunPopUpFillsTheRunWhenTheTestPlanTabOpensDuringItsLoad()
    {
        await Mes("INSERT INTO EVA.RESULTS VALUES ('U1', 'K0', '1', '10', '1', 'T10', 'Voltage', 'N', 'F', 5.5, NULL, 5, 'V', NULL)");
        await Mes("INSERT INTO TP.HEADERS VALUES ('K0', '1', 'R2', '2', 'TP1', 'board test', 'QA', 'ICT')");

        // The constructor fills the export window's WPF settings, so the pop-up's two loads are called as it
        // calls them: the run load, then the test plan load on the tab's selection.
        var vm = (EvaRunPopUpViewModel)RuntimeHelpers.GetUninitializedObject(typeof(EvaRunPopUpViewModel));
        var eva = new EvaInfo { UnitId = "U1", RunKey = "K0", RunSeq = "1" };
        vm.InitRunData(eva);
        vm.InitTestPlanData(eva);
        // Both loads run in the background. The loop polls every 50 ms, up to 100 times (about 5
        // s), until the run rows exist and the plan is marked as loaded.
        for (int i = 0; i < 100 && (vm.TestRunData is null || !vm.TestPlanDataInited); i++) await Task.Delay(50);

        // The run rows must survive the plan load that started while they were still loading.
        Assert.Equal(("T10", "TP1"), (vm.TestRunData?.Single().TestId, vm.Name));
    }

    [Fact]
    public async Task CarrierPopUpListsTheUnitsCarriersAndTheirSubUnits()
    {
        // CAR1 is live with a use count of 7; CAR0 has a deletion time and a NULL use count.
        await Mes("INSERT INTO CAR.CARRIERS VALUES ('CAR1', 'TRAY', 'T20', 'L5', 'tray', 'tray of 20', 'LINE1', 'ACTIVE', 'SUP', 20, 2, 7, '2026-01-01 00:00', NULL), " +
                  "('CAR0', 'TRAY', 'T20', NULL, 'old', NULL, NULL, 'SCRAP', NULL, 20, 0, NULL, '2025-01-01 00:00', '2025-06-01 00:00')");
        // U1 holds position 3 on CAR1 and earlier held position 5 on CAR0. U7 was on CAR1 and has
        // since been removed.
        await Mes("INSERT INTO CAR.POSITIONS VALUES ('CAR1', 'TRAY', '3', 'U1', 'DMC', '2026-01-02 12:00', NULL), ('CAR1', 'TRAY', '1', 'U7', 'DMC', '2026-01-02 11:00', '2026-01-02 13:00'), " +
                  "('CAR0', 'TRAY', '5', 'U1', 'DMC', '2025-02-01 00:00', '2025-03-01 00:00')");

        var query = new Query();
        var carriers = (await query.GetCarriersInfo("U1")).Values;
        // The live carrier comes first, and HasDeleted marks CAR0's deletion.
        Assert.Equal([("CAR1", false), ("CAR0", true)], carriers.Select(c => (c.CarrierId, c.HasDeleted)));
        Assert.Equal(("3", "T20", "L5", 20, 2, 7, "SUP"), (carriers[0].Position, carriers[0].CarrierType, carriers[0].LockId, carriers[0].MaxCapacity, carriers[0].ActualCapacity, carriers[0].UseCount, carriers[0].SupplierId));
        Assert.Equal((null, new DateTime(2025, 6, 1)), (carriers[1].UseCount, carriers[1].Deleted));

        var subUnits = (await query.GetCarrierSubUnitsInfo("CAR1", "TRAY")).Values;
        // U7 is listed before U1, and removed sub-units stay in the list with IsDeleted true.
        Assert.Equal([("U7", "1", true), ("U1", "3", false)], subUnits.Select(s => (s.UnitId, s.Position, s.IsDeleted)));
        // The carrier type is part of the lookup, so CAR1 looked up as a RACK has no sub-units.
        Assert.Empty((await query.GetCarrierSubUnitsInfo("CAR1", "RACK")).Values);
    }

    [Fact]
    public async Task ProductAnalyseDetailsAndOrderHistoryPopUps()
    {
        // The first record fills every optional column and the second leaves them NULL, so both
        // mappings are checked.
        await Pa("INSERT INTO dbo.ProductAnalyse (UnitId, UnitIdType, SAP_ID, OrderName, DetectionParams, Status, Status2, FullName, FullName2, MESStation, CarrierID, " +
                 "CarrirerPosition, Price, Week, DetectionDate, MESDate) VALUES ('U1', 'DMC', 'M1', 'J1', 'p=1', 'Analízis', 'Selejt', 'Ann', 'Bob', 'ST1', 'CAR1', '3', '12.5', 2, '2026-01-04 07:00', NULL), " +
                 "('U1', 'DMC', 'M1', 'J1', NULL, 'Kész', NULL, 'Ann', NULL, NULL, NULL, NULL, NULL, NULL, '2026-01-01 07:00', NULL)");
        await Steps("J1");
        // J1's termination time reaches each J1 history row as Terminated.
        await Mes("INSERT INTO WIP.JOBS (JOB, TERMINATED) VALUES ('J1', '2026-01-09 00:00')");
        // The J1 record is a history record with lock L1 and a yield of 1; the J2 record is
        // current and only checked in.
        await Wip("J1", "U1", 20, "M1", "0, 0, 1, 0", "'L1'", "TRUE", "2026-01-02 09:00", "2026-01-02 11:00");
        await Wip("J2", "U1", 30, "M1", "1, 0, 0, 0", "NULL", "FALSE", "2026-01-03 09:00", "2026-01-03 11:00");
        // Only the lock id and its comment are inserted, as LockComment needs nothing else.
        await Mes("INSERT INTO WIP.LOCKS (LOCK_DESCRIPT, USER_COMMENT) VALUES ('L1', 'hold')");

        var query = new Query();
        var pa = (await query.GetProductAnalyseAllInfo("U1")).Values;
        // Records come back newest detection first.
        Assert.Equal(["Analízis", "Kész"], pa.Select(x => x.Status));
        Assert.Equal(("M1", "J1", "p=1", "Selejt", "Bob", "ST1", "CAR1", "3", "12.5", 2),
            (pa[0].Material, pa[0].Order, pa[0].DetectionParms, pa[0].Status2, pa[0].UserFullName2, pa[0].MesStation, pa[0].CarrierId, pa[0].CarrierPosition, pa[0].Price, pa[0].Week));
        // A NULL MESDate and a NULL Week come back as null, not as default values.
        Assert.Equal(((DateTime?)null, (int?)null), (pa[1].MesDate, pa[1].Week));

        var history = (await query.GetOrderUnitHistory("U1")).Values;
        // J2's record is newer, so it is listed before J1.
        Assert.Equal(["J2", "J1"], history.Select(h => h.Job));
        // The J1 row takes group SMT from JOB_STEPS and the name OP20 from the record, and reads
        // the yield as Pass 1 with Fail 0.
        Assert.Equal(("SMT", "20", "OP20", 1, 0, "L1", "hold", true, new DateTime(2026, 1, 9)),
            (history[1].StationGroup, history[1].Station, history[1].StationName, history[1].Pass, history[1].Fail, history[1].LockId, history[1].LockComment, history[1].IsHistory, history[1].Terminated));
        // J2 has no WIP.JOBS row, so its Terminated is null.
        Assert.Equal((1, false, (DateTime?)null), (history[0].CheckIn, history[0].IsHistory, history[0].Terminated));
    }
}
