using System.Windows.Media;

namespace AnalyseTool.Pages.UnitSearchPage.PopUp
{
    /// <summary>
    /// One ProductAnalyse row of the unit search page: the detection record, the causer record,
    /// the cleaned message and the row colour.
    /// </summary>
    public class ProdAnaInfoViewModel
    {
        public ProdAnaRecordViewModel Detection { get; set; }
        public ProdAnaRecordViewModel Causer { get; set; }
        public string Message { get; set; }
        public Color RowColor { get; set; }
    }

    /// <summary>
    /// One side (detection or causer) of a ProductAnalyse row; Date is already formatted.
    /// </summary>
    public class ProdAnaRecordViewModel
    {
        public string UserFullName { get; set; }
        public string Date { get; set; }
        public string Station { get; set; }
        public string Fault { get; set; }
        public string Status { get; set; }
        public string AnalyzeState { get; set; }
    }
}
