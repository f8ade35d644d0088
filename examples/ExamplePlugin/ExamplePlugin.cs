using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AnalyseToolPluginContracts;

namespace ExamplePlugin;

/// <summary>
/// A plug-in with one page. AnalyseTool creates it from the Plugins folder and lists the page on its main page.
/// </summary>
public class ExamplePlugin : IAnalyseToolPlugin
{
    private List<IAnalyseToolPluginContent>? _contents;
    private TextBlock? _title;

    public string Name => "ExamplePlugin";
    public string Description => "Shows one page.";
    public Uri? IconUri => null;
    public string Author => "AnalyseTool";
    public string Contact => "";
    public string VersionApply => "1.0.0";
    public IEnumerable<IAnalyseToolPluginOption> Options => [];

    /// <summary>The page's heading in the current language.</summary>
    public string Title { get; private set; } = "Example plug-in page";

    /// <summary>The page is built on first use, on the UI thread.</summary>
    public IEnumerable<IAnalyseToolPluginContent> Contents => _contents ??=
    [
        new PageData
        {
            Name = "ExamplePage",
            PageContent = new StackPanel { Margin = new Thickness(16), Children = { (_title = new TextBlock { Text = Title, FontSize = 20 }) } },
            MenuItem = new MenuItemData(0) { MenuItemText = "Example" }
        }
    ];

    /// <summary>Keys of plugins/ExamplePlugin.loc.json in the language package; "Title" is the page's heading.</summary>
    public void LanguageChange(Dictionary<string, string> keys)
    {
        if (!keys.TryGetValue("Title", out var title))
            return;
        Title = title;
        if (_contents != null)
            ShowTitle();
    }

    /// <summary>Kept out of LanguageChange, so the texts are taken before the page is built, without WPF.</summary>
    private void ShowTitle() => _title!.Text = Title;
}
