using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using AnalyseTool.Languages;
using AnalyseTool.Logging;
using AnalyseTool.Pages.SettingsPage;
using AnalyseTool.Workers;
using AnalyseToolPluginContracts;
using static AnalyseTool.Pages.MainPage;

namespace AnalyseTool.Services
{
    /// <summary>
    /// Loads the plug-ins (002's IAnalyseToolPlugin) from the Plugins folder under AppData\AnalyseTool
    /// and puts their pages into PagesHost.PluginPages.
    /// </summary>
    public static class PluginLoader
    {
        public static string PluginFolder => Path.Combine(ApplicationDirectories.AppDataFolder, "Plugins");

        public static List<IAnalyseToolPlugin> Plugins { get; } = [];

        /// <summary>Set once LoadPages has run: PagesHost builds the pages on first use, so nothing touches them before.</summary>
        public static bool PagesLoaded { get; private set; }

        /// <summary>
        /// Creates one instance of each public IAnalyseToolPlugin class in every *.dll of the folder;
        /// a file that fails to load is logged and skipped.
        /// </summary>
        public static List<IAnalyseToolPlugin> Load(string folder)
        {
            var loaded = new List<IAnalyseToolPlugin>();
            if (!Directory.Exists(folder))
                return loaded;

            foreach (var file in Directory.GetFiles(folder, "*.dll"))
            {
                try
                {
                    foreach (var type in Assembly.LoadFrom(file).GetExportedTypes()
                                 .Where(t => typeof(IAnalyseToolPlugin).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract))
                        loaded.Add((IAnalyseToolPlugin)Activator.CreateInstance(type));
                }
                catch (Exception ex)
                {
                    LogManager.For("Plugins").Warn("Plugins", $"Plug-in skipped: {file}: {ex.Message}");
                }
            }

            Plugins.AddRange(loaded);
            return loaded;
        }

        /// <summary>
        /// Runs before MainPage is built: each plug-in page becomes a PluginPages entry, and is also in
        /// AllPage so that PageShift finds it; its themes go to Themes. The plug-ins then get the
        /// current language and theme.
        /// </summary>
        public static void LoadPages()
        {
            foreach (var plugin in Load(PluginFolder))
            {
                try
                {
                    var contents = plugin.Contents.ToList();
                    Themes.AddRange(contents.OfType<ThemeData>());
                    foreach (var page in contents.OfType<AnalyseToolPluginContracts.PageData>())
                    {
                        var data = new PluginPageData(page);
                        PagesHost.PluginPages.Add(data);
                        PagesHost.AllPage.Add(data);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.For("Plugins").Warn("Plugins", $"Plug-in pages skipped: {plugin.Name}: {ex.Message}");
                }
            }

            if (LangService.Packages.TryGetValue(LangService.CurrentLanguageId, out var pkg))
                LanguageChange(pkg);
            PagesLoaded = true;
            // The settings page's theme list offers the plug-in themes and theme files beside Light and Dark.
            if (PagesHost.GetPage("Settings")?.ContentDataContext is SettingsPageViewModel settings)
                settings.Themes = ThemeManager.ThemeNames.Distinct().Select(name => new ThemeItemViewModel(name)).ToList();
            // The theme was applied before the plug-in themes were known.
            Settings.RaiseChanged("Application.Theme");
        }

        /// <summary>
        /// Hands each plug-in its texts from the language package ("plugins/&lt;Name&gt;.loc.json", a flat
        /// key/text object), or an empty set when the package has none.
        /// </summary>
        public static void LanguageChange(LangPackage pkg)
        {
            foreach (var plugin in Plugins)
            {
                try
                {
                    plugin.LanguageChange(pkg.RawPluginJsons.TryGetValue(plugin.Name + ".loc", out var json)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(json)
                        : new Dictionary<string, string>());
                }
                catch (Exception ex)
                {
                    LogManager.For("Plugins").Warn("Plugins", $"Plug-in language change failed: {plugin.Name}: {ex.Message}");
                }
            }
        }

        /// <summary>The ThemeData contents of the loaded plug-ins, read by ThemeManager.</summary>
        public static List<ThemeData> Themes { get; } = [];
    }

    /// <summary>
    /// A plug-in page (002's PageData) as an entry of 001's page list; the one place the two types meet.
    /// It follows the page's and its menu item's changes, and HidePage goes back to the previous page.
    /// </summary>
    public class PluginPageData : DataObjects.PageData
    {
        public AnalyseToolPluginContracts.PageData Source { get; }

        private MenuItemData _menuItem;

        public PluginPageData(AnalyseToolPluginContracts.PageData source)
        {
            Source = source;
            Name = source.Name;
            Update();
            PageSelectorType = PageSelectorType.PluginPages;
            SelectedEvent += (_, _) => source.InvokeShowPage();
            ThemeChanged += (_, _) => source.InvokeThemeChanged();
            source.PropertyChanged += (_, _) => Update();
            source.HidePage += (_, _) => PagesHost.GoToPage(this, -1);
        }

        /// <summary>Copies the page's name, content and view; MainPage shows a new content of the shown page.</summary>
        private void Update()
        {
            if (_menuItem != Source.MenuItem)
            {
                if (_menuItem != null)
                    _menuItem.PropertyChanged -= MenuItemChanged;
                _menuItem = Source.MenuItem;
                if (_menuItem != null)
                    _menuItem.PropertyChanged += MenuItemChanged;
            }
            DisplayName = string.IsNullOrEmpty(_menuItem?.MenuItemText) ? Source.Name : _menuItem.MenuItemText;
            PageView = Source.IsOverlay ? DataObjects.PageViewType.FullWindow : Source.IsExtendedPage ? DataObjects.PageViewType.Extended : DataObjects.PageViewType.Default;
            if (PageContent == Source.PageContent)
                return;
            PageContent = Source.PageContent;
            OnPropertyChanged(nameof(PageContent));
        }

        private void MenuItemChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) => Update();
    }
}
