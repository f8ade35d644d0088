/*
 * Shows release notes as Markdown and opens a modal update window for the version id saved at
 * construction.
 */
using MdXaml;
using SessionManager;
using System.Windows;
using System.Windows.Controls;

namespace AnalyseTool.Pages;

public partial class UpdateViewPage : UserControl
{
    private readonly int _lastUpdateId;
    public UpdateViewPage(VersionInfo versionInfo, string md)
    {
        InitializeComponent();
        MarkdownViewer.Markdown = md;
        this._lastUpdateId = versionInfo.Id;
    }

    private void UpdateButton_OnClick(object sender, RoutedEventArgs e)
    {
        // ShowDialog blocks this handler until the update window closes.
        var w = new UpdateWindow(_lastUpdateId);
        w.ShowDialog();
    }

    private void CancelButton_OnClick(object sender, RoutedEventArgs e)
    {

    }
}
