using System;
using SessionManager;

namespace AnalyseTool.Pages.SettingsPage
{
    /// <summary>
    /// One entry of the version history preview on the settings page.
    /// </summary>
    public class VersionPreviewInfoViewModel
    {
        public VersionInfo Info { get; }
        public string Version => Info.Version;
        public DateTime? ReleasedDate { get; }

        public VersionPreviewInfoViewModel(VersionInfo info)
        {
            Info = info;
            ReleasedDate = info.ReleasedDate;
        }
    }
}
