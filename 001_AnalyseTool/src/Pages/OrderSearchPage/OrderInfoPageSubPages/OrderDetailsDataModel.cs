/*
 * Turns one order record and its process steps into display-ready values for the order details
 * view. The constructor does all the work at once: it formats the timestamps as text, derives the
 * quantity figures with null-tolerant arithmetic, and wraps each step in a station row. The
 * read-only flags and the added-quantity text are then computed from those stored values each time
 * they are read.
 */
using System.Collections.Generic;
using System.Linq;
using AnalyseTool.DataBase.Query.Objects;
using OrderInfo = AnalyseTool.DataBase.Query.Objects.OrderInfo;
using OrderStep = AnalyseTool.DataBase.Query.Objects.OrderStep;

namespace AnalyseTool.Pages.OrderSearchPage.OrderInfoPageSubPages {
    public class OrderDetailsDataModel {
        public string Order { get; set; }
        public string OrderId { get; set; }
        public string OrderType { get; set; }
        public string Material { get; set; }
        public string MaterialVersion { get; set; }
        public string MaterialType { get; set; }
        public string MaterialGroup { get; set; }
        public string Created { get; set; }
        public string Updated { get; set; }
        public string Terminated { get; set; }
        public string TargetStart { get; set; }
        public string TargetEnd { get; set; }
        public string ActualStart { get; set; }
        public string ActualEnd { get; set; }
        public string HistoryUpdated { get; set; }
        public int InitialQty { get; set; }
        public int CurrentQty { get; set; }
        public int LeftQty { get; set; }
        public int InProcessQty { get; set; }
        public int PassQty { get; set; }
        public int FailQty { get; set; }
        public int ScrapQty { get; set; }
        public int AddedQty { get; set; }
        public string AddedQtyText {
            get {
                // Zero and negative values produce an empty string, so only a real increase shows,
                // e.g. 5 becomes "+ 5".
                if (AddedQty <= 0) {
                    return string.Empty;
                } else {
                    return $"+ {AddedQty}";
                }
            }
        }
        public int DeletedCount { get; set; }
        public int TotalQty { get; set; }
        public int InventoryQty { get; set; }
        public string LockComment { get; set; }
        public bool IsLocked {
            get {
                // The lock state is not stored separately; any non-empty lock comment counts as
                // locked.
                return !string.IsNullOrEmpty(LockComment);
            }
        }
        public bool IsTerminated {
            get {
                return !string.IsNullOrEmpty(Terminated);
            }
        }
        public List<OrderStationViewModel> Stations { get; set; }
        public OrderDetailsDataModel(OrderInfo orderInfo, List<OrderStep> steps) {
            // With no order, every property keeps its default: strings and Stations stay null, the
            // counts stay 0, and both flags read false.
            if (orderInfo is null) {
                return;
            }

            Order = orderInfo.Job;
            OrderType = orderInfo.JobType;
            OrderId = orderInfo.OrderNumber;

            Material = orderInfo.Material;
            MaterialGroup = orderInfo.MaterialGroup;
            MaterialType = orderInfo.MaterialType;
            MaterialVersion = orderInfo.MaterialVersion;
            
            // A missing date leaves the text null rather than empty.
            TargetStart = orderInfo.TargetStart?.ToString("yyyy.MM.dd HH:mm:ss");
            TargetEnd = orderInfo.TargetEnd?.ToString("yyyy.MM.dd HH:mm:ss");
            ActualStart = orderInfo.ProcessStart?.ToString("yyyy.MM.dd HH:mm:ss");
            ActualEnd = orderInfo.ProcessEnd?.ToString("yyyy.MM.dd HH:mm:ss");
            Created = orderInfo.Created?.ToString("yyyy.MM.dd HH:mm:ss");
            Updated = orderInfo.Updated?.ToString("yyyy.MM.dd HH:mm:ss");
            HistoryUpdated = orderInfo.HistoryUpdated?.ToString("yyyy.MM.dd HH:mm:ss");
            Terminated = orderInfo.Terminated?.ToString("yyyy.MM.dd HH:mm:ss");

            // Arithmetic binds tighter than ??, so the fallback applies to the whole result. If
            // any nullable operand is null, the whole expression becomes null and gives 0, not a
            // partial sum. For example, started 10, received 2, removed 1, yield 3 and yield total
            // 5 give 9.
            InventoryQty = orderInfo.QtyStarted + orderInfo.QtyReceived - orderInfo.QtyRemoved + orderInfo.QtyYield - orderInfo.QtyYieldTotal ?? 0;
            // In-process is what entered (started plus received minus removed) less what passed
            // and what was scrapped. For example, 10 + 2 - 1 - 5 - 2 gives 4.
            InProcessQty = orderInfo.QtyStarted + orderInfo.QtyReceived - orderInfo.QtyRemoved - orderInfo.QtyYieldTotal - orderInfo.QtyLoss ?? 0;
            DeletedCount = orderInfo.QtyRemoved ?? 0;
            TotalQty = orderInfo.QtyTotal + orderInfo.QtyReceived - orderInfo.QtyRemoved ?? 0;
            LeftQty = orderInfo.QtyTotal - orderInfo.QtyStarted ?? 0;
            CurrentQty = orderInfo.QtyStarted ?? 0;
            PassQty = orderInfo.QtyYieldTotal ?? 0;
            ScrapQty = orderInfo.QtyLoss ?? 0;
            InitialQty = orderInfo.QtyTotal ?? 0;
            // Fail count comes from the steps rather than the order record, with null counted as
            // 0; an empty step list gives 0.
            FailQty = steps.Sum(pcs => pcs.QtyFail ?? 0);
            AddedQty = orderInfo.QtyReceived - orderInfo.QtyRemoved ?? 0;

            LockComment = orderInfo.LockInfo?.Comment;

            // Stations keep the same order as the steps list.
            Stations = steps.Select(step => {
                return new OrderStationViewModel(step);
            }).ToList();
        }
    }
}
