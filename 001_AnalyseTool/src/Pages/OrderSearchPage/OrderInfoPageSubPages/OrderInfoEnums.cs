namespace AnalyseTool.Pages.OrderSearchPage.OrderInfoPageSubPages
{
    /// <summary>Where an order row lives, as OrderInfoViewModel derives it from the OrderInfo.</summary>
    public enum OrderInfoLocationType { Online, Terminated, History }

    /// <summary>The processing state of an order row, as OrderInfoViewModel derives it from the OrderInfo.</summary>
    public enum OrderInfoStatusType { None, Started, Finished, Locked }
}
