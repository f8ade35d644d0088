/*
 * Wraps one UnitInfo and turns its WIP, test-plan and carrier data into display strings for the
 * unit search page. The string properties use null-conditional access, so missing nested data
 * produces empty pieces instead of exceptions.
 */
using System.Linq;
using AnalyseTool.DataBase.Query.Objects;
using CodingSeb.Localization;

namespace AnalyseTool.Pages.UnitSearchPage;

public class UnitSearchModel
{
    public UnitInfo UnitInfo { get; set; }

    /// <summary>
    /// Shows equipment and station description, then a localized previous-status suffix only when
    /// LatestStatus is set. With no WIP info, only the dash separator and surrounding spaces
    /// remain.
    /// </summary>
    public string WipStation =>
        $"{UnitInfo?.ActualWipInfo?.Equipment} - {UnitInfo?.ActualWipInfo?.StationDescription} " +
        (UnitInfo?.ActualWipInfo?.LatestStatus == null
            ? string.Empty
            : $" >> ({Loc.Tr("Pages.UnitSearch.Previously", "Korábban")} : {UnitInfo?.ActualWipInfo?.LatestStatus.StationDescription} {UnitInfo?.ActualWipInfo?.LatestStatus.Result})");

    public string WipDate => $"{UnitInfo?.ActualWipInfo?.Updated:yyyy-MM-dd HH:mm:ss}";

    /// <summary>
    /// Uses only the first EvaInfo entry's test plan and station; a missing or empty list gives " -
    /// ".
    /// </summary>
    public string EvaStation => (UnitInfo?.EvaInfo is not { Count: > 0 } ? string.Empty : UnitInfo?.EvaInfo[0].TestPlan ?? string.Empty)
                                + " - "
                                + (UnitInfo?.EvaInfo is not { Count: > 0 } ? string.Empty : UnitInfo?.EvaInfo[0]?.Station ?? string.Empty);

    /// <summary>
    /// An empty list gives an empty string. A null list reaches the format branch, because null
    /// &lt;= 0 is false, and a null date also formats to empty text.
    /// </summary>
    public string EvaDate =>
        (UnitInfo?.EvaInfo?.Count <= 0
            ? string.Empty
            : $"{UnitInfo?.EvaInfo?[0]?.RunDate:yyyy-MM-dd HH:mm:ss}") ?? "";

    public string MrgCarrier { get; set; }

    /// <summary>
    /// True only when the carrier itself is not deleted and holds a deleted sub-unit other than the
    /// searched unit. A unit without carrier info gives false.
    /// </summary>
    public bool CarrierContainDeletedUnit
    {
        get
        {
            if (UnitInfo?.CarrierUnitInfo?.IsDeleted == false)
            {
                var deletedSubUnit = UnitInfo?.CurrentCarrierUnitInfos.Find(x => x.IsDeleted && x.UnitId != UnitInfo?.UnitId);

                if (deletedSubUnit != null)
                {
                    return deletedSubUnit.UnitId != UnitInfo?.UnitId;
                }
            }

            return false;
        }
    }
}
