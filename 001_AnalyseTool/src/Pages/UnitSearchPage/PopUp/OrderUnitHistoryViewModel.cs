/*
 * Wraps one OrderUnitHistory row for the order history grid. It derives a status from the row's
 * fields and a row header brush from that status.
 */
using System.Windows.Media;
using AnalyseTool.DataBase.Query.Objects;
using AnalyseTool.Services;

namespace AnalyseTool.Pages.UnitSearchPage.PopUp
{
    public class OrderUnitHistoryViewModel
    {
        public OrderUnitHistory Model { get; set; }
        public Brush RowHeaderBrush { get; set; }
        public OrderUnitHistoryStatus Status { get; set; }

        public OrderUnitHistoryViewModel(OrderUnitHistory model)
        {
            Model = model;

            // The checks run in order and later ones overwrite earlier ones, so History beats
            // Locked and Locked beats Terminated. A row that matches none keeps the default,
            // Active. A LockId that is blank or "0" counts as no lock.
            if (model.Terminated != null) Status = OrderUnitHistoryStatus.Terminated;
            if (!string.IsNullOrWhiteSpace(model.LockId) && model.LockId != "0") Status = OrderUnitHistoryStatus.Locked;
            if (model.IsHistory) Status = OrderUnitHistoryStatus.History;

            RowHeaderBrush = Status switch
            {
                OrderUnitHistoryStatus.Active => Brushes.Transparent,
                OrderUnitHistoryStatus.Terminated => StatusColorHelper.YellowStatus,
                OrderUnitHistoryStatus.History => StatusColorHelper.RedOrangeStatus,
                OrderUnitHistoryStatus.Locked => StatusColorHelper.RedStatus,
                _ => Brushes.Transparent
            };
        }
    }

    public enum OrderUnitHistoryStatus
    {
        Active,
        Locked,
        History,
        Terminated
    }
}
