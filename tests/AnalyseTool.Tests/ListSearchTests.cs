/*
 * Runs the list search against the test database from input text to result rows. It seeds two
 * units and one material name, then makes ListSearchPageViewModel without running its constructor.
 * It sets the SearchResultUnits backing field by reflection and invokes the private SearchUnits.
 * The search finishes after the invoke returns, so the test polls IsBusy before reading the
 * results.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using AnalyseTool.Pages.ListSearchPage;
using Xunit;

namespace AnalyseTool.Tests;

/// <summary>
/// The list search (Start button and F5 run the view model's SearchUnits) against the stand-in MES database.
/// </summary>
[Collection(Db.Collection)]
public class ListSearchTests : IAsyncLifetime
{
    /// <summary>
    /// Db.Reset runs before each test, so every test starts from the same tables. Sharing the Db
    /// collection keeps these tests from running at the same time as the other database tests.
    /// </summary>
    public Task InitializeAsync() => Db.Reset();
    public Task DisposeAsync() => Task.CompletedTask;

    [Fact]
    public async Task IdListRunsToOneRowOfUnitInfoPerNonBlankLine()
    {
        // Placeholders $1 to $4 take the job, unit, material and timestamp. The same timestamp
        // fills CREATED and UPDATED.
        foreach (var (unit, job, material, updated) in new[] { ("U1", "J1", "M1", 1), ("U2", "J2", "M2", 2) })
            await Db.Exec(Db.Mes, "INSERT INTO WIP.V_WIP_SUBSET_JOIN (JOB, UNIT_ID_IN, UNIT_ID_IN_TYPE, MATERIAL, EQUIPMENT, QTY_YIELD, IS_HISTORY, CREATED, UPDATED) VALUES ($1, $2, 'SN', $3, 'EQ1', 1, 'FALSE', $4, $4)",
                job, unit, material, new DateTime(2026, 1, updated));
        await Db.Exec(Db.Mes, "INSERT INTO WIP.MATERIALS (PART_NUMBER, PART_NAME) VALUES ('M1', 'Board')");

        // The constructor registers WPF key bindings and page hooks, so the view model is made without it.
        var vm = (ListSearchPageViewModel)RuntimeHelpers.GetUninitializedObject(typeof(ListSearchPageViewModel));
        // The constructor is skipped, so the collection it would create is set straight into the
        // property's compiler-generated backing field.
        typeof(ListSearchPageViewModel).GetField("<SearchResultUnits>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance)!
            .SetValue(vm, new ObservableCollection<ListSearchUnitInfo>());
        // Blank lines are dropped and " U2 " is trimmed. The repeated U1 is searched again, giving
        // three rows numbered 1 to 3.
        vm.SearchText = "U1\r\n\r\n U2 \r\nU1\r\n";

        typeof(ListSearchPageViewModel).GetMethod("SearchUnits", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(vm, [null]);
        // Waits at most about ten seconds, 500 polls of 20 ms, before the assertions run.
        for (var i = 0; vm.IsBusy && i < 500; i++) await Task.Delay(20);

        Assert.False(vm.IsBusy);
        Assert.Equal("3 / 3", vm.LoadingCounterText);
        // U2's material M2 has no MATERIALS row, so its description is empty while U1 gets Board.
        Assert.Equal(["1 U1 J1 M1 Board", "2 U2 J2 M2 ", "3 U1 J1 M1 Board"],
            vm.SearchResultUnits.Select(r => $"{r.Index} {r.UnitInfo.UnitId} {r.UnitInfo.Order} {r.UnitInfo.Material} {r.UnitInfo.Description}"));
        Assert.Equal("EQ1 - ", vm.SearchResultUnits[0].WipStation);
    }
}
