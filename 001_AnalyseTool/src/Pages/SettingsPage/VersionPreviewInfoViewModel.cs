using System;
using System.Windows.Input;
using AnalyseTool.CommonPopUps.VersionMdViewPopUp;
using AnalyseTool.PopUps;
using AnalyseTool.Services;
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
        /// <summary>Shows the version's release notes (VersionMdVIewPopUp).</summary>
        public ICommand OpenNotesCommand { get; }

        public VersionPreviewInfoViewModel(VersionInfo info)
        {
            Info = info;
            ReleasedDate = info.ReleasedDate;
            OpenNotesCommand = new RelayCommand(_ => PopUpHelper.ShowPopUp(new InternalPopUpArgs { CustomContent = new VersionMdVIewPopUp(Info.Id), ExternalModeEnabled = false, BackDropEnabled = true }));
        }
    }
}
