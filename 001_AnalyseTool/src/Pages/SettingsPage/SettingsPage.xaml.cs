/*
 * Code-behind for a settings page. The constructor loads the XAML markup, the close button hands
 * this page and -1 to PagesHost.GoToPage for navigation, and the email button opens a mailto link
 * through the shell.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using AnalyseTool.Properties;
using AnalyseTool.Services;
using CodingSeb.Localization;
using MaterialDesignColors;
using MaterialDesignThemes.Wpf;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;

namespace AnalyseTool.Pages.SettingsPage;

/// <summary>
/// Interaction logic for SettingsPage.xaml
/// </summary>
public partial class SettingsPage
{
    #region UI object
    #endregion
    public SettingsPage()
    {
        // Loads the XAML and wires its named elements and handlers; nothing in the markup can be
        // used before this returns.
        InitializeComponent();
    }
    public async void InitVoid()
    {
    }
    #region EVENTS
    private void CloseButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Passes this page and -1 to the shared host, which makes the navigation decision.
        PagesHost.GoToPage(this, -1);
    }
    private void PortOpenButton_OnClick(object sender, RoutedEventArgs e)
    {
    }
    private void EmailBtn_OnClick(object sender, RoutedEventArgs e)
    {
        // Shell execute hands the mailto URI to the default mail handler. It throws if no handler
        // is registered.
        Process.Start(new ProcessStartInfo { FileName = "mailto:tool.support@contact.example", UseShellExecute = true });
    }
    #endregion
    #region CODE SHEMA 
    #endregion
    #region MDM DBS
    #endregion
}
