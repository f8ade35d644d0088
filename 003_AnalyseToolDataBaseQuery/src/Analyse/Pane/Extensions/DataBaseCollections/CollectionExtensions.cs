using AnalyseTool.DataBase.Query.Objects;
using DesktopPanels.Windows.Dialog.Input;
using DesktopPanels.Virtual;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Analyse.Pane.Extensions.DataBaseCollections;

public static partial class CollectionExtensions
{
    /// <summary>
    /// Converts a collection of <see cref="OrderInventoryUnit"/> items into a serie of <see cref="WipLimiterSeriesModel"/> objects.
    /// </summary>
    public static IEnumerable<WipLimiterSeriesModel>? ToWipLimiterSeriesModels(this ArrayResult<OrderInventoryUnit>? inventory)
    {
        // Define return item's
        var rtn = new WipLimiterSeriesModel();

        // Check base
        if (inventory == default)
            yield break;

        // Loop through inventory values
        int count = 1;
        // Series are split on consecutive changes of Job or Material, so values must arrive
        // grouped by that pair; a pair that reappears later yields a second model. As an iterator,
        // the null check and loop run only on enumeration, and a null inventory gives an empty
        // sequence, never null.
        foreach (var itm in inventory.Values)
        {
            // Check job and mate to separate the series
            if ((itm.Job != rtn.Job) || (itm.Material != rtn.Material)) // New serie found
            {
                // Check if this is not a empty model
                if (rtn.Job != default)
                {
                    // Update the indexes
                    rtn.Index = count++;
                    // This overrides the running maximum: it scans every value with the same Job,
                    // whatever its Material or position, so a job spread over several materials
                    // gets the same LastUpdated in each series. Each series rescans the whole
                    // list.
                    rtn.LastUpdated = inventory.Values.Where(x => x.Job == rtn.Job).Max(x => x.Updated ?? DateTime.MinValue); // Get all items from this series and get the last updated value ( don't like it )

                    // Yield the item
                    yield return rtn;
                }

                // Create a new instance of the model
                rtn = new WipLimiterSeriesModel() { Job = itm.Job, Material = itm.Material, Index = count, LastUpdated = itm.Updated ?? DateTime.MinValue };
            }

            // Update the input
            else if ((itm.Updated ?? DateTime.MinValue) > rtn.LastUpdated)
                rtn.LastUpdated = itm.Updated ?? DateTime.MinValue;
        }

        // Yield the last item, if the inventory had any
        if (rtn.Job == default)
            yield break;
        // Index is set only when a model is yielded, so yielded models are numbered 1, 2, 3 in
        // output order.
        rtn.Index = count++;
        rtn.LastUpdated = inventory.Values.Where(x => x.Job == rtn.Job).Max(x => x.Updated ?? DateTime.MinValue); // Get all items from this series and get the last updated value ( don't like it )
        yield return rtn;
    }

    /// <summary>
    /// Converts a collection of <see cref="EvaInfo"/> items into a serie of <see cref="FailAnalyseSeriesModel"/> objects.
    /// </summary>
    public static IEnumerable<FailAnalyseSeriesModel> ToFailAnalyseSeriesModels(this ArrayResult<EvaInfo>? evaInfoArray)
    {
        // Define return item's
        var rtn = new FailAnalyseSeriesModel();

        // Check base
        if (evaInfoArray == default)
            yield break;

        // Loop through inventory values
        int count = 1;
        // Only failed units are kept, and ordering by Material makes each material one contiguous
        // group. LoadFromSap runs once per distinct material, and FailCount equals the group size:
        // three fails of one material give FailCount 3.
        foreach (var itm in evaInfoArray.Values.Where(e => e.Result == UnitResult.Fail).OrderBy(e => e.Material))
        {
            // Check if we need update the item
            if (rtn.Material != itm.Material)
            {
                // Check if we need send this item, if this is src first material found will be empty
                if (!string.IsNullOrEmpty(rtn.Material))
                {
                    rtn.Index = count++;
                    yield return rtn;
                }

                // Recreate the model
                rtn = new()
                {
                    Color = Colors.Gray.MultiplyA(0.67f),
                    Material = itm.Material,
                    Description = itm.Material,
                    FailCount = 0
                };

                // Load the Description
                rtn.LoadFromSap();
            }

            // Increment the fail count
            rtn.FailCount++;
        }

        // Yield the last model, if a failed unit was found
        if (string.IsNullOrEmpty(rtn.Material))
            yield break;
        // Failed units whose Material is null or empty are counted on a model that is never
        // yielded.
        rtn.Index = count++;
        yield return rtn;
    }

    /// <summary>
    /// Converts a collection of <see cref="WipInfo"/> items into a serie of <see cref="WipMaterialModel"/> objects.
    /// </summary>
    public static IEnumerable<WipMaterialModel>? ToWipMaterialModels(this ArrayResult<WipInfo>? wipArray)
    {
        // Define return item's
        var rtn = new WipMaterialModel();
        // Numbering starts at 1 and advances only when a model is yielded. Wips are grouped only
        // by consecutive Material. Priority is 1 for a group's first wip plus one for each later
        // wip whose Updated is after Created; a null Updated never counts. A group of three where
        // the second and third were updated gives Priority 3.
        int count = 1;

        // Check base
        if (wipArray == default)
            yield break;

        // Loop through results
        foreach (var wip in wipArray.Values)
        {
            // Check if we need to proceed
            if (rtn.Material != wip.Material)
            {
                // Check if this is not a empty model
                if (rtn.Material != default)
                {
                    // Update and yield previos model
                    rtn.Index = count++;

                    // Get the last wip updated value
                    rtn.LastUpdated = wipArray.Values.Where(x => x.Material == rtn.Material).Max(x => x.Updated ?? DateTime.MinValue);

                    // Yield item
                    yield return rtn;
                }

                // Generate the new instance
                rtn = new WipMaterialModel()
                {
                    Material = wip.Material,
                    LastUpdated = wip.Updated ?? DateTime.MinValue, // We want the last updated and at the end i will do that based on the wip max updated value ( don't like this but possible )
                    EvasCount = 1,
                    Priority = 1,
                    FirstStock = 1,
                    RunningCount = wip.State == UnitState.Running ? 1 : 0
                };
            }
            else
            {
                // Check if this new wip is newer than previus , if not just ignore them for priority
                if (wip.Updated > wip.Created)
                    rtn.Priority++;

                // Update the last updated
                if ((wip.Updated ?? DateTime.MinValue) > rtn.LastUpdated)
                    rtn.LastUpdated = wip.Updated ?? DateTime.MinValue;

                // Update the eva count
                if (wip.State == UnitState.Running)
                    rtn.RunningCount++;
            }
        }

        // Yield the last item, if a material was found
        if (rtn.Material == default)
            yield break;
        rtn.Index = count++;
        // Recomputed over every wip with this Material anywhere in the array, not only the
        // contiguous group.
        rtn.LastUpdated = wipArray.Values.Where(x => x.Material == rtn.Material).Max(x => x.Updated ?? DateTime.MinValue);
        yield return rtn;
    }
}
