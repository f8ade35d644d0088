using System.Collections.Generic;
using System.IO;
using System.Linq;
using AnalyseToolPluginContracts;
using MaterialDesignThemes.Wpf;

namespace AnalyseTool.Workers
{
    public static class ThemeManager
    {
        private static ThemeData _pluginTheme;

        private static string ThemesFolder => Path.Combine(ApplicationDirectories.AppDataFolder, "Themes");

        /// <summary>The names SetTheme takes: Light, Dark, the plug-in themes and the theme files.</summary>
        public static List<string> ThemeNames => ["Light", "Dark", .. AnalyseTool.Services.PluginLoader.Themes.Select(t => t.Name),
            .. Directory.Exists(ThemesFolder) ? Directory.GetFiles(ThemesFolder, "*.json").Select(Path.GetFileNameWithoutExtension) : []];

        /// <summary>Light until SetTheme runs, as the default Theme setting.</summary>
        public static BaseTheme CurrentBaseTheme { get; private set; } = BaseTheme.Light;

        /// <summary>
        /// A plug-in's ThemeData of that name, else a theme file of that name under
        /// AppData\AnalyseTool\Themes gives the base type;
        /// without one, "Dark" selects dark and any other name light. A plug-in theme's brushes go
        /// into the application resources under their keys; then every page is told,
        /// once LoadPages has built them.
        /// </summary>
        public static void SetTheme(string name)
        {
            var file = Path.Combine(ThemesFolder, name + ".json");
            var theme = AnalyseTool.Services.PluginLoader.Themes.Find(t => t.Name == name);
            var type = theme?.ThemeType
                       ?? (File.Exists(file) ? ThemeElement.LoadFromJson(file).ThemeBaseType : name == "Dark" ? ThemeBaseType.Dark : ThemeBaseType.Light);
            CurrentBaseTheme = type == ThemeBaseType.Dark ? BaseTheme.Dark : BaseTheme.Light;
            // The previous plug-in theme's brushes leave the application resources first.
            foreach (var brushes in _pluginTheme?.ThemeBrushCollection ?? [])
                foreach (var brush in brushes)
                    System.Windows.Application.Current.Resources.Remove(brush.Key);
            _pluginTheme = theme;
            foreach (var brushes in theme?.ThemeBrushCollection ?? [])
                foreach (var brush in brushes)
                    System.Windows.Application.Current.Resources[brush.Key] = brush.Value;
            if (AnalyseTool.Services.PluginLoader.PagesLoaded)
                AnalyseTool.Services.PagesHost.AllPage.ForEach(page => page.ThemeChangedInvoke(CurrentBaseTheme));
        }
    }
}
