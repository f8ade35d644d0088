// Stand-in for the DesktopPanels library (not served): the series models that
// 003's CollectionExtensions fills, with only the members it uses.
using System;
using System.Windows.Media;

namespace DesktopPanels.Virtual
{
    public class WipLimiterSeriesModel
    {
        public string Job { get; set; }
        public string Material { get; set; }
        public int Index { get; set; }
        public DateTime LastUpdated { get; set; }
    }

    public class FailAnalyseSeriesModel
    {
        public Color Color { get; set; }
        public string Material { get; set; }
        public string Description { get; set; }
        public int FailCount { get; set; }
        public int Index { get; set; }

        /// <summary>
        /// The library reads the material's description from SAP; no SAP server is reachable
        /// here, so the description stays as it was set.
        /// </summary>
        public void LoadFromSap() { }
    }

    public class WipMaterialModel
    {
        public string Material { get; set; }
        public DateTime LastUpdated { get; set; }
        public int EvasCount { get; set; }
        public int Priority { get; set; }
        public int FirstStock { get; set; }
        public int RunningCount { get; set; }
        public int Index { get; set; }
    }
}
