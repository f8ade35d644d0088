/*
 * Builds one UnitInfo for a unit id by awaiting a series of lookups one after another:
 * neighbouring unit ids, WIP records and the MAMA record, then build, evaluation, carrier and
 * product-analysis data. The WIP records yield an actual record whose material, type, order and
 * location fill the result, and a MAMA record with a unit id then merges with or overrides those
 * fields. Material descriptions come from the product-analysis name lookup, falling back to the
 * WIP name lookup when that is blank. SetEndTime is called last, just before returning.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AnalyseTool.DataBase.Query.Objects;

namespace AnalyseTool.DataBase.Query
{
    public partial class Query
    {
        public async Task<UnitInfo> GetUnitInfo(string unitId)
        {
            // A null or empty id returns null rather than an empty UnitInfo, so callers must check
            // for null.
            if (string.IsNullOrEmpty(unitId)) return null;

            var result = new UnitInfo
            {
                Name = "UnitInfo query",
                UnitId = unitId,
                BeforeUnitId = (await GetBeforeUnitId(unitId)).Value
            };
            // Runs after the initializer because the after-id lookup takes the before-id already
            // stored on the result.
            result.AfterUnitId = (await GetAfterUnitId(unitId, result.BeforeUnitId)).Value;
            result.WipInfo = (await GetWipInfo(unitId)).Values;
            result.MamaInfo = await GetMamaInfo(unitId);

            if ((result.WipInfo?.Count ?? 0) > 0)
            {
                // The first WIP record is the starting candidate; a later record replaces it only
                // under the conditions below.
                var wip = result.WipInfo.First();
                // Candidates are the other records updated after the first one was created, and
                // the most recently updated one wins.
                var latest = result.WipInfo.Where(x => x != wip && x.Updated > wip.Created)?.OrderByDescending(x => x.Updated)?.FirstOrDefault();
                if (latest != null)
                {
                    // A scrapped first record is kept as LatestStatus on the newer record, which
                    // becomes the actual one; a first record with no result gives way only to a
                    // newer record that has a result.
                    if (wip.Result == UnitResult.Scrap)
                    {
                        latest.LatestStatus = wip;
                        wip = latest;
                    }
                    else if (wip.Result == UnitResult.None && latest.Result != UnitResult.None)
                        wip = latest;
                }

                result.ActualWipInfo = wip;
                result.Material = wip.Material;
                result.UnitIdType = wip.UnitIdType;
                result.Order = wip.Order;
                // None maps to no location and Pass, Fail and Scrap map to Wip; any other result
                // leaves Location at its current value.
                result.Location = wip.Result == UnitResult.None ? UnitLocation.None :  wip.Result == UnitResult.Pass || wip.Result == UnitResult.Fail || wip.Result == UnitResult.Scrap ? UnitLocation.Wip : result.Location;


                // A history record that has a result overrides the location with WipHistory.
                if (wip.IsHistory && wip.Result != UnitResult.None)
                    result.Location = UnitLocation.WipHistory;

                // A lock id of "0" counts as not locked.
                if (!string.IsNullOrWhiteSpace(wip.LockId) && wip.LockId != "0")
                    result.LockInfoShort = wip.LockInfo;

                var matName = (await GetProductAnalyseMaterialName(wip.Material)).Value;
                if (string.IsNullOrWhiteSpace(matName)) matName = (await GetWipMaterialName(wip.Material)).Value;

                result.Description = matName;
            }

            // A MAMA record with a unit id replaces or merges the fields set from WIP above.
            if (!string.IsNullOrWhiteSpace(result.MamaInfo?.UnitId))
            {

                var matName = (await GetProductAnalyseMaterialName(result.MamaInfo.Material)).Value;
                if (string.IsNullOrWhiteSpace(matName)) matName = (await GetWipMaterialName(result.MamaInfo.Material)).Value;

                // When the WIP record also has a result, the text fields are joined, e.g. Material
                // becomes "(WIP) A | (MAMA) B", and the location follows the WIP record.
                if (!string.IsNullOrWhiteSpace(result.ActualWipInfo?.UnitId) && result.ActualWipInfo.Result != UnitResult.None)
                {
                    var wipMatName = (await GetProductAnalyseMaterialName(result.ActualWipInfo.Material)).Value;
                    if (string.IsNullOrWhiteSpace(wipMatName)) wipMatName = (await GetWipMaterialName(result.ActualWipInfo.Material)).Value;

                    result.Description = $"(WIP) {wipMatName} | (MAMA) {matName}";
                    result.UnitIdType = $"(WIP) {result.ActualWipInfo.UnitIdType} | (MAMA) {result.MamaInfo.UnitIdType}";
                    result.Material = $"(WIP) {result.ActualWipInfo.Material} | (MAMA) {result.MamaInfo.Material}";

                    result.Location = result.ActualWipInfo.IsHistory ? UnitLocation.WipHistory : UnitLocation.Wip;
                }
                else
                {
                    result.Location = UnitLocation.Mama;
                    result.Material = result.MamaInfo.Material;
                    result.UnitIdType = result.MamaInfo.UnitIdType;
                    result.Description = matName;
                }

                if (result.MamaInfo.LockId != null && result.MamaInfo.LockId != "0")
                    result.LockInfoShort = result.MamaInfo.LockInfo;
            }

            // Both order flags come only from the actual WIP record, so without one they stay
            // false.
            result.OrderIsTerminated = result.ActualWipInfo?.OrderTerminated != null;
            result.OrderIsLocked = !string.IsNullOrWhiteSpace(result.ActualWipInfo?.OrderLockId) && result.ActualWipInfo?.OrderLockId != "0";

            result.BuildInfos = (await GetBuildInfo(unitId)).Values;
            result.EvaInfo = (await GetEvaInfo(unitId)).Values;

            // Each failed evaluation has its failing test runs loaded one at a time by run key and
            // sequence.
            foreach (var item in result.EvaInfo?.Where(e => e.Result == UnitResult.Fail))
                item.FailRuns = (await GetEvaFailTestRunInfo(unitId, item.RunKey, item.RunSeq)).Values;
                
            result.CarrierUnitInfo = await GetCarrierSubUnitInfo(unitId);
            result.ProductAnalyzeInfo = (await GetProductAnalyseInfo(unitId)).Values;

            result.SetEndTime();
            return result;
        }

        

    }
}
