/*
 * Flattens one integration record into display strings, with the quantity formatted for a grid.
 */
using AnalyseTool.DataBase.Query.Objects;

namespace AnalyseTool.Pages.OrderSearchPage.OrderInfoPageSubPages {
    public class OrderIntegrationViewModel {
        public OrderIntegrationViewModel(OrderIntegration integration) {
            Order = integration.Job;
            Material = integration.Material;
            MaterialGroup = integration.MaterialGroup;
            MaterialType = integration.MaterialType;
            MaterialName = integration.MaterialName;
            Step = integration.ProcessStep;
            StepId = integration.ProcessStepId;
            // "N0" adds group separators and drops decimals under the current culture, e.g. 12345
            // becomes "12,345" with a comma separator.
            Qty = integration.Qty.ToString("N0");
        }
        public string Order { get; set; }
        public string Material { get; set; }
        public string MaterialGroup { get; set; }
        public string MaterialType { get; set; }
        public string MaterialName { get; set; }
        public string Step { get; set; }
        public string StepId { get; set; }
        public string Qty { get; set; }
    }
}
