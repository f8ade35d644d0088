/*
 * Display row for one EVA test run. It holds string copies of the run's fields, the source EvaInfo
 * object and the run's failing tests as child view models.
 */
using AnalyseTool.DataBase.Query.Objects;
using AnalyseTool.Pages.UnitSearchPage.PopUp;
using AnalyseTool.Services;
using System;
using System.Collections.Generic;

namespace AnalyseTool.ViewModels
{
#pragma warning disable CA1416 // Validate platform compatibility
  public class EvaInfoViewModel
  {
    public string Date { get; set; }
    public string Type { get; set; }
    public string Material { get; set; }
    public string Result { get; set; }
    public string TestPlan { get; set; }
    public string TestPlanVersion { get; set; }
    public string Station { get; set; }
    public string Key { get; set; }
    public string Seq { get; set; }
    public EvaInfo EvaInfo { get; set; }
    public System.Windows.Media.Brush RowHeaderBrush
    {
      get
      {

        // Builds a new brush on every read: red when the run's result is Fail, transparent for any
        // other result. EvaInfo must be set before a binding reads this.
        return EvaInfo.Result switch
        {
          UnitResult.Fail => new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red),
          _ => new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent),
        };
      }
    }
    public List<EvaTestInfoViewModel>? FailRuns { get; set; }
  }
}
