/*
 * Checks the values OrderDetailsDataModel and OrderInventoryUnitViewModel compute from the
 * OrderInfo, OrderStep and OrderInventoryUnit query objects: lock and termination flags, formatted
 * timestamps, quantity figures, and the cases where the order or some quantities are missing.
 */
using System;
using System.Collections.Generic;
using AnalyseTool.DataBase.Query.Objects;
using AnalyseTool.Pages.OrderSearchPage.OrderInfoPageSubPages;
using Xunit;

namespace AnalyseTool.Tests;

/// <summary>
/// Order search: what the order details model and the inventory rows derive from the query objects.
/// OrderInfoViewModel (StatusType, LocationType) and the search bar's mode/locator mapping build
/// WPF brushes or Visibility values, so they cannot run here.
/// </summary>
public class OrderSearchTests
{
    /// <summary>
    /// Builds a step whose fail quantity may be null, so a test can mix steps that count and steps
    /// that don't.
    /// </summary>
    private static OrderStep Step(int index, int? fail) => new() { StepIndex = index, StepName = $"S{index}", QtyFail = fail };

    [Fact]
    public void DetailsModel_DerivesStatusAndCountsFromOrder()
    {
        var order = new OrderInfo
        {
            Job = "J100", OrderNumber = "4711", Terminated = new DateTime(2026, 3, 5, 14, 30, 0),
            QtyTotal = 100, QtyStarted = 60, QtyReceived = 5, QtyRemoved = 2, QtyYield = 10, QtyYieldTotal = 40, QtyLoss = 3,
            LockInfo = new LockInfoShort { Comment = "quality hold" },
        };

        // The step fails 2, null and 4 give the FailQty of 6 checked below, so a null fail
        // quantity adds nothing.
        var model = new OrderDetailsDataModel(order, [Step(1, 2), Step(2, null), Step(3, 4)]);

        Assert.True(model.IsLocked);
        Assert.True(model.IsTerminated);
        // Timestamps are expected as year.month.day with 24-hour time, as in 2026.03.05 14:30:00.
        Assert.Equal("2026.03.05 14:30:00", model.Terminated);
        // 40 is QtyTotal 100 minus QtyStarted 60; the next test gets 6 from 10 and 4 the same way.
        Assert.Equal(40, model.LeftQty);
        // 103 is QtyTotal 100 plus QtyReceived 5 minus QtyRemoved 2.
        Assert.Equal(103, model.TotalQty);
        Assert.Equal(33, model.InventoryQty);
        Assert.Equal(20, model.InProcessQty);
        // 5 received minus 2 removed, shown with a sign and a space.
        Assert.Equal("+ 3", model.AddedQtyText);
        Assert.Equal(6, model.FailQty);
        Assert.Equal(3, model.Stations.Count);
    }

    [Fact]
    public void DetailsModel_AnyNullQuantityZeroesTheSum_AndOpenOrderIsNeitherLockedNorTerminated()
    {
        // Only QtyTotal and QtyStarted are set, with no LockInfo and no Terminated, so both flags
        // stay false.
        var model = new OrderDetailsDataModel(new OrderInfo { Job = "J1", QtyTotal = 10, QtyStarted = 4 }, new List<OrderStep>());

        Assert.False(model.IsLocked);
        Assert.False(model.IsTerminated);
        Assert.Equal(6, model.LeftQty);
        Assert.Equal(0, model.TotalQty);      // QtyReceived is null, so the whole sum falls back to 0
        Assert.Equal(string.Empty, model.AddedQtyText);
    }

    [Fact]
    public void DetailsModel_NoOrderLeavesEverythingEmpty()
    {
        // A null order and a null step list must not throw, and the model keeps both as null.
        var model = new OrderDetailsDataModel(null, null);

        Assert.Null(model.Order);
        Assert.Null(model.Stations);
        Assert.False(model.IsLocked);
    }

    [Fact]
    public void InventoryUnit_IsActiveWhenAnyQuantityIsAboveZero()
    {
        // One quantity above zero is enough to make a unit active; the idle unit has only zero or
        // unset quantities and no lock.
        var active = new OrderInventoryUnitViewModel(new OrderInventoryUnit { UnitId = "U1", QtyCheckIn = 0, QtyYield = 1, Created = new DateTime(2026, 1, 2, 3, 4, 5) });
        var idle = new OrderInventoryUnitViewModel(new OrderInventoryUnit { UnitId = "U2", QtyCheckIn = 0, QtyLoss = 0 });

        Assert.True(active.IsActive);
        Assert.Equal("2026.01.02 03:04:05", active.Created);
        Assert.False(idle.IsActive);
        Assert.Null(idle.Lock);
    }
}
