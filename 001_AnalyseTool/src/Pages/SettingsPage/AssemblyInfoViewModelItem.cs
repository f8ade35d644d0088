/*
 * Holds an assembly's name, version, company and tooltip text as four settable strings, with no
 * logic or checks.
 */
namespace AnalyseTool.Pages.SettingsPage
{
    public class AssemblyInfoViewModelItem
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string Company { get; set; }
        public string ToolTipText { get; set; }
    }
}
