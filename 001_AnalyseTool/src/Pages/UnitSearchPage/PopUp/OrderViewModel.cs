/*
 * Turns one order record and its list of steps into display strings and counts for an order popup.
 * The constructor copies text fields, formats timestamps, and derives quantities from the record's
 * raw counts. Each count is kept as a nullable int, and a string getter renders it for binding.
 * Percentages and the size label are computed on each read from those ints, so they follow any
 * later change to them.
 */
using AnalyseTool.DataBase.Query.Objects;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace AnalyseTool.Pages.UnitSearchPage.PopUp
{
    public class OrderViewModel
    {
        public string Order { get; set; }
        public string OrderType { get; set; }
        public string OrderNumber { get; set; }
        public string Material { get; set; }
        public string MaterialGroup { get; set; }
        public string MaterialType { get; set; } 
        public string MaterialVersion { get; set; }


        /// <summary>
        /// A null count renders as an empty string here, since a nullable int's ToString gives
        /// empty when it has no value.
        /// </summary>
        public string Inventory { get => InventoryInt.ToString() ?? ""; }
        public int? InventoryInt { get; set; }
        public string InProgress { get => InProgressInt.ToString() ?? ""; }
        public int? InProgressInt { get; set; }
        public string DeletedCount { get => DeletedCountInt.ToString() ?? ""; }
        public int? DeletedCountInt { get; set; }
        public string InventoryPass { get => InventoryPassInt.ToString() ?? ""; }
        public int? InventoryPassInt { get; set; }

        public string Created { get; set; }
        public string Updated { get; set; }
        public string Terminated { get; set; }

        public string TargetStart { get; set; }
        public string TargetEnd { get; set; }
        public string ProcessStart { get; set; }
        public string ProcessEnd { get; set; }

        public string HistoryUpdated { get; set; }

        public string QtyInitial { get => QtyInitialInt.ToString() ?? "0"; }
        public int? QtyInitialInt { get; set; }

        /// <summary>
        /// Started as a share of the initial quantity, rounded to a whole number. Example: 30
        /// started of 120 gives "25%". A null or zero initial quantity makes the division null, which
        /// falls back to "0%".
        /// </summary>
        public string OrderSizePercentage { get =>  string.Format("{0}%", (int)Math.Round(((double)(QtyStartedInt * 100 ?? 0) / (double?)(QtyInitialInt == 0 ? null : QtyInitialInt)) ?? 0)); }
        /// <summary>
        /// Shows the adjusted total before the started count. Example: total 125 and started 100
        /// give "125 / 100".
        /// </summary>
        public string OrderSize { get => string.Format("{0} / {1}", QtyTotalInt, QtyStartedInt); }

        public string QtyLeft { get => QtyLeftInt.ToString() ?? "0"; }
        public int? QtyLeftInt { get; set; }
        public string QtyTotal { get => QtyTotalInt.ToString() ?? "0"; }
        public int? QtyTotalInt { get; set; }
        public string QtyStarted { get => QtyStartedInt.ToString() ?? "0"; }
        public int? QtyStartedInt { get; set; }

        /// <summary>
        /// Rounded to two decimals. Example: total 200 with loss 3 gives 19700 / 200 = 98.5, shown
        /// as "98.50%". A total of zero or null gives "0.00%".
        /// </summary>
        public string QtyPassPercentage { get => string.Format("{0:F2}%", Math.Round(((QtyTotalInt ?? 0) == 0 ? 0 : (100.0 * ((QtyTotalInt ?? 0) - (QtyLossInt ?? 0))) / QtyTotalInt ?? 0), 2)); }
        public string QtyPass { get => QtyPassInt.ToString() ?? "0"; }
        public int? QtyPassInt { get; set; }
        public string QtyFail { get => QtyFailInt.ToString() ?? "0"; }
        public int? QtyFailInt { get; set; }
        public string QtyLoss { get => QtyLossInt.ToString() ?? "0"; }
        public int? QtyLossInt { get; set; }

        public string LockDescript { get; set; }

        /// <summary>
        /// Keeps the source record so callers can reach fields not copied into this model.
        /// </summary>
        public OrderInfo OrderInfo { get; private set; }

        /// <summary>
        /// Leaves every property null, including Steps.
        /// </summary>
        public OrderViewModel() { }    
        public List<OrderStepViewModel> Steps { get; set; }

        public OrderViewModel(OrderInfo orderInfo, List<OrderStep> steps)
        {
            // With no record, every property stays null, including Steps and OrderInfo.
            if (orderInfo == null) return;
            Order = orderInfo.Job;
            OrderType = orderInfo.JobType;
            OrderNumber = orderInfo.OrderNumber;
            Material = orderInfo.Material;
            MaterialGroup = orderInfo.MaterialGroup;
            MaterialType = orderInfo.MaterialType;
            MaterialVersion = orderInfo.MaterialVersion;

            // A missing timestamp stays null rather than becoming an empty string.
            TargetStart = orderInfo.TargetStart?.ToString("yyyy.MM.dd HH:mm:ss");
            TargetEnd = orderInfo.TargetEnd?.ToString("yyyy.MM.dd HH:mm:ss");
            ProcessStart = orderInfo.ProcessStart?.ToString("yyyy.MM.dd HH:mm:ss");
            ProcessEnd = orderInfo.ProcessEnd?.ToString("yyyy.MM.dd HH:mm:ss");
            Created = orderInfo.Created?.ToString("yyyy.MM.dd HH:mm:ss");
            Updated = orderInfo.Updated?.ToString("yyyy.MM.dd HH:mm:ss");
            HistoryUpdated = orderInfo.HistoryUpdated?.ToString("yyyy.MM.dd HH:mm:ss");
            Terminated = orderInfo.Terminated?.ToString("yyyy.MM.dd HH:mm:ss");

            // Nullable arithmetic turns the whole sum null if any term is null, and that falls
            // back to 0. Example: started 100, received 10, removed 5, yield 20 and yield total 30
            // give 95.
            InventoryInt = ((((orderInfo.QtyStarted + orderInfo.QtyReceived) - orderInfo.QtyRemoved) + orderInfo.QtyYield) - orderInfo.QtyYieldTotal) ?? 0;
            // Same null rule as Inventory. Example: 100 + 10 - 5 - 30 - 2 lost gives 73.
            InProgressInt = ((((orderInfo.QtyStarted + orderInfo.QtyReceived) - orderInfo.QtyRemoved) - orderInfo.QtyYieldTotal) - orderInfo.QtyLoss) ?? 0;
            DeletedCountInt = orderInfo.QtyRemoved ?? 0;
            // The adjusted total that the pass percentage divides by. Example: 120 + 10 received -
            // 5 removed gives 125.
            QtyTotalInt = ((orderInfo.QtyTotal + orderInfo.QtyReceived) - orderInfo.QtyRemoved) ?? 0;

            // Unlike its neighbours, this has no fallback and stays null if either count is null.
            QtyLeftInt = orderInfo.QtyTotal - orderInfo.QtyStarted;
            QtyStartedInt = orderInfo.QtyStarted ?? 0;
            QtyPassInt = orderInfo.QtyYieldTotal ?? 0;
            QtyLossInt = orderInfo.QtyLoss ?? 0;

            // Keeps the raw total, unadjusted by received or removed, as the base for
            // OrderSizePercentage.
            QtyInitialInt = orderInfo.QtyTotal ?? 0;
            // Sums the fail counts over all steps, counting a null as 0. An empty list gives 0,
            // and steps must not be null here.
            QtyFailInt = steps.Sum(pcs => pcs.QtyFail ?? 0);

            OrderInfo = orderInfo;
            // Wraps each step in its own view model, keeping the order of the list.
            Steps = steps.Select(x => new OrderStepViewModel(x)).ToList();
        }
    }
}
