using AnalyseTool.DataObjects;
using MaterialDesignThemes.Wpf;

namespace AnalyseTool.Pages.SettingsPage
{
    /// <summary>
    /// The settings entry of PagesHost, built as PluginsPageData is; the page gets its view model here.
    /// </summary>
    public class SettingsPageData : PageData
    {
        public SettingsPageData()
        {
            Name = "Settings";
            DisplayName = "Beállítások";
            DisplayNameLocalizedPath = "Pages.Settings.PageTitle";
            MenuItemIcon = PackIconKind.Cog;
            PageContent = new SettingsPage();
            PageView = PageViewType.FullWindow;
            ContentDataContext = new SettingsPageViewModel();
        }
    }
}
