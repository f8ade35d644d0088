/*
 * Checks GetWipInfo with each determinator, its paging settings, the material series built from
 * its results, and several queries started together. Rows inserts five orders, four unit records
 * and three extra materials, and the Jobs table holds what each found order should return. Each
 * determinator searches another column: job matches JOB, board matches a unit in
 * V_WIP_SUBSET_JOIN, mainMaterial matches the order's MATERIAL, and material matches
 * JOB_MATERIALS.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Analyse.Pane.Extensions.DataBaseCollections;
using AnalyseTool.DataBase.Query;
using AnalyseTool.DataBase.Query.Objects;
using Xunit;

namespace AnalyseTool.Tests;

/// <summary>
/// The WIP search (003 Query.GetWipInfo by determinator) and its material series on rows inserted into the PostgreSQL stand-ins, and queries
/// that run at once on the one MES and the one ProductAnalyse connection.
/// </summary>
[Collection(Db.Collection)]
public class WipQueryTests : IAsyncLifetime
{
    public Task InitializeAsync() => Db.Reset();
    public Task DisposeAsync() => Task.CompletedTask;

    private static Task Mes(string sql) => Db.Exec(Db.Mes, sql);

    // Job -> main material, production order quantity.
    private static readonly Dictionary<string, (string Material, int? Qty)> Jobs = new()
    {
        ["J1"] = ("P1", 10), ["J2"] = ("P1", 5), ["J3"] = ("P2", null), ["J5"] = ("O'RING", 2),
    };

    private static async Task Rows()
    {
        // The doubled quote in 'O''RING' is the SQL form of a quote inside a literal, so the
        // stored value is O'RING. J4 matches none of the searches.
        await Mes("INSERT INTO WIP.JOBS (JOB, MATERIAL, QTY_TOTAL, CREATED, UPDATED) VALUES ('J1', 'P1', 10, '2026-01-01 08:00', '2026-01-04 08:00'), " +
                  "('J2', 'P1', 5, '2026-01-02 08:00', NULL), ('J3', 'P2', NULL, '2026-01-03 08:00', NULL), ('J4', 'P3', 1, '2026-01-04 08:00', NULL), " +
                  "('J5', 'O''RING', 2, '2026-01-05 08:00', NULL)");
        // U1 has two records on J1 and one on J3, yet the board search lists each order once.
        await Mes("INSERT INTO WIP.V_WIP_SUBSET_JOIN (JOB, UNIT_ID_IN) VALUES ('J1', 'U1'), ('J1', 'U1'), ('J3', 'U1'), ('J2', 'U2')");
        await Mes("INSERT INTO WIP.JOB_MATERIALS (JOB, PART_NUMBER) VALUES ('J2', 'M7'), ('J3', 'M7'), ('J1', 'M8')");
    }

    [Theory]
    [InlineData("job", "J1", new[] { "J1" }, "J1")]
    [InlineData("board", "U1", new[] { "J1", "J3" }, "J1")]
    [InlineData("mainMaterial", "P1", new[] { "J1", "J2" }, "J2")]
    [InlineData("material", "M7", new[] { "J2", "J3" }, "J2")]
    [InlineData("mainMaterial", "O'RING", new[] { "J5" }, "J5")] // a quote in the search is a value, not SQL
    public async Task GetWipInfoFindsTheOrdersByEachDeterminator(string determinator, string search, string[] jobs, string newestButJ3)
    {
        await Rows();
        var query = new Query();

        var all = (await query.GetWipInfo(search, determinator)).Values;
        // AssemblyCount reads QTY_TOTAL, which is null for J3.
        Assert.Equal(jobs.Select(j => (j, Jobs[j].Material, Jobs[j].Qty)), all.Select(w => (w.Job, w.Material, w.AssemblyCount)));

        // Paged: the settings' filter, order and page apply.
        var paged = (await query.GetWipInfo(search, determinator, new QuerySettings { CustomWhere = " AND JOB <> 'J3'", OrderBy = "CREATED DESC", Page = 1, ResultCount = 1 })).Values;
        // Page 1 with one row and CREATED DESC gives the newest order left after J3 is excluded.
        // For example, M7 finds J2 and J3, and once J3 is dropped J2 remains.
        Assert.Equal(newestButJ3, Assert.Single(paged).Job);
    }

    [Fact]
    public async Task WipMaterialSeriesOfTheFoundOrders()
    {
        await Rows();
        var query = new Query();
        // Index counts the distinct materials in order: M7's orders J2 and J3 give P1 as 1 and P2
        // as 2.
        Assert.Equal([("P1", 1), ("P2", 2)], (await query.GetWipInfo("M7", "material")).ToWipMaterialModels().Select(m => (m.Material, m.Index)));
        // LastUpdated comes from the order's UPDATED column.
        Assert.Equal(new DateTime(2026, 1, 4, 8, 0, 0), Assert.Single((await query.GetWipInfo("J1", "job")).ToWipMaterialModels()).LastUpdated);
        Assert.Empty(new ArrayResult<WipInfo>().ToWipMaterialModels());
    }

    [Fact]
    public async Task QueriesRunAtOnceOnOneConnectionAllAnswer()
    {
        await Rows();
        await Db.Exec(Db.Pa, "INSERT INTO dbo.ProductAnalyse (UnitId, FullName) VALUES ('U1', 'Ann')");
        var query = new Query();

        // All five queries start before any is awaited, so they overlap on the one connection of
        // each database.
        var mesRuns = Task.WhenAll(query.GetWipInfo("J1", "job"), query.GetWipInfo("U1", "board"), query.GetWipInfo("P1", "mainMaterial"));
        var paRuns = Task.WhenAll(query.GetProductAnalyseInfo("U1"), query.GetProductAnalyseInfo("U1"));
        var mes = await mesRuns;
        var pa = await paRuns;

        // Job finds J1; board finds J1 and J3; mainMaterial finds J1 and J2.
        Assert.Equal([1, 2, 2], mes.Select(r => r?.Values.Count));
        Assert.All(pa, r => Assert.Equal("Ann", Assert.Single(r?.Values ?? []).RecordUser));
    }
}
