/*
 * Plain holder for a grid's paging state: page index, page size and total row count.
 */
namespace AnalyseTool.Pages.OrderSearchPage.OrderInfoPageSubPages
{
    public sealed class GridPage
    {
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public int TotalRows { get; set; }
    }
}
