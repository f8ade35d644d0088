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

    /// <summary>The page is built on first use, on the UI thread.</summary>
    public IEnumerable<IAnalyseToolPluginContent> Contents => _contents ??=
    [
        new PageData
        {
            Name = "ExamplePage",
            PageContent = new StackPanel { Margin = new Thickness(16), Children = { (_title = new TextBlock { Text = "Example plug-in page", FontSize = 20 }) } },
            MenuItem = new MenuItemData(0) { MenuItemText = "Example" }
        }
    ];

    /// <summary>Keys of plugins/ExamplePlugin.loc.json in the language package; "Title" is the page's heading.</summary>
    public void LanguageChange(Dictionary<string, string> keys)
    {
        if (_title != null && keys.TryGetValue("Title", out var title))
            _title.Text = title;
    }
}
