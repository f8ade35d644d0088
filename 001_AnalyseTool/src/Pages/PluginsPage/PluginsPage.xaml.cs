/*
 * Code-behind and host registration for the plugins page. The close button leaves through
 * PagesHost.GoToPage, and two buttons hand a mail address and a chat link to the shell.
 * PluginsPageData describes the page to the host as a full-window page with its title,
 * localization key, icon and content, and hides its chip when the page is selected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AnalyseTool.DataObjects;
using MaterialDesignThemes.Wpf;
using AnalyseTool.Services;

namespace AnalyseTool.Pages.PluginsPage
{
    /// <summary>
    /// Interaction logic for PluginsPage.xaml
    /// </summary>
    public partial class PluginsPage : UserControl
    {
        public PluginsPage()
        {
            InitializeComponent();
        }

        private void CloseButton_OnClick(object sender, MouseButtonEventArgs e)
        {
            PagesHost.GoToPage(this, -1);
        }

        private void EmailBtn_OnClick(object sender, RoutedEventArgs e)
        {
            // UseShellExecute lets the shell hand the mailto: URI to the registered mail client.
            System.Diagnostics.Process proc = new();
            System.Diagnostics.ProcessStartInfo ps = new("mailto:plugin.support@vendor.example") { UseShellExecute = true };
            proc.StartInfo = ps;
            proc.Start();
        }

        private void TeamsBtn_OnClick(object sender, RoutedEventArgs e)
        {
            // The same shell launch for a web link, so it opens in whatever handler is registered
            // for https.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://teams.microsoft.com/v2/l/chat/0/0?users=plugin.support@vendor.example") { UseShellExecute = true });
        }
    }
    public class PluginsPageData : PageData
    {
        public int LastPage { get; set; }
        public bool LastPageIsDefault { get; set; }

        public PluginsPageData()
        {
            Name = "Plugins";
            DisplayName = "Kiegészítők";
            DisplayNameLocalizedPath = "Pages.Plugins.PageTitle";
            MenuItemIcon = PackIconKind.ToyBrick;
            PageContent = new PluginsPage();
            PageView = PageViewType.FullWindow;

            // Selecting the page collapses a visible chip; any other visibility value is left
            // unchanged.
            SelectedEvent += (sender, args) =>
            {
                if (ChipVisibility == Visibility.Visible)
                {
                    ChipVisibility = Visibility.Collapsed;
                }
            };
        }
    }
}
