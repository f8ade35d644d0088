using System;
using AnalyseTool.DataBase.Query.Objects;
using AnalyseTool.Pages.UnitSearchPage;
using Xunit;

namespace AnalyseTool.Tests;

/// <summary>
/// The unit summary the unit search page shows for a loaded UnitInfo (UnitSearchModel).
/// </summary>
public class UnitSearchModelTests
{
    [Fact]
    public void SummaryShowsWipStationWithEarlierStepAndNewestEvaRun()
    {
        var model = new UnitSearchModel
        {
            UnitInfo = new UnitInfo
            {
                ActualWipInfo = new WipInfo
                {
                    Equipment = "EQ1", StationDescription = "Station A", Updated = new DateTime(2026, 1, 2, 3, 4, 5),
                    LatestStatus = new WipInfo { StationDescription = "Station B", Result = UnitResult.Fail }
                },
                EvaInfo = [new EvaInfo { TestPlan = "TP1", Station = "ST9", RunDate = new DateTime(2026, 2, 3, 4, 5, 6) }, new EvaInfo { TestPlan = "TP0" }]
            }
        };

        // The word before the colon is translated, so only the parts around it are fixed.
        Assert.StartsWith("EQ1 - Station A  >> (", model.WipStation);
        Assert.EndsWith(" : Station B Fail)", model.WipStation);
        Assert.Equal("2026-01-02 03:04:05", model.WipDate);
        Assert.Equal("TP1 - ST9", model.EvaStation);
        Assert.Equal("2026-02-03 04:05:06", model.EvaDate);
    }

    [Fact]
    public void UnitWithoutWipEvaRunsAndCarrierKeepsOnlyTheSeparators()
    {
        var model = new UnitSearchModel { UnitInfo = new UnitInfo { EvaInfo = [] } };

        Assert.Equal(" -  ", model.WipStation);
        Assert.Equal(" - ", model.EvaStation);
        Assert.Equal("", model.EvaDate);
        Assert.False(model.CarrierContainDeletedUnit);
    }

    [Theory]
    [InlineData(false, "U2", "U1", true)]   // another unit was taken off the live carrier
    [InlineData(false, "U1", "U2", true)]   // the first deleted sub-unit is the searched one, a later one is another
    [InlineData(true, "U2", "U2", false)]   // the carrier itself is deleted
    public void CarrierContainDeletedUnitLooksForAnotherDeletedSubUnit(bool carrierDeleted, string firstDeleted, string secondDeleted, bool expected)
    {
        DateTime? deleted = new DateTime(2026, 1, 1);
        var model = new UnitSearchModel
        {
            UnitInfo = new UnitInfo
            {
                UnitId = "U1",
                CarrierUnitInfo = new CarrierSubUnitInfo { CarrierId = "C1", Deleted = carrierDeleted ? deleted : null },
                CurrentCarrierUnitInfos =
                [
                    new CarrierSubUnitInfo { UnitId = "U0" },
                    new CarrierSubUnitInfo { UnitId = firstDeleted, Deleted = deleted },
                    new CarrierSubUnitInfo { UnitId = secondDeleted, Deleted = deleted },
                ]
            }
        };

        Assert.Equal(expected, model.CarrierContainDeletedUnit);
    }
}
