/*
 * Holds one process step as a grid row, with counts and a header colour for optional steps.
 */
using System.Windows.Media;

using AnalyseTool.Services;

namespace AnalyseTool.Pages.OrderSearchPage.OrderInfoPageSubPages {
    public class OrderStationViewModel {
        public int StepIndex { get; set; }
        public string StepName { get; set; }
        public string StepId { get; set; }
        public string WorkCenter { get; set; }
        public int StartedCount { get; set; }
        public int FinishedCount { get; set; }
        public int PassTotal { get; set; }
        public int FailTotal { get; set; }
        public int ScrapTotal { get; set; }
        public bool IsFirst { get; set; }
        public bool IsLast { get; set; }
        public bool IsVirtual { get; set; }

        public Brush RowHeaderBrush {
            get {
                // Optional steps get a yellow row header, while all other steps stay transparent.
                if (IsVirtual)
                    return StatusColorHelper.YellowStatus;
                else
                    return Brushes.Transparent;
            } 
        }

        /// <summary>
        /// IsFirst and IsLast are not set here, so they stay false unless the caller sets them.
        /// </summary>
        public OrderStationViewModel(DataBase.Query.Objects.OrderStep step) {
            StepIndex = step.StepIndex ?? 0;
            StepId = step.StepId;
            StepName = step.StepName;
            WorkCenter = step.Equipment;
            // Finished uses the step's yield total, while PassTotal uses its plain yield. Any null
            // count becomes 0.
            FinishedCount = step.QtyYieldTotal ?? 0;
            StartedCount = step.QtyStartTotal ?? 0;

            IsVirtual = step.IsOptionalStep;

            PassTotal = step.QtyYield ?? 0;
            FailTotal = step.QtyFail ?? 0;
            ScrapTotal = step.QtyLoss ?? 0;
        }


    }
}
