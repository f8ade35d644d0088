/*
 * One failure-statistics row: a count as text, plus test plan, test ID and description.
 */
namespace AnalyseTool.ViewModels
{
  public class EvaInfoStatViewModel
  {
    public string CountRate { get; set; }
    public string Testplan { get; set; }
    public string TestId { get; set; }
    public string TestDescription { get; set; }
  }
}
