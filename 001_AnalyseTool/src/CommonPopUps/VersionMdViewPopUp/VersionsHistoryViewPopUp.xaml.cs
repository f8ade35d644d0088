/*
 * Shows an update-history web page in a WebView2 pop-up, themed to match the app. On load,
 * InitBrowserAsync sets up WebView2 once, using a user data folder under the native resources
 * directory, and attaches the navigation handlers. LoadPageAsync then navigates and waits for that
 * navigation to finish. While a page loads, a busy overlay is shown, and a failed load raises an
 * error dialog.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using AnalyseTool.Controls;
using AnalyseTool.Services;
using AnalyseTool.Workers;
using MaterialDesignThemes.Wpf;
using Microsoft.Web.WebView2.Core;

namespace AnalyseTool.CommonPopUps.VersionMdViewPopUp;

public partial class VersionsHistoryViewPopUp
{
    /// <summary>
    /// Set only after the core is ready, so later calls to InitBrowserAsync return early instead of
    /// adding the navigation handlers again.
    /// </summary>
    private bool _isWebViewReady; // WebView2 egyszeri inicializálásához

    public VersionsHistoryViewPopUp()
    {
        InitializeComponent();
    }

    public async Task InitBrowserAsync()
    {
        if (_isWebViewReady)
            return;

        // Saját user data folder
        var userDataFolder = System.IO.Path.Combine(ApplicationDirectories.NativeResourcesDirectory, "WebView2UserData");

        var env = await CoreWebView2Environment.CreateAsync(
            userDataFolder: userDataFolder);

        // 🔹 Navigációs események
        WebViewCtrl.NavigationStarting += Browser_NavigationStarting;
        WebViewCtrl.NavigationCompleted += Browser_NavigationCompleted;

        await WebViewCtrl.EnsureCoreWebView2Async(env);

        // 🔹 Alap beállítások (opcionális, de tisztább behavior)
        WebViewCtrl.CoreWebView2.Settings.IsStatusBarEnabled = false;
        WebViewCtrl.CoreWebView2.Settings.AreDefaultContextMenusEnabled = true;

        _isWebViewReady = true;
    }

    private void ClosePopUpButton_OnClick(object sender, RoutedEventArgs e)
    {
        PopUpHelper.ClosePopUp();
    }

    private async void VersionsHistoryViewPopUp_OnLoaded(object sender, RoutedEventArgs e)
    {
        await InitBrowserAsync();

        // The Material Design Dark base theme gives theme=dark, and any other base theme gives
        // theme=light.
        var theme = ThemeManager.CurrentBaseTheme == BaseTheme.Dark ? "dark" : "light";

        await LoadPageAsync($"https://www.updates-host.example/AnalyseTool/Updates/?view=all&theme={theme}");
    }

    private void Browser_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
    {
        this.Dispatcher.Invoke(new Action(() => BusyBorder.Visibility = Visibility.Visible));
    }

    private void Browser_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
    {
        this.Dispatcher.Invoke(new Action(() => BusyBorder.Visibility = Visibility.Collapsed));

        if (!e.IsSuccess)
        {
            var messageBox = new MsgBox(
                new MsgBoxArgs
                {
                    Buttons = MsgBoxButtons.Ok,
                    Caption = "Hiba",
                    Message = $"Az oldal betöltése sikertelen.\nHiba: {e.WebErrorStatus}",
                    Type = MsgBoxType.Error
                },
                Application.Current.MainWindow);
            messageBox.ShowDialog();
        }
    }

    private async Task LoadPageAsync(string url)
    {
        // When the Loaded handler has already initialised the browser, this returns at once.
        await InitBrowserAsync();

        var tcs = new TaskCompletionSource<bool>();

        EventHandler<CoreWebView2NavigationCompletedEventArgs>? handler = null;

        handler = (s, e) =>
        {
            // Detaches itself on the first completion, so each call resolves only its own
            // navigation and handlers do not pile up across loads.
            WebViewCtrl.NavigationCompleted -= handler;
            tcs.TrySetResult(e.IsSuccess);
        };

        WebViewCtrl.NavigationCompleted += handler;

        WebViewCtrl.CoreWebView2.Navigate(url);

        // Resumes once navigation finishes, whether or not it succeeded; the success flag is
        // ignored here because Browser_NavigationCompleted reports failures.
        await tcs.Task;
    }
}
