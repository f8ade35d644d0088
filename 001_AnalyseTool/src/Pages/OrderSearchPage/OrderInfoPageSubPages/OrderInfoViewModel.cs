/*
 * Builds one display row for an order grid from a database order record. The constructor copies
 * the identity fields, derives quantities with missing counts treated as zero, formats timestamps
 * as "yyyy.MM.dd HH:mm:ss" text, and picks location, status and row-header brush through ordered
 * checks in which later ones override earlier ones. Read-only properties then turn the stored
 * values into display text: two-line date strings, parsed dates, the quantity mix and the FPY
 * percentage. The parameterless constructor leaves every value at its default except the
 * transparent brush.
 */
using AnalyseTool.Services;
using System;
using System.Windows.Media;

namespace AnalyseTool.Pages.OrderSearchPage.OrderInfoPageSubPages
{
    public class OrderInfoViewModel
    {
        public string Order { get; set; }
        public string OrderType { get; set; }
        public string OrderNumber { get; set; }
        public string Material { get; set; }
        public string MaterialType { get; set; }
        public string MaterialGroup { get; set; }
        public string MaterialVersion { get; set; }

        #region Info Columns

        public int CurrentQty { get; set; }
        public int InitialQty { get; set; }
        public int InitialTotalQty { get; set; }
        /// <summary>
        /// Shows the total in brackets only when received and removed quantities change it; for
        /// example, QtyTotal 10, received 2 and removed 0 give "10 (12)".
        /// </summary>
        public string InitialQtyString { get { return InitialQty == InitialTotalQty ? $"{InitialQty}" : $"{InitialQty} ({InitialTotalQty})"; } }
        public int StartedQty { get; set; }
        public int StartedTotalQty { get; set; }
        public int InProcessQty { get; set; }
        /// <summary>
        /// Started 5 with that initial value gives "5 / 10 (12)".
        /// </summary>
        public string QtyMix { get { return $"{StartedQty} / {InitialQtyString}"; } }
        public double Fpy { get; set; }

        /// <summary>
        /// Two decimals in the current culture; 97.5 gives "97.50%".
        /// </summary>
        public string FpyString { get { return $"{Fpy:F2}%"; } }

        public string Created { get; set; }
        /// <summary>
        /// Breaks the date and time at the space onto separate lines; a null Created gives an empty
        /// string.
        /// </summary>
        public string CreatedSplit { get { return string.Join(Environment.NewLine, Created?.Split(' ') ?? Array.Empty<string>()); } }
        public DateTime? CreatedDateTime
        {
            get
            {
                // Parsing uses the current culture, so a null Created or stored text that the
                // culture cannot read gives null.
                if (!DateTime.TryParse(Created, out DateTime dateTime))
                    return null;
                return dateTime;
            }
        }

        /// <summary>
        /// Updated, Terminated, ProcessStart and ProcessEnd use the same split and parse pattern as
        /// Created.
        /// </summary>
        public string Updated { get; set; }
        public string UpdatedSplit { get { return string.Join(Environment.NewLine, Updated?.Split(' ') ?? Array.Empty<string>()); } }
        public DateTime? UpdatedDateTime
        {
            get
            {
                if (!DateTime.TryParse(Updated, out DateTime dateTime))
                    return null;
                return dateTime;
            }
        }

        public string Terminated { get; set; }
        public string TerminatedSplit { get { return string.Join(Environment.NewLine, Terminated?.Split(' ') ?? Array.Empty<string>()); } }
        public DateTime? TerminatedDateTime
        {
            get
            {
                if (!DateTime.TryParse(Terminated, out DateTime dateTime))
                    return null;
                return dateTime;
            }
        }

        public string ProcessStart { get; set; }
        public string ProcessStartSplit { get { return string.Join(Environment.NewLine, ProcessStart?.Split(' ') ?? Array.Empty<string>()); } }
        public DateTime? ProcessStartDateTime
        {
            get
            {
                if (!DateTime.TryParse(ProcessStart, out DateTime dateTime))
                    return null;
                return dateTime;
            }
        }

        public string ProcessEnd { get; set; }
        public string ProcessEndSplit { get { return string.Join(Environment.NewLine, ProcessEnd?.Split(' ') ?? Array.Empty<string>()); } }
        public DateTime? ProcessEndDateTime
        {
            get
            {
                if (!DateTime.TryParse(ProcessEnd, out DateTime dateTime))
                    return null;
                return dateTime;
            }
        }

        #endregion Info Columns

        #region Style

        public OrderInfoLocationType LocationType { get; set; }
        public OrderInfoStatusType StatusType { get; set; }
        /// <summary>
        /// Rows that are neither terminated nor locked keep this transparent header.
        /// </summary>
        public Brush RowHeaderBrush { get; set; } = new SolidColorBrush(Colors.Transparent);

        #endregion Style

        /// <summary>
        /// Null when the parameterless constructor is used.
        /// </summary>
        public AnalyseTool.DataBase.Query.Objects.OrderInfo OrderInfo { get; set; }

        #region Constructors

        /// <summary>
        /// orderInfo is dereferenced at once, so it must not be null.
        /// </summary>
        public OrderInfoViewModel(AnalyseTool.DataBase.Query.Objects.OrderInfo orderInfo)
        {
            Order = orderInfo.Job;
            OrderType = orderInfo.JobType;
            OrderNumber = orderInfo.OrderNumber;
            Material = orderInfo.Material;
            MaterialType = orderInfo.MaterialType;
            MaterialGroup = orderInfo.MaterialGroup;
            MaterialVersion = orderInfo.MaterialVersion;

            #region Info Columns

            // Each nullable count is zeroed on its own, so one missing count does not discard the
            // others.
            InitialQty = orderInfo.QtyTotal ?? 0;
            InitialTotalQty = (orderInfo.QtyTotal ?? 0) + (orderInfo.QtyReceived ?? 0) - (orderInfo.QtyRemoved ?? 0);
            // Lifted nullable arithmetic: if any of the five counts is null, the whole result is
            // null and becomes 0. For example, started 10, received 2, removed 1, yield 8 and loss
            // 1 give 2.
            InProcessQty = ((orderInfo.QtyStarted + orderInfo.QtyReceived - orderInfo.QtyRemoved) - orderInfo.QtyYieldTotal - orderInfo.QtyLoss) ?? 0;
            // For example, started 10, received 2 and removed 1 give 11.
            StartedTotalQty = (orderInfo.QtyStarted ?? 0) + (orderInfo.QtyReceived ?? 0) - (orderInfo.QtyRemoved ?? 0);
            StartedQty = orderInfo.QtyStarted ?? 0;
            // Later checks win, so a history record shows as History even when it also has a
            // Terminated time.
            LocationType = OrderInfoLocationType.Online;
            if (orderInfo.Terminated != null)
                LocationType = OrderInfoLocationType.Terminated;
            if (orderInfo.IsHistory)
                LocationType = OrderInfoLocationType.History;

            // Unlike InitialTotalQty, a single null count here makes the whole value 0.
            CurrentQty = (orderInfo.QtyTotal + orderInfo.QtyReceived - orderInfo.QtyRemoved) ?? 0;
            // The guard avoids division by zero, and the cast avoids integer division; for
            // example, current 20 and loss 1 give 95.
            Fpy = CurrentQty <= 0 ? 0 : (double)(CurrentQty - (orderInfo.QtyLoss ?? 0)) / CurrentQty * 100;
            // Missing timestamps stay null, so their Split text is empty and their parsed date is
            // null.
            Created = orderInfo.Created?.ToString("yyyy.MM.dd HH:mm:ss");
            Updated = orderInfo.Updated?.ToString("yyyy.MM.dd HH:mm:ss");
            Terminated = orderInfo.Terminated?.ToString("yyyy.MM.dd HH:mm:ss");
            ProcessStart = orderInfo.ProcessStart?.ToString("yyyy.MM.dd HH:mm:ss");
            ProcessEnd = orderInfo.ProcessEnd?.ToString("yyyy.MM.dd HH:mm:ss");

            #endregion Info Columns

            // Locked overrides Finished, which overrides Started. Finished does not require
            // ProcessStart, so an order with initial 0 and started 0 counts as Finished.
            StatusType = OrderInfoStatusType.None;
            if (ProcessStart != null)
                StatusType = OrderInfoStatusType.Started;
            if (StartedQty >= InitialQty)
                StatusType = OrderInfoStatusType.Finished;
            // An empty LockId or "0" counts as not locked.
            if (!string.IsNullOrEmpty(orderInfo.LockId) && orderInfo.LockId != "0")
                StatusType = OrderInfoStatusType.Locked;

            if (!string.IsNullOrWhiteSpace(Terminated))
                RowHeaderBrush = StatusColorHelper.YellowStatus;
            // Red for a locked row overrides yellow for a terminated one.
            if (StatusType == OrderInfoStatusType.Locked)
                RowHeaderBrush = StatusColorHelper.RedStatus;

            OrderInfo = orderInfo;
        }

        public OrderInfoViewModel()
        {
        }

        #endregion Constructors
    }
}
