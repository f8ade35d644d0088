/*
 * Covers three parts of the unit search page without a WPF window: the order history pop-up's
 * station group filter, the order size share when the total is zero, and the code-schema parse run
 * on the search text. The schema test writes its own settings file and then switches
 * CodeSchemaEnabled with Settings.SetPath, so the same input is parsed first as typed and then
 * through the schemas.
 */
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Core.Enums;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Editors;
using AnalyseTool.DataBase.Query.Objects;
using AnalyseTool.Pages.UnitSearchPage;
using AnalyseTool.Pages.UnitSearchPage.PopUp;
using AnalyseTool.Services;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AnalyseTool.Tests;

/// <summary>The unit search's order history pop-up filters.</summary>
public class OrderHistoryPopUpTests
{
    private static OrderUnitHistoryViewModel Row(string material, string stationGroup)
    {
        // The constructor picks WPF brushes for the row header, so the row is made without it.
        var row = (OrderUnitHistoryViewModel)RuntimeHelpers.GetUninitializedObject(typeof(OrderUnitHistoryViewModel));
        row.Model = new OrderUnitHistory { Material = material, StationGroup = stationGroup };
        return row;
    }

    [Fact]
    public void StationGroupFilterTestsTheStationGroup()
    {
        var vm = new OrderHistoryPopUpViewModel();
        // The second row's Material equals the filter text SG1, so it would match if the filter
        // read Material instead of StationGroup.
        OrderUnitHistoryViewModel[] rows = [Row("M1", "SG1"), Row("SG1", "SG2")];

        vm.OrderHistoryFilterSet.TryGetFilter("STATION_GROUP", out var filter);
        var editor = (TextFilterEditor)filter.Editor;
        (editor.MatchMode, editor.Text) = (TextMatchMode.Equals, "SG1");
        filter.Apply();

        Assert.Equal(["M1"], rows.Where(vm.OrderHistoryFilterSet.IsMatch).Select(r => r.Model.Material));
    }
}

/// <summary>The unit tracking pop-up's order figures (OrderViewModel).</summary>
public class OrderViewModelTests
{
    [Fact]
    public void OrderWithZeroTotalShowsNoStartedShare()
    {
        var order = new OrderViewModel(new OrderInfo { QtyTotal = 0, QtyStarted = 30 }, []);

        // A zero total would divide by zero, so the share falls back to 0%.
        Assert.Equal("0%", order.OrderSizePercentage);
    }
}

/// <summary>
/// The code-schema step the unit search's Search command runs on the typed or scanned text
/// (UnitSearchPageHelper.ParseSearchText over Application.CodeSchemaEnabled / CodeSchemaCollection).
/// </summary>
[Collection(StartupCollection.Name)]
public class UnitSearchCodeSchemaTests
{
    [Fact]
    public void SearchTextGoesThroughTheStoredSchemasOnlyWhenTheyAreOn()
    {
        var file = Path.Combine(Directory.CreateTempSubdirectory("schemas").FullName, "settings.json");
        Settings.Initialize(file, 6, () => JObject.FromObject(new
        {
            Application = new
            {
                CodeSchemaEnabled = false,
                CodeSchemaCollection = new CodeSchema[]
                {
                    new() { Name = "off", Pattern = "^(.+)$", IsEnabled = false },
                    new() { Name = "unit", Pattern = "^U(?<id>\\d+)-\\d+$", ReturnGroup = "id", IsEnabled = true },
                }
            }
        }));

        // While schemas are off, the text passes through unchanged and counts as success.
        var asTyped = UnitSearchPageHelper.ParseSearchText("U123-45");
        Assert.Equal((true, "U123-45"), (asTyped.Success, asTyped.ExtractedValue));

        Settings.SetPath("Application.CodeSchemaEnabled", true);
        // The disabled schema off would match any text. Getting unit here shows that disabled
        // schemas are skipped, and ReturnGroup id extracts 123.
        var parsed = UnitSearchPageHelper.ParseSearchText("U123-45");
        var failed = UnitSearchPageHelper.ParseSearchText("X9");

        Assert.Equal((true, "unit", "123"), (parsed.Success, parsed.SchemaName, parsed.ExtractedValue));
        Assert.Equal((false, "Hiányos vagy nem megfelelő séma"), (failed.Success, failed.ErrorMessage));
    }
}
