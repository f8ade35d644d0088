/*
 * Holds a group name together with its list of BuildInfo records.
 */
using AnalyseTool.DataBase.Query.Objects;
using System.Collections.Generic;

namespace AnalyseTool.ViewModels
{
  public class BuildGroupViewModel
  {
    public string GroupName { get; set; }
    public List<BuildInfo> BuildInfos { get; set; }
  }
}
