using System;
using System.IO;
using System.IO.Compression;
using AnalyseTool.Languages;
using AnalyseTool.Services;
using AnalyseTool.Workers;
using Xunit;

namespace AnalyseTool.Tests;

[Collection(StartupCollection.Name)]
public class PluginLoaderTests
{
    /// <summary>
    /// Load creates the example plug-in from its built assembly and skips a file that is no
    /// assembly. The next step, LoadPages, turns the plug-in's PageData into PagesHost.PluginPages
    /// entries: that builds the example's WPF page and 001's PageData (WPF types), so it is not run
    /// here.
    /// </summary>
    [Fact]
    public void LoadCreatesThePluginAndSkipsAFileThatIsNoPlugin()
    {
        var folder = Directory.CreateTempSubdirectory("plugins").FullName;
        File.Copy(Path.Combine(AppContext.BaseDirectory, "ExamplePlugin.dll"), Path.Combine(folder, "ExamplePlugin.dll"));
        File.WriteAllText(Path.Combine(folder, "NotAPlugin.dll"), "not an assembly");

        var plugins = PluginLoader.Load(folder);

        var plugin = Assert.Single(plugins);
        Assert.Equal("ExamplePlugin", plugin.Name);
        Assert.Contains(plugin, PluginLoader.Plugins);
    }

    /// <summary>
    /// A language pack in the Languages folder under AppData\AnalyseTool is loaded by
    /// LangService.Init, and its plugins/ExamplePlugin.loc.json reaches the example plug-in through
    /// the call LangService.Apply makes on a language change (Apply then refreshes WPF grids and
    /// pages, so it is not run here).
    /// </summary>
    [Fact]
    public void APacksPluginTextsReachTheExamplePluginOnALanguageChange()
    {
        var appData = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("appdata").FullName);
        try
        {
            var languages = Directory.CreateDirectory(Path.Combine(ApplicationDirectories.AppDataFolder, "Languages")).FullName;
            using (var zip = ZipFile.Open(Path.Combine(languages, "en-GB.zip"), ZipArchiveMode.Create))
            {
                void Add(string name, string text) { using var w = new StreamWriter(zip.CreateEntry(name).Open()); w.Write(text); }
                Add("meta.json", """{ "LanguageId": "en-GB@pack", "DisplayName": "English (UK)" }""");
                Add("app.loc.json", """{ "App": { "Yes": "Yes" } }""");
                Add("plugins/ExamplePlugin.loc.json", """{ "Title": "Example page" }""");
            }
            var folder = Directory.CreateTempSubdirectory("plugins").FullName;
            File.Copy(Path.Combine(AppContext.BaseDirectory, "ExamplePlugin.dll"), Path.Combine(folder, "ExamplePlugin.dll"));
            var plugin = Assert.IsType<ExamplePlugin.ExamplePlugin>(Assert.Single(PluginLoader.Load(folder)));

            LangService.Init();
            PluginLoader.LanguageChange(LangService.Packages["en-GB@pack"]);

            Assert.Equal("Example page", plugin.Title);
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
            LangService.Packages.Remove("en-GB@pack");
        }
    }
}
